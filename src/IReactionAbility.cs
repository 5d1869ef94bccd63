/// <summary>
/// An ability that can fire out of turn in reaction to something; the person's reaction queue entry
/// keeps calling PerformReaction while NeedToReact is true.
/// </summary>
public interface IReactionAbility
{
    bool NeedToReact();

    void PerformReaction();

    void CancelReaction();
}
