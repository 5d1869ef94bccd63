/*
 * A grenade whose blast covers its own tile plus each of the four orthogonal neighbours that
 * Dev.NoWallsBetween allows. The static helpers let other code test blast tiles for any position
 * without a missile instance. The instance overrides route the base Grenade logic to them.
 * ControlledExplosion sets exploded and plays defuseSound without visiting any blast tile.
 */
using UnityEngine;
using System;
using Wizards.SaveSystem;

namespace Wizards.Interactive
{
    public class SiegeMissile : Grenade
    {
        public AudioClip defuseSound;
        /// <summary>
        /// Walks every blast tile and records a match. Diagonal tiles are never visited, so they
        /// never match.
        /// </summary>
        public static bool TileIsInBlastRadius(GridPosition _missilePos, GridPosition _checkPos)
        {
            bool result = false;

            StaticForEachTileInExplosion(_missilePos, (tile) =>
            {
                if (tile == _checkPos)
                {
                    result = true;
                }
            });

            return result;
        }

        protected override bool TileIsInExplosion(GridPosition grenadePos, GridPosition checkPos)
        {
            return TileIsInBlastRadius(grenadePos, checkPos);
        }

        public static void StaticForEachTileInExplosion(GridPosition _missilePos, Action<GridPosition> _action)
        {
            // Invoke the action on the missile tile itself regardless.
            _action(_missilePos);

            // Each offset is added to the centre, and the neighbour is passed to the action only
            // when no wall lies between it and the centre.
            InvokeIfNoWallsBetween(_missilePos, Dev.z, _action);
            InvokeIfNoWallsBetween(_missilePos, -Dev.z, _action);
            InvokeIfNoWallsBetween(_missilePos, Dev.x, _action);
            InvokeIfNoWallsBetween(_missilePos, -Dev.x, _action);
        }

        static void InvokeIfNoWallsBetween(GridPosition _center, GridPosition _offset, Action<GridPosition> _action)
        {
            GridPosition checkPos = _center + _offset;
            if (Dev.NoWallsBetween(_center, checkPos))
            {
                _action(checkPos);
            }
        }

        protected override void ForEachTileInExplosion(Action<GridPosition> _action)
        {
            StaticForEachTileInExplosion(this.gridPosition, _action);
        }

        /// <summary>
        /// Only sets the flag, logs and plays the sound. No damage or tile visit happens in this
        /// method.
        /// </summary>
        public void ControlledExplosion()
        {
            Dev.Log("MissileUsed", "ControlledExplosion");
            exploded = true;
            Managers.Sound.PlaySound(defuseSound);
        }
    }
}
