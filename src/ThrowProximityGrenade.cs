/*
 * AI-placed proximity grenade. It scores empty, reachable, non-corridor tiles near hostiles and
 * throws a non-instant, proximity-triggered grenade onto the best one. RankTargetPosition is the
 * single scorer, and CanTargetPositionFrom, FindBestTargetPosition and RankSourcePosition all
 * depend on it returning a score above 0.
 */
using System.Linq;
using UnityEngine;
using Wizards;
using Wizards.People;
using Wizards.Interactive;

[CreateAssetMenu(menuName = "Abilities/Throw Prox Grenade")]
public class ThrowProximityGrenade : AbilitySO
{
    public int explosionRange;

    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        Dev.Log("CanTargetPositionFrom", "CanTargetPositionFrom");
        // A tile is targetable only when RankTargetPosition gives it a positive score.
        return IsAvailable() && RankTargetPosition(_fromPosition, _targetPosition) > 0;
    }

    protected override void StartAction(GridPosition _position)
    {
        base.StartAction(_position);

        PlayImmediateSound();
        user.InstantFacePosition(_position);
        TriggerAnimation();
    }

    protected override void GameplayEffect(GridPosition _position)
    {
        PlayUseSound();
        GameObject grenadePrefab = Instantiate(projectilePrefab, user.transform.position, Quaternion.identity);
        Managers.Level.SetObjectsContainer(grenadePrefab);
        Grenade grenade = grenadePrefab.GetComponent<Grenade>();
        // Passed as non-instant and proximity-triggered, with no condition.
        grenade.Configure(damage, knockback, description, false, explosionRange, user, true);
        grenade.Throw(_position.AsVector3());
    }

    /// <summary>
    /// Returns 1 if any positively scored tile exists from _position, else 0; it does not grade how
    /// good that tile is.
    /// </summary>
    public override int RankSourcePosition(GridPosition _position)
    {
        if (FindBestTargetPosition(_position) == null)
        {
            return 0;
        }
        else
        {
            return 1;
        }
    }

    /// <summary>
    /// Returns 0 for tiles that hold a grenade, are not clear ground, lie behind walls or doors, or
    /// are corridor floor. It also returns 0 as soon as any person within range+1 stands inside the
    /// blast. Otherwise each hostile within range+1 that has an adjacent tile inside the blast adds
    /// explosionRange*1.5 + 3 minus its distance. E.g. range 1, hostile at distance 2: 1.5 + 3 - 2
    /// = 2.5.
    /// </summary>
    private float RankTargetPosition(GridPosition _fromPosition, GridPosition _targetPosition)
    {
        if (Dev.ListMemberAtPosition(_targetPosition, Lists.Grenades) != null

        || !Dev.PositionIsClearGround(_targetPosition)
        || !Dev.NoWallsOrDoorsBetween(_fromPosition, _targetPosition))
        {
            return 0;
        }

        //Check not in a corridor - too easy for player to escape
        if (Dev.PositionIsCorridorFloor(_targetPosition))
        {
            return 0;
        }

        float bestScore = 0;
        foreach (var helpList in Lists.People)
        {
            //ignore people further than explosion range + 1 away on any axis
            if (Dev.MaxGridCoordDistance(_targetPosition, helpList.gridPosition) <= explosionRange + 1)
            {
                if (Dev.TileIsInExplosion(_targetPosition, helpList.gridPosition, explosionRange))
                {
                    return 0;
                }

                //Check if any of the enemy's adjacent tiles are in range, so they have a chance to idle into assassination
                if (user.GetHostileTargetsList().Contains(helpList))
                {
                    if (Dev.AdjacentTiles(helpList.gridPosition).Any(_pos =>
                        Dev.TileIsInExplosion(_targetPosition, _pos, explosionRange)))
                    {
                        bestScore += (explosionRange * 1.5f) + 3f - GridPosition.Distance(_targetPosition, helpList.gridPosition);
                    }
                }
            }
        }
        return bestScore;
    }

    /// <summary>
    /// Scans tiles within explosionRange + 1 on each axis of every hostile and keeps the first tile
    /// with the strictly highest score; returns null when no tile scores above 0.
    /// </summary>
    public override GridPosition FindBestTargetPosition(GridPosition _fromPosition)
    {
        GridPosition outPos = null;
        float bestScore = 0;

        foreach (var helpList in user.GetHostileTargetsList())
        {
            //explosionRange + 1 because distance activation
            Dev.ForEachTileInAxisRange(helpList.gridPosition, explosionRange + 1, (GridPosition tile) =>
            {
                float tileScore = RankTargetPosition(_fromPosition, tile);
                if (tileScore > bestScore)
                {
                    bestScore = tileScore;
                    outPos = tile;
                }
            });
        }

        return outPos;
    }
}
