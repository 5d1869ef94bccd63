namespace Wizards.Interactive
{
    /// <summary>
    /// What to put on the front of the dividing line
    /// </summary>
    public class LevelDivideTile : UnityEngine.MonoBehaviour
    {
        public bool PositionIsPastTheLine(UnityEngine.Vector3 _checkPos)
        {
            UnityEngine.Vector3 _offset = _checkPos - transform.position;
            // A position counts as past the line when it lies more than half a unit behind the
            // tile along forward or anywhere in front; with an offset dot of -0.4 it is past the
            // line.
            return UnityEngine.Vector3.Dot(_offset, transform.forward) > -.5f;
        }

        public bool PositionIsPastTheLine(GridPosition _checkPos)
        {
            return PositionIsPastTheLine(_checkPos.AsVector3());
        }
    }
}
