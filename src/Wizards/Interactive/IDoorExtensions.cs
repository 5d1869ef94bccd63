/*
 * Extension helpers that describe a door by the tile pairs it separates. Each pair is gridPosition
 * on one side and OtherSide on the other, repeated across Width tiles along Right.
 */
namespace Wizards.Interactive
{
    public static class IDoorExtensions
    {
        public static bool IsBetweenPositions(this IDoor _door, GridPosition _pos1, GridPosition _pos2)
        {
            // For example, Width 2, gridPosition (0,0), OtherSide (0,1) and Right (1,0) give the
            // pairs (0,0)-(0,1) and (1,0)-(1,1), and either order of the inputs matches. A Width
            // of 0 always returns false.
            for (int i = 0; i < _door.Width; i++)
            {
                var _doorPos1 = _door.gridPosition + _door.Right * i;
                var _doorPos2 = _door.OtherSide + _door.Right * i;


                if (_pos1 == _doorPos1 && _pos2 == _doorPos2)
                {
                    return true;
                }
                if (_pos1 == _doorPos2 && _pos2 == _doorPos1)
                {
                    return true;
                }
            }

            return false;
        }

        public static DoorPositionPair PositionPair(this IDoor _door)
        {
            return new DoorPositionPair(_door);
        }

        public static GridPosition CorridorPosition(this IDoor door)
        {
            // The door's own tile is preferred. The method returns null when neither side is
            // corridor floor.
            if (Dev.PositionIsCorridorFloor(door.gridPosition))
            {
                return door.gridPosition;
            }
            if (Dev.PositionIsCorridorFloor(door.OtherSide))
            {
                return door.OtherSide;
            }
            return null;
        }
    }

    public struct DoorPositionPair
    {
        public readonly GridPosition side1;
        public readonly GridPosition side2;

        public DoorPositionPair(IDoor _door)
        {
            // Both sides are copied from the door when the pair is constructed.
            this.side1 = _door.gridPosition;
            this.side2 = _door.OtherSide;
        }

        public override string ToString()
        {
            return $"{side1} - {side2}";
        }
    }
}
