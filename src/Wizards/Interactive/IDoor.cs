/*
 * Describes a door by whether it is open, its grid cell, the cell on its far side, the cell to its
 * right and its width.
 */
using UnityEngine;

namespace Wizards.Interactive
{
    public interface IDoor
    {
        bool IsOpen { get; }

        GridPosition gridPosition { get; }

        GridPosition OtherSide { get; }

        GridPosition Right { get; }

        int Width { get; }
    }
}
