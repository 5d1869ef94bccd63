/*
 * Lists the kinds of sprite that can be drawn on tiles, such as hazards, moves, targets and
 * cursors.
 */
namespace Wizards.TileSprite
{
    public enum TileSpriteType
    {
        Hazard,
        Overwatch,
        Move,
        Target,
        SelectedUnit,
        MeleeWarning,
        Objective,
        Cursor,
        Reposition,
        Breach,
        GreenZone,
        SealDoorActive,
        SealDoorInactive,
        Invalid,
        /// <summary>
        /// None is not listed first, so the enum's default value is Hazard, not None.
        /// </summary>
        None,
        MoveDanger,
        DangerWall,
        LevelEditorWarning,
        EnemyLineOfSight,
        DeathsDoor,
        InvisibleHazard,
        TurretControls,
        MousePos,
        EnemyCover,
        NeutraliserField,
        TakeCover,
        InvisibleEnemyHazard,
        Range,
        DeadDrop,
        BombPlacement,
        HeavyTurretHazard
    }
}
