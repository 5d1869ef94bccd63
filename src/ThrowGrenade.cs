/*
 * Grenade throwing ability. On use it spawns the projectile, passes the asset's damage, knockback,
 * range, condition and trigger settings to its Grenade component, and throws it at the chosen
 * tile. On the AI side, candidate impact tiles are built around every hostile and each one is
 * scored with a GrenadeTarget. The candidates are then sorted, so FindBestTargetPosition and
 * RankSourcePosition both work from the same FindBestGrenadeTarget result. A tile's score counts
 * the hostiles and friendlies that Dev.TileIsInExplosion places inside explosionRange of it.
 */
using System.Collections.Generic;
using UnityEngine;
using Wizards;
using Wizards.Interactive;
using Wizards.People;
using Wizards.SaveSystem;

[CreateAssetMenu(menuName = "Abilities/Throw Grenade")]
public class ThrowGrenade : ThrowThrowable
{
    [Header("NOTE! PFX AND BLAST SOUNDS SET ON GRENADE PREFAB")]
    public bool instantDetonation;
    public int explosionRange;
    public Condition conditionToApply;
    public bool proximityTriggered;

    public override void PreloadPrefabs()
    {
        base.PreloadPrefabs();

        // Preloading is skipped when there is no pool manager. Only the explosion effect of a
        // projectile that carries a Grenade component is preloaded, into the effects container.
        if (Managers.Pool != null)
        {
            //This is designed to work off the projectile and it's contained explosion
            Grenade grenade = projectilePrefab.GetComponent<Grenade>();
            if (grenade != null)
            {
                Managers.Pool.PreloadIfPoolable(grenade.explosionEffect, Managers.Effects.pfxContainer);
            }
        }
    }

    protected override void GameplayEffect(GridPosition _position)
    {
        PlayUseSound();
        // Spawns the projectile at the user or the muzzle through the inherited
        // InstantiateThrowable; the prefab must carry a Grenade component for the next lines.
        GameObject grenadeObject = InstantiateThrowable();
        Grenade grenade = grenadeObject.GetComponent<Grenade>();
        ConfigureGrenade(grenade, _position);
        grenade.Throw(_position.AsVector3());

        // Enemy throws broadcast EnemyFired with the user as payload; throws by other allegiances
        // send nothing.
        if (user.allegiance == Allegiance.Enemies)
        {
            Managers.Message.SendMessage("EnemyFired", user);
        }
    }

    /// <summary>
    /// Runs the shared ConfigureThrowable hook first, then hands every tuning field to the grenade;
    /// it is virtual so subclasses can extend the setup.
    /// </summary>
    protected virtual void ConfigureGrenade(Grenade _throwable, GridPosition _targetPosition)
    {
        ConfigureThrowable(_throwable);
        _throwable.Configure(damage, knockback, description, instantDetonation, explosionRange, user, proximityTriggered, conditionToApply);
    }

    /// <summary>
    /// AI score for standing at _position. It returns 0 when no target tile exists, when the best
    /// target would catch any counted friendly, or when _position itself lies inside that target's
    /// blast; otherwise it returns the number of hostiles hit. E.g. the best tile catches 2
    /// hostiles and 0 friendlies, with the thrower outside the radius: returns 2.
    /// </summary>
    public override int RankSourcePosition(GridPosition _position)
    {
        GrenadeTarget target = FindBestGrenadeTarget(_position);
        if (target.position == GridPosition.NullGridPosition || _position == GridPosition.NullGridPosition)
        {
            return 0;
        }
        else
        {
            bool actorInExplosion = Dev.TileIsInExplosion(target.position, _position, explosionRange);
            if (target.friendliesHit > 0 | actorInExplosion)
            {
                Dev.Log("GrenadeTarget", _position, "hits friendlies, returning 0");
                //Should have option of smart use where they don't throw if will hit friendlies
                return 0;
            }
        }
        Dev.Log("GrenadeTarget", _position, "doesn't hit friendlies, returning", target.hostilesHit);
        return target.hostilesHit;
    }

    public override GridPosition FindBestTargetPosition(GridPosition _fromPosition)
    {
        GrenadeTarget target = FindBestGrenadeTarget(_fromPosition);
        return target.position;
    }

    /// <summary>
    /// Candidate impact tile with its hit counts; CompareTo orders candidates so the best one sorts
    /// to index 0.
    /// </summary>
    struct GrenadeTarget : System.IComparable
    {
        public GridPosition position;
        public int hostilesHit;
        public int friendliesHit;

