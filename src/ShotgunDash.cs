/*
 * Dash-and-shoot attack built on PredictedMeleeAttack. It finds the cheapest tile within
 * shootRange of the victim from which the victim can be hit, and marks enemy users' firing with a
 * message.
 */
using UnityEngine;
using Wizards.People;

// Moves into shooting range of a target and attacks it.
[CreateAssetMenu(menuName = "Abilities/ShotgunDash")]
public class ShotgunDash : PredictedMeleeAttack
{
    public int shootRange = 2;

    protected override GameObject pathPreviewPrefab
    {
        get
        {
            return Managers.Effects.shotgunPathPreview;
        }
    }

    /// <summary>
    /// Only tiles in shootRange of the target are scanned. A cheap ground-distance check against
    /// the best so far runs before the costlier nav distance. Because the best starts at moveRange,
    /// nothing farther is accepted. If no tile qualifies, the result is null and _distance stays at
    /// moveRange. With moveRange 4, a tile with ground distance 3 but nav distance 5 is rejected.
    /// </summary>
    protected override GridPosition FindBestMovePositionToAttackPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition, out float _distance)
    {
        TargetableObject _victim = Dev.SolidTargetAtPosition(_targetPosition, usePreviewOfTargetPosition);
        if (_victim == null)
        {
            _distance = float.MaxValue;
            return null;
        }
        
        float _closestDistanceSoFar = moveRange;
        GridPosition _result = null;

        Dev.ForEachTileInRadius(_targetPosition, shootRange, (_gridPositionInRange) =>
        {
            if(Dev.GroundDistance(_fromPosition, _gridPositionInRange) <= _closestDistanceSoFar 
                && MovePositionIsClear(_gridPositionInRange)
                && CanAttackFromMovePosition(_victim, _gridPositionInRange))
            {
                float distance = Dev.FindNavDistanceFromAndTo(_fromPosition, _gridPositionInRange, true, true);
                // Using <= lets a later scanned tile replace an equally distant earlier one.
                if(distance <= _closestDistanceSoFar)
                {
                    _closestDistanceSoFar = distance;
                    _result = _gridPositionInRange;
                }
            }
        });

        _distance = _closestDistanceSoFar;

        return _result;
    }

    /// <summary>
    /// The victim must be within shootRange by Dev.MaxGridCoordDistance from the move tile and must
    /// also be hittable from it.
    /// </summary>
    protected override bool CanAttackFromMovePosition(TargetableObject _victim, GridPosition _movePosition)
    {
        return Dev.MaxGridCoordDistance(GetHostilePos(_victim), _movePosition) <= shootRange
            && Dev.ShooterCanHitVictimFrom(user, _victim, _movePosition, false, usePreviewOfTargetPosition);
    }

    protected override void GameplayEffect(GridPosition _position)
    {
        base.GameplayEffect(_position);
        
        // "EnemyFired" is sent only when a planned target exists and the user belongs to the
        // Enemies allegiance.
        if(plannedTarget != null && user != null)
        {
            if (user.allegiance == Allegiance.Enemies) Managers.Message.SendMessage("EnemyFired", user);
        }
    }
}
