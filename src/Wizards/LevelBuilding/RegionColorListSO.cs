/*
 * A ScriptableObject asset, created from the editor menu, that maps region names to colours.
 * ValidRegionColor matches names exactly and case-sensitively. GetColorForRegion ignores case and
 * falls back to white, so a name that differs only in case fails the first but still gets a
 * colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Wizards.LevelBuilding
{
    [CreateAssetMenu(menuName = "Management/Region Color List SO")]
    public class RegionColorListSO : ScriptableObject
    {
        [Serializable]
        public struct RegionColor
        {
            public string regionName;
            public Color color;
        }
        public List<RegionColor> regionColors;

        public bool ValidRegionColor(string _regionName)
        {
            return regionColors.Select(_r => _r.regionName).Contains(_regionName);
        }

        public Color GetColorForRegion(string _regionName)
        {
            // With duplicate names, the first entry in list order wins.
            foreach (var c in regionColors)
            {
                if(string.Equals(c.regionName, _regionName, StringComparison.OrdinalIgnoreCase))
                {
                    return c.color;
                }
            }
            return Color.white;
        }
    }
}
