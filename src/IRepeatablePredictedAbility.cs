/// <summary>
/// A predicted ability that may fire more than once in a turn; while CanActivateAgain is true the
/// enemy's turn stays open.
/// </summary>
public interface IRepeatablePredictedAbility
{
    bool CanActivateAgain();
}
