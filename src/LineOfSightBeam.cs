using UnityEngine;

/// <summary>
/// Aim preview line from a shooter towards a tile, cut short where the line of sight is blocked so
/// the player sees what is in the way. It only shows in frames where SetFromAndTo was called.
/// </summary>
public class LineOfSightBeam : MonoBehaviour
{
    LineRenderer line;
    int setFrame = -1;

    void Awake()
    {
        line = GetComponent<LineRenderer>();
        line.positionCount = 2;
    }

    public void SetFromAndTo(GridPosition _from, GridPosition _to, bool _blockedByTargets, bool _blockedByCover, bool _blockedByShields = false)
    {
        setFrame = Time.frameCount;
        line.SetPosition(0, _from.AsVector3() + Dev.bulletOffset);
        line.SetPosition(1, FindEndPoint(_from, _to, _blockedByTargets, _blockedByCover, _blockedByShields) + Dev.bulletOffset);
        line.enabled = true;
    }

    /// <summary>
    /// Steps tile by tile along the line. A wall, door or shield stops it between two tiles; a unit
    /// or cover stops it on the tile it stands on. The target tile itself never blocks.
    /// </summary>
    static Vector3 FindEndPoint(GridPosition _from, GridPosition _to, bool _blockedByTargets, bool _blockedByCover, bool _blockedByShields)
    {
        int steps = GridPosition.MaxAxialDistance(_from, _to);
        GridPosition previous = _from;
        for (int i = 1; i <= steps; i++)
        {
            GridPosition tile = Vector3.Lerp(_from.AsVector3(), _to.AsVector3(), (float)i / steps).AsGridPosition();
            if (!Dev.NoWallsOrDoorsBetween(previous, tile) || (_blockedByShields && !Dev.NoWallsDoorsOrShieldsBetween(previous, tile)))
            {
                return (previous.AsVector3() + tile.AsVector3()) / 2f;
            }
            if (tile == _to)
            {
                break;
            }
            if ((_blockedByTargets && Dev.SolidTargetAtPosition(tile) != null) || (_blockedByCover && Dev.TheresCoverAt(tile)))
            {
                return tile.AsVector3();
            }
            previous = tile;
        }
        return _to.AsVector3();
    }

    void LateUpdate()
    {
        if (setFrame != Time.frameCount)
        {
            line.enabled = false;
        }
    }
}
