/// <summary>
/// An ability whose damage depends on who it hits, used for the foreseen damage preview.
/// </summary>
public interface ITargetVariableDamage
{
    int GetDamageForTarget(TargetableObject target);
}