        public static GrenadeTarget NullTarget()
        {
            // Returned when no candidate tile exists; its hit counts stay 0.
            return new GrenadeTarget() { position = null };
        }

        public GrenadeTarget(Person _user, GridPosition _position, int _explosionRange)
        {
            Dev.Log("GrenadeTarget", "GrenadeTarget constructor called");
            this.position = _position;
            this.hostilesHit = 0;
            this.friendliesHit = 0;

            //Hostile check should not double count if both player and enemy targets happen to be on a tile
            var hostileTargets = _user.GetHostileTargetsList();
            foreach (var hostile in hostileTargets)
            {
                if (Dev.TileIsInExplosion(_position, hostile.gridPosition, _explosionRange))
                {
                    hostilesHit++;
                }
            }

            //Get my friendly units and count how many are in explosion range
            var friendlyTargets = _user.GetFriendlyTargetsList();
            foreach (var friendly in friendlyTargets)
            {
                // Only friendlies whose GetMoveAvailable is false are counted; a friendly that
                // still has a move is left out of friendliesHit.
                bool friendlyAbleToReact = !friendly.GetMoveAvailable();
                //Don't count units with moves, they're irrelevant
                if (friendlyAbleToReact && Dev.TileIsInExplosion(_position, friendly.gridPosition, _explosionRange))
                {
                    Dev.Log("GrenadeTarget", "friendliesHit++");
                    this.friendliesHit++;
                }
            }
        }

        public int CompareTo(object _obj)
        {
            if (_obj is GrenadeTarget)
            {
                GrenadeTarget target = (GrenadeTarget)_obj;
                // Fewer friendlies hit sorts first; on a tie, more hostiles hit sorts first. E.g.
                // A (fr 0, hos 2) vs B (fr 0, hos 3): 3 - 2 = 1, so B comes before A.
                if (this.friendliesHit != target.friendliesHit)
                {
                    //Hit less friendlies
                    return this.friendliesHit - target.friendliesHit;
                }
                else
                {
                    //hit more enemies
                    return target.hostilesHit - this.hostilesHit;
                }
            }
            else
            {
                // Objects that are not a GrenadeTarget get Dev.comesBefore.
                return Dev.comesBefore;
            }
        }

        public override string ToString()
        {
            return string.Format("pos: {0} hos: {1} fr: {2}", position, hostilesHit, friendliesHit);
        }
    }

    /// <summary>
    /// Every tile within explosionRange on each axis of every hostile becomes a candidate if it
    /// passes the four filters. A tile near two hostiles is added once per hostile, with identical
    /// counts each time. Each candidate's constructor rescans all hostiles and friendlies, so the
    /// cost grows with hostiles times tiles times units.
    /// </summary>
    private GrenadeTarget FindBestGrenadeTarget(GridPosition _fromPosition)
    {
        Dev.Log("GrenadeTarget", "FindBestGrenadeTarget");
        List<GrenadeTarget> _targetList = new List<GrenadeTarget>();
        foreach (var target in user.GetHostileTargetsList())
        {
            //Find tile that hits the most enemies
            Dev.ForEachTileInAxisRange(target.gridPosition, explosionRange, (tile) =>
            {
                if (Dev.PositionIsClearGround(tile)             //Don't bomb ground self-destructively
                    && !Grenade.AnyAtPosition(tile)             //No grenades on top of each other
                    && Dev.TileIsInExplosion(tile, target.gridPosition, explosionRange) //check this tile is even capable of hitting the target
                    && Dev.NoWallsOrDoorsBetween(_fromPosition, tile))  //wall/door check
                {
                    _targetList.Add(new GrenadeTarget(user, tile, explosionRange));
                }
            });
        }

        if (_targetList.Count > 0)
        {
            // Shuffling before the sort makes the pick among equally scored tiles vary instead of
            // following the enumeration order.
            Dev.ShuffleList(_targetList);

            Dev.Log("GrenadeTarget", "Sort");
            _targetList.Sort();
            Dev.LogFormat("GrenadeTarget", "Selected best GrenadeTarget: {0}", _targetList[0]);
            return _targetList[0];
        }
        else
        {
            // No valid tile: callers get a target whose position is null.
            return GrenadeTarget.NullTarget();
        }
    }
}
