/// <summary>
/// An ability that decides the turn order between enemies of the same class: the lower priority
/// acts first.
/// </summary>
public interface PrioritizableAbility
{
    string AbilityClassName { get; }

    float GetPriority();
}
