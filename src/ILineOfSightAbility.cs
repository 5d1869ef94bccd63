/// <summary>
/// An ability whose targeting needs line of sight, so the aim preview can draw the beam and show
/// what blocks it.
/// </summary>
public interface ILineOfSightAbility
{
    bool useLineOfSight { get; }
    bool blockedByTargets { get; }
    bool blockedByCover { get; }
    bool blockedByShields { get; }
    GridPosition lineOfSightSource { get; }

    /// <summary>
    /// Whether the position could be targeted if nothing stood in the way.
    /// </summary>
    bool CanTargetPositionWithoutLineOfSight(GridPosition _targetPosition, GridPosition _fromPosition);
}
