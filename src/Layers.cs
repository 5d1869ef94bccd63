/*
 * Static layer masks built by layer name for physics queries, plus an extension that tests a
 * single layer index against a mask. Each property calls LayerMask.GetMask on every read, so a
 * mask is rebuilt each time rather than stored.
 */
using UnityEngine;

public static class Layers
{
    /// <summary>
    /// Enemy layer belongs to living and dead bodies.
    /// </summary>
    public static LayerMask EnemyLayer { get { return LayerMask.GetMask("Enemies"); } }
    /// <summary>
    /// Walls and DangerWall only; WallsAndDoors adds Doors and SightBlock.
    /// </summary>
    public static LayerMask WallLayerOnly { get { return LayerMask.GetMask("Walls", "DangerWall");  } }
    public static LayerMask WallsAndDoors { get { return LayerMask.GetMask("Walls", "DangerWall", "Doors", "SightBlock"); } }
    /// <summary>
    /// Same as WallsAndDoors plus Shield.
    /// </summary>
    public static LayerMask WallsDoorsAndShields { get { return LayerMask.GetMask("Walls", "DangerWall", "Doors", "SightBlock", "Shield"); } }

    /// <summary>
    /// Same as WallsAndDoors plus Window.
    /// </summary>
    public static LayerMask WallsDoorsAndWindows { get { return LayerMask.GetMask("Walls", "DangerWall", "Doors", "Window", "SightBlock"); } }
    public static LayerMask GroundLayerOnly { get { return LayerMask.GetMask("Ground", "Dark Ground");  } }
    public static LayerMask DarkGround { get { return LayerMask.GetMask("Dark Ground");  } }
    public static LayerMask HoleInFloor { get { return LayerMask.GetMask("Hole In Floor"); } }

    public static LayerMask CoverLayer { get { return LayerMask.GetMask("Low Cover"); } }
    public static LayerMask HorizontalSurfaces { get { return LayerMask.GetMask("Ground", "Dark Ground", "Low Cover"); } }
    public static LayerMask WindowLayer { get { return LayerMask.GetMask("Window"); } }
    public static LayerMask DoorLayer { get { return LayerMask.GetMask("Doors"); } }
    public static LayerMask DoorsAndWindows { get { return LayerMask.GetMask("Window", "Doors"); } }

    public static LayerMask WallHazard { get { return LayerMask.GetMask("Window", "DangerWall", "DeathsDoor"); } }
    /// <summary>
    /// Low Cover counts as unwalkable here, yet HorizontalSurfaces also includes it as a surface.
    /// </summary>
    public static LayerMask UnwalkableLayer { get { return LayerMask.GetMask("Walls", "DangerWall", "DeathsDoor", "Low Cover"); } }
    public static LayerMask UnwalkablePlusDoorLayer { get { return LayerMask.GetMask("Walls", "DangerWall", "DeathsDoor", "Low Cover", "Doors"); } }
    /// <summary>
    /// Includes Enemies and Wizards as well as geometry, cover, doors and shields, so characters
    /// also stop a shot.
    /// </summary>
    public static LayerMask ShotBlockLayer { get { return LayerMask.GetMask("Walls", "DangerWall", "Enemies", "Wizards", "Low Cover", "Doors", "Shield"); } }
    public static LayerMask DeathsDoorLayer { get { return LayerMask.GetMask("DeathsDoor"); } }

    public static LayerMask GreenZone { get { return LayerMask.GetMask("Green Zone"); } }

    public static LayerMask Targets { get { return LayerMask.GetMask("Enemies", "Wizards"); } }

    public static bool Contains(this LayerMask _mask, int _layer)
    {
        // Shift binds tighter than &, so this tests bit _layer of the mask, e.g. layer 8 checks
        // bit value 256. C# uses only the low five bits of an int shift count, so index 33 would
        // test bit 1.
        return (_mask.value & 1 << _layer) != 0;
    }


}
