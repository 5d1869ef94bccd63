/*
 * A cone-shaped overwatch that commits itself at level start and then shoots targets that enter
 * its cone. GetMyTiles supplies the cone tiles, which are used both by AI scoring and by
 * detection. The AI scores each cardinal direction and returns the adjacent tile of the best one,
 * and RankSourcePosition reuses that score. OnDetectTarget queues every target in the zone that
 * has not yet been shot or queued. FireIfPossible then shoots that queue and empties it.
 */
using System.Collections.Generic;
using UnityEngine;
using Wizards;
using Wizards.People;
using static Lists;

[CreateAssetMenu(menuName = "Abilities/Cone Overwatch")]
public class ConeOverwatch : Overwatch
{
    public float spreadFraction;

    protected override bool onlyShootMovingTargets { get { return true; } }

    public override void OnLevelStart()
    {
        Dev.Log("ConeWatchTarget", "Onlevelstart");

        // The committed tile is the user's position plus its forward vector, converted to a grid
        // position, so the cone points the way the user is facing.
        CommitAbility((user.transform.position + user.transform.forward).AsGridPosition());
    }

    protected override List<GridPosition> GetMyTiles(GridPosition _position, GridPosition _direction, bool _blockedByNonTarget = true)
    {
        Dev.Log("ConeWatchTarget", "_direction", _direction);
        // The cone is built from the origin, the direction and spreadFraction. The
        // _blockedByNonTarget flag is not passed on and has no effect here.
        return Dev.GetConeOfFire(_position, _direction, spreadFraction);
    }


    public override GridPosition FindBestTargetPosition(GridPosition _fromPosition)
    {
        Dev.Log("ConeAI", "FindBestTargetPosition called");
        int unused;
        return FindBestTargetPosition(_fromPosition, out unused);
    }


    /// <summary>
    /// Each direction starts at 1, gains 10 per hostile in the cone and loses 1 per friendly. For
    /// example, one hostile and one friendly give 1 + 10 - 1 = 10. A direction replaces the current
    /// best only if its score is strictly greater, so on a tie the earlier entry in
    /// cardinalDirections wins. If every direction scores 0 or less (two friendlies and no hostile
    /// give 1 - 2 = -1), the method returns NullGridPosition and bestScore stays 0.
    /// </summary>
    private GridPosition FindBestTargetPosition(GridPosition _fromPosition, out int bestScore)
    {
        bestScore = 0;
        int wizardScore = 10;
        int palScore = -1;
        GridPosition bestDirection = GridPosition.NullGridPosition;

        foreach (GridPosition direction in Dev.cardinalDirections)
        {

            int score = 1;

            List<GridPosition> myTiles = GetMyTiles(_fromPosition, direction);
            
                                Dev.Log("ConeAI", "hostile list", user.GetHostileTargetsList(true));
            foreach (Person wiz in user.GetHostileTargetsList(true))
            {
                if (myTiles.Contains(wiz.gridPosition))
                {
                                                Dev.Log("ConeAI", "wiz found", wiz);
                    score += wizardScore;
                }
                else
                {
                    Dev.Log("ConeAI", "wiz missed", wiz);
                }

            }
            foreach (Person pal in user.GetFriendlyTargetsList(false))
            {
                if (myTiles.Contains(pal.gridPosition))
                {
                                                Dev.Log("ConeAI", "pal found");
                    score += palScore;
                }

            }

                                                Dev.Log("ConeAI", "score for dir ", direction, "is", score);

            if(score > bestScore)
            {
                bestScore = score;
                bestDirection = direction;
            }

        }

        if (bestDirection != GridPosition.NullGridPosition)
        {
                                                Dev.Log("ConeAI", "found best pos, dir is", bestDirection, "pos is", _fromPosition + bestDirection);
            // The returned tile is one step from the origin in the winning direction, not a tile
            // inside the cone.
            return _fromPosition + bestDirection;
        }
        else
        {
            return GridPosition.NullGridPosition;
        }

    }

    /// <summary>
    /// Filters the shared Targets collection, keeping only targets whose grid position lies in the
    /// cone cast from the given origin and direction.
    /// </summary>
    private List<TargetableObject> GetListOfTargetsInOverwatchZone(GridPosition _fromPosition, GridPosition _direction)
    {
        List<TargetableObject> returnList = new List<TargetableObject>();

        List<GridPosition> myTiles = GetMyTiles(_fromPosition, _direction);

        foreach (TargetableObject target in Targets)
        {
            if (myTiles.Contains(target.gridPosition))
            {
                returnList.Add(target);
            }
        }

        return returnList;
    }

    protected override void OnDetectTarget(TargetableObject _detected)
    {
        Dev.Log("ConeWatch", "OnDetectTarget");
        //check if target is already in list
        foreach (TargetableObject target in GetListOfTargetsInOverwatchZone(user.gridPosition, myDirection))
        {

            // The two membership checks keep a target from being queued twice or shot again after
            // it has already been hit.
            if (!targetsAlreadyShot.Contains(target) && !targetsToShoot.Contains(target))
            {
                Dev.Log("ConeWatch", "Adding", target);
                targetsToShoot.Add(target);
            }
            else
            {
                Dev.Log("ConeWatch", "Rejecting", target);
            }
        }

    }

    public override void FireIfPossible()
    {
        // Each queued target is shot through Dev.ForEachReversed, and the queue is cleared
        // afterwards, so one call fires at each queued target once.
        Dev.ForEachReversed(targetsToShoot, (TargetableObject person) => {
            Dev.Log("ConeWatch", "Shooting person in list:", person);
            ShootTarget(person);
        });

        // "EnemyFired" is sent for enemy users even when the queue was empty.
        if(user.allegiance == Allegiance.Enemies)
        {
            Managers.Message.SendMessage("EnemyFired", user);
        }

        targetsToShoot.Clear();
    }


    public override int RankSourcePosition(GridPosition _sourcePosition)
    {
        int rank;
        // The rank is the best direction's score, or 0 when no direction scores above 0.
        FindBestTargetPosition(_sourcePosition, out rank);
                                Dev.Log("ConeAI", "ranksource", _sourcePosition, rank);
        return rank;
    }

    protected override bool CanBeUsedInDirection(GridPosition _fromPosition, GridPosition _direction)
    {
        // Only the step from the origin to its first neighbour in the direction is checked for
        // walls or doors.
        if (!Dev.NoWallsOrDoorsBetween(_fromPosition, _fromPosition + _direction))
        {
            return false;
        }
        return true;
    }
}
