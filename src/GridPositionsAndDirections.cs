/*
 * An integer grid coordinate on the x–z plane that can also be null, with arithmetic, distances
 * and Vector3 conversions. Null is a flag: NullGridPosition sets it, a null literal converts to it
 * through NullLiteral, and reading or writing x or z while it is set throws. AsVector3 maps null
 * to Dev.nullVector and the extension methods map that vector back, so a null can pass through
 * Vector3 code. Equality and hashing treat every null as the same value.
 */
using UnityEngine;
using System;
using System.Linq;

public struct GridPosition
{
    /// <summary>
    /// Only exists so a null literal converts to a null GridPosition.
    /// </summary>
    public sealed class NullLiteral {
        private NullLiteral() {}
    }
    /// <summary>
    /// Since isNull defaults to false, default(GridPosition) is the origin, not null.
    /// </summary>
    public static readonly GridPosition NullGridPosition = new GridPosition { isNull = true };
    bool isNull;

    Vector2Int vector2Int;

    public static GridPosition zero = new GridPosition(0, 0);

    public int x {
        get { NullException(); return vector2Int.x; }
        set { NullException(); vector2Int.x = value;}
    }
    public int z {
        get { NullException(); return vector2Int.y; }
        set { NullException(); vector2Int.y = value; }
    }

    private void NullException() {
        if(isNull) {
            throw new System.NullReferenceException("GridPosition is null (perform a null check before accessing!)");
        }
    }

    public GridPosition(int x, int z) {
        isNull = false;
        vector2Int = new Vector2Int(x, z);
    }

    public Vector3 AsVector3() {
        if(isNull) {
            return Dev.nullVector;
        }
        NullException();
        return new Vector3(vector2Int.x, 0, vector2Int.y);
    }

    public float magnitude {
        get {
            return AsVector3().magnitude;
        }
    }

    /// <summary>
    /// Returns the entry of Dev.cardinalDirections nearest this position, the earlier one on a tie
    /// since the test is strict, or null if the list is empty; (3, 1) is about 2.24 from (1, 0) but
    /// 3.61 from (0, 1).
    /// </summary>
    public GridPosition Normalized4Dir() {
        GridPosition minGridPos = GridPosition.NullGridPosition;
        float minDist = float.MaxValue;
        foreach (var dir in Dev.cardinalDirections) {
            float dist = GridPosition.Distance(this, dir);
            if (dist < minDist) {
                minGridPos = dir;
                minDist = dist;
            }
        }

        return minGridPos;
    }

    /// <summary>
    /// Rotates about the y axis in floating point and rounds back to whole cells, so (1, 0) turned
    /// 45 degrees becomes (1, -1); a null position throws on reading x.
    /// </summary>
    public GridPosition Rotate(float _angle) {
        var newPos = new GridPosition(x, z);
        return (Quaternion.Euler(0, _angle, 0) * newPos.AsVector3()).AsGridPosition();
    }

    public static float Distance(GridPosition a, GridPosition b) {
        return Vector3.Distance(a.AsVector3(), b.AsVector3());
    }

    /// <summary>
    /// The larger absolute axis difference, so (0, 0) and (3, -5) give 5.
    /// </summary>
    public static int MaxAxialDistance(GridPosition a, GridPosition b) {
        GridPosition diff = a - b;
        return Mathf.Max(Mathf.Abs(diff.x), Mathf.Abs(diff.z));
    }
        
    public override bool Equals(object obj) {
        if (obj == null && isNull) {
            return true;
        }
        if (!(obj is GridPosition)) {
            return false;
        }

        GridPosition other = (GridPosition)obj;
        return this == other;
    }

    public override string ToString()
    {
        if(isNull) {
            return "null";
        }
        return vector2Int.ToString();
    }

    public override int GetHashCode() {
        if (isNull) {
            return 0;
        }
        return vector2Int.GetHashCode();
    }

    public static bool operator == (GridPosition a, GridPosition b) {
        // Two nulls are equal, a null never equals a non-null, and otherwise the coordinates
        // decide.
        return a.isNull == b.isNull && (a.isNull || a.vector2Int == b.vector2Int); 
    }
    public static bool operator != (GridPosition a, GridPosition b) => !(a == b);
    public static GridPosition operator + (GridPosition a, GridPosition b) {
        return new GridPosition(a.x + b.x, a.z + b.z);
    }
    public static GridPosition operator - (GridPosition a, GridPosition b) {
        return new GridPosition(a.x - b.x, a.z - b.z);
    }
    public static GridPosition operator - (GridPosition a) {
        return new GridPosition(-a.x, -a.z);
    }
    public static GridPosition operator * (int _integer, GridPosition _gridPosition) {
        return new GridPosition(_gridPosition.x * _integer, _gridPosition.z * _integer);
    }
    public static GridPosition operator * (GridPosition _gridPosition, int _integer) {
        return _integer * _gridPosition;
    }

    public static implicit operator GridPosition(GridPosition.NullLiteral _pos) {
        return NullGridPosition;
    }
}

public static class GridPositionExtensions
{
    public static GridPosition AsGridPosition(this Vector3 _vector3) {

        if (_vector3 == Dev.nullVector) {
            return GridPosition.NullGridPosition;
        }
        // Drops y and rounds x and z, so (1.6, 7, -2.4) becomes (2, -2).
        return new GridPosition(Mathf.RoundToInt(_vector3.x), Mathf.RoundToInt(_vector3.z));
    }

    public static GridPosition AsGridPosition(this Vector3Int _vector3Int) {

        // The cast lets the Vector3Int reach the same null-marker check.
        if ((Vector3)_vector3Int == Dev.nullVector) {
            return GridPosition.NullGridPosition;
        }
        return new GridPosition(_vector3Int.x, _vector3Int.z);
    }
}
