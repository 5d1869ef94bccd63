/*
 * Lists the kinds of tile a level grid can hold, each with an explicit number from 0 to 35.
 */
namespace Wizards.LevelBuilding
{
    public enum TileType
    {
        /// <summary>
        /// The values are explicit and contiguous, so a new kind would take 36. Renumbering an
        /// existing kind would change which kind any stored integer stands for.
        /// </summary>
        Floor = 0,
        DarkFloor = 1,
        Wall = 2,
        Cover = 3,
        Window = 4,
        LowWall = 5,
        Corner = 6,
        LowCorner = 7,
        Door = 8,
        InvisibleWall = 9,
        Objective = 10,
        ReinforcementDoor = 11,
        DarkWall = 12,
        DarkLowWall = 13,
        SecurityDoor = 14,
        GreenZone = 15,
        DialogCamera = 16,
        Alarm = 17,
        Intel = 18,
        Marker = 19,
        DangerWall = 20,
        SpaceFill = 21,
        WindowInterior = 22,
        BurningIntel = 23,
        HoleInFloor = 24,
        LowSecurityDoor = 25,
        LowReinforcementDoor = 26,
        LowDangerWall = 27,
        TrainDoor = 28,
        DoubleCover = 29,
        SpaceFillSolid = 30,
        LevelDivide = 31,
        /// <summary>
        /// Low variants such as LowWindow are numbered apart from their full-height kinds, so the
        /// numeric order says nothing about height.
        /// </summary>
        LowWindow = 32,
        AntiWall = 33,
        NeutralDoor = 34,
        LowNeutralDoor = 35,
    }
}
