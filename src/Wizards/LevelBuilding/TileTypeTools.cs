/*
 * Sorts TileType values into overlapping categories as extension methods, so callers can write
 * type.IsWall(). Dark walls count as walls. Walls, danger walls, Alarm, windows and doors together
 * make up the wall-or-window-or-door group that TileStorage lists under two cells. DoubleCover and
 * Objective count as cover. A new TileType must be added to each predicate that should include it.
 */
using UnityEngine;
using UnityEngine.Events;
using Wizards.SaveSystem;

namespace Wizards.LevelBuilding
{
    public static class TileTypeTools
    {
        // TileType "Extension Methods"
        public static bool IsWall(this TileType _tile)
        {
            return (_tile == TileType.Wall
                || _tile == TileType.LowWall
                || _tile == TileType.DarkWall
                || _tile == TileType.DarkLowWall);
        }

        public static bool IsDarkWall(this TileType _tile)
        {
            return _tile == TileType.DarkWall
                || _tile == TileType.DarkLowWall;
        }

        public static bool IsDangerWall(this TileType _tile)
        {
            return _tile == TileType.DangerWall
                || _tile == TileType.LowDangerWall;
        }

        public static bool IsDoor(this TileType _tile)
        {
            return _tile == TileType.Door || _tile == TileType.TrainDoor
                || _tile == TileType.ReinforcementDoor || _tile == TileType.LowReinforcementDoor
                || _tile == TileType.SecurityDoor || _tile == TileType.LowSecurityDoor
                || _tile == TileType.NeutralDoor || _tile == TileType.LowNeutralDoor;
        }

        public static bool IsSecurityDoor(this TileType _tile)
        {
            return _tile == TileType.SecurityDoor || _tile == TileType.LowSecurityDoor;
        }

        public static bool IsReinforcementDoor(this TileType _tile)
        {
            return _tile == TileType.ReinforcementDoor || _tile == TileType.LowReinforcementDoor;
        }

        public static bool IsNeutralDoor(this TileType _tile)
        {
            return _tile == TileType.NeutralDoor || _tile == TileType.LowNeutralDoor;
        }


        public static bool IsKnockbackDestroyable(this TileType _tile)
        {
            // Covers exactly the four types in IsWall, dark walls included, but not danger walls,
            // windows or doors.
            return IsWall(_tile);
        }

        public static bool IsWindow(this TileType _tile)
        {
            return _tile == TileType.Window
                || _tile == TileType.LowWindow
                || _tile == TileType.WindowInterior;
        }

        public static bool IsWallOrWindowOrDoor(this TileType _tile)
        {
            // Alarm is in this combined group only, not in any narrower predicate here.
            return _tile.IsWall()
                || _tile.IsDangerWall()
                || _tile == TileType.Alarm
                || _tile.IsWindow()
                || _tile.IsDoor();
        }

        public static bool IsAnyFloor(this TileType _tile)
        {
            return _tile == TileType.Floor || _tile == TileType.DarkFloor || _tile == TileType.HoleInFloor;
        }

        public static bool IsCover(this TileType _tile)
        {
            // Objective counts as cover, so it takes part in the cover conflict checks, but unlike
            // Cover and DoubleCover it cannot hold intel.
            return _tile == TileType.Cover || _tile == TileType.DoubleCover || _tile == TileType.Objective;
        }

        public static bool IsCorner(this TileType _tile)
        {
            return _tile == TileType.Corner || _tile == TileType.LowCorner;
        }

        public static bool CanRotate(this TileType _tile)
        {
            // Floors, plain Cover and corners can rotate; DoubleCover, walls, windows and doors
            // cannot.
            return _tile == TileType.Floor || _tile == TileType.DarkFloor
                || _tile == TileType.Cover || _tile.IsCorner()
                || _tile == TileType.HoleInFloor;
        }
        public static bool HasDirectionalChecks(this TileType _tile)
        {
            return _tile == TileType.Cover;
        }

        public static bool CanBeMultiTile(this TileType _tile)
        {
            // Walls here include dark walls through IsWall; danger walls, doors, windows and
            // DoubleCover are excluded.
            return _tile.IsWall() || _tile.IsAnyFloor() || _tile == TileType.Cover;
        }

        public static bool RemoveInArtFinisher(this TileType _tile)
        {
            return _tile == TileType.GreenZone || _tile == TileType.DialogCamera;
        }

        public static bool CanHoldIntel(this TileType _tile)
        {
            return _tile == TileType.Cover || _tile == TileType.DoubleCover;
        }
    }
}
