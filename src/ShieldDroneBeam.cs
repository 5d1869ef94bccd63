/*
 * Draws a three-point line from a drone to a shield, with the shield end moved to endHeight.
 */
using UnityEngine;

public class ShieldDroneBeam : MonoBehaviour
{
    LineRenderer line;

    public float endHeight;

    private void Awake()
    {
        line = GetComponent<LineRenderer>();
    }
    public void PlaceLine(Vector3 _dronePos, Vector3 _shieldPos)
    {
        // Only the local copy of the vector changes, and the midpoint uses the adjusted end. For
        // example, drone (0,4,0), shield (2,0,0) and endHeight 1 give (0,4,0), (1,2.5,0) and
        // (2,1,0).
        _shieldPos.y = endHeight;

        line.positionCount = 3;
        line.SetPosition(0, _dronePos);
        line.SetPosition(1, (_dronePos + _shieldPos) / 2);
        line.SetPosition(2, _shieldPos);
    }
}
