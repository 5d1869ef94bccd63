/*
 * A path as an indexable, countable sequence of world positions that can also be enumerated.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Wizards.Interactive
{
    public interface IPath : IEnumerable<Vector3>
    {
        Vector3 this[int _index] { get; }

        int Count { get; }
    }
}
