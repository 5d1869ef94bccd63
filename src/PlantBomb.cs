/*
 * Drives an objective of planting a bomb at an unplaced bomb placement and then retreating past
 * the level's LevelDivide marker. Before a bomb is placed, DistanceToNearestDestination and
 * UsableAtPosition steer the user toward placement use tiles. Once a bomb is placed, distance is
 * measured to the nearest safe tile and Completed waits for the user to reach the safe side. The
 * person's bomb effects are switched off when the ability takes effect, and again after loading if
 * a bomb is already placed.
 */
using System.Linq;
using UnityEngine;
using Wizards.Interactive;

[CreateAssetMenu(menuName = "Abilities/Plant Bomb")]
public class PlantBomb : SoundAlarm
{
    /// <summary>
    /// True when the user's tile is not behind the LevelDivide marker; a level without that marker
    /// logs an error and never counts as safe.
    /// </summary>
    public bool ReachedSafety()
    {
        ScriptingMarker divide = Lists.FindMarker("LevelDivide");
        if (divide != null)
        {
            return divide.PositionIsNotBehind(user.gridPosition);
        }
        Dev.LogError("PlantBomb", "PlantBomb ability needs Level Divide to run to safety, none in level");
        return false;
    }

    protected override bool Completed()
    {
        return Lists.BombPlaced() && ReachedSafety();
    }

    /// <summary>
    /// Has two phases, chosen by Lists.BombPlaced(): after placement it measures distance to
    /// safety, and before placement distance to the nearest unplaced bomb use tile.
    /// </summary>
    protected override float DistanceToNearestDestination(GridPosition position)
    {
        if (Lists.BombPlaced())
        {
            ScriptingMarker divide = Lists.FindMarker("LevelDivide");
            if (divide != null)
            {
                if (divide.PositionIsNotBehind(position))
                {
                    return 0;
                }

                GridPosition bestPos = null;
                float bestDistance = float.MaxValue;
                Managers.Level.ForEachValidPosition(_pos =>
                {
                    // Ground distance is checked first, so nav paths are only computed for tiles
                    // closer by ground distance than the best path found so far.
                    if (divide.PositionIsNotBehind(_pos) &&
                        Dev.PositionIsClearGround(_pos) &&
                        Dev.GroundDistance(position, _pos) < bestDistance)
                    {
                        float sqrPathLength = Dev.FindNavDistanceFromAndTo(position,
                                                                           _pos,
                                                                           true,
                                                                           true,
                                                                           false);

                        if (sqrPathLength < bestDistance)
                        {
                            bestPos = _pos;
                            bestDistance =  sqrPathLength;
                        }
                    }
                });

                // Stays float.MaxValue when no clear tile on the safe side qualifies.
                return bestDistance;
            }

            Dev.LogError("PlantBomb", "PlantBomb ability needs Level Divide to run to safety, none in level");
            return 0;
        }

        // Starts at maxDistanceInALevel, which is returned when no unplaced placement exists;
        // standing on any use tile returns 0 at once.
        float closestBomb = Dev.maxDistanceInALevel;
        foreach (TrainBombPlacement _bomb in Lists.BombPlacements)
        {
            if (_bomb.placed) continue;

            foreach (GridPosition _position in _bomb.UsePositions)
            {
                if (_position == position)
                {
                    return 0;
                }

                closestBomb = Mathf.Min(closestBomb, Dev.FindNavDistanceFromAndTo(position, _position, true, true, false));
            }
        }
        return closestBomb;
    }

    protected override IEnemyUsable UsableAtPosition(GridPosition position)
    {
        // Returns the first placement whose use tiles include the position, or null.
        return Lists.BombPlacements.FirstOrDefault(_bomb => _bomb.UsePositions.Contains(position));
    }

    private void DisablePersonBombFX()
    {
        user.GetChildrenWithTag("PersonFX").ForEach(t => t.gameObject.SetActive(false));
    }

    protected override void GameplayEffect(GridPosition _position)
    {
        base.GameplayEffect(_position);
        DisablePersonBombFX();
    }

    /// <summary>
    /// Overridden with no body, so calls to it do nothing for this ability.
    /// </summary>
    protected override void TagNearestAlarm() { }

    public override void FinishLoadingData()
    {
        base.FinishLoadingData();
        // Restores the hidden effects after loading when a bomb is already placed, matching what
        // GameplayEffect did before the save.
        if (Lists.BombPlaced())
        {
            DisablePersonBombFX();
        }
    }
}
