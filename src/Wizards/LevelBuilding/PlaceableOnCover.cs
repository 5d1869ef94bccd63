/*
 * Something placed on cover that exposes its grid cell and its intel transforms, optionally
 * including inactive ones.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Wizards.LevelBuilding
{
    public interface PlaceableOnCover
    {
        GridPosition gridPosition { get; }
        List<Transform> GetIntelTransforms(bool _includeInactive = false);
    }
}
