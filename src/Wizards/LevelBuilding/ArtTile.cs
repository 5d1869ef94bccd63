/*
 * Component on a tile prefab that holds its type, tags, footprint size and placement limits for
 * the level builder. Tiles sort by type and then prefab name through CompareTo, while
 * ComparePlaceOrder puts larger footprints first. It finds intel placeholder children and a muzzle
 * child by name and tag. In the editor it draws translucent boxes on the sides a selected tile
 * does not need kept clear.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using static Wizards.Interactive.Door;
using static Wizards.Interactive.Window;

namespace Wizards.LevelBuilding
{
    public class ArtTile : MonoBehaviour, System.IComparable
    {
        [SerializeField] public string prefabName;
        public TileType type;
        public List<string> tags;
        public DoorEffect doorType = DoorEffect.wood;

        [Header("Placement Rules")]
        public bool needsXPositiveClear;
        public bool needsXNegativeClear;
        public bool needsZPositiveClear;
        public bool needsZNegativeClear;
        public bool cannotBePlacedInCorner;

        public float minDistanceToCopy = -1f;
        public int xSize = 1; //x and z size for footprint of the tile
        public int zSize = 1;
        public int maxPerLevel = -1;
        public float minDistanceToSpecial = -1f; //min distance to place objects marked as special
        public bool canHoldIntel;
        public WindowEffect windowType;

        /// <summary>
        /// A 2x1 or 1x3 tile is multi-tile; only 1x1 is not.
        /// </summary>
        public bool IsMultiTile => xSize > 1 || zSize > 1;
        /// <summary>
        /// Any value above zero marks the tile special; the -1 default and zero do not.
        /// </summary>
        public bool IsSpecial => minDistanceToSpecial > 0;

        public bool HasAnyTag(IEnumerable<string> _tags)
        {
            // True when at least one of the given tags is in this tile's tags; an empty input
            // gives false.
            return _tags.Any(_t => tags.Contains(_t));
        }

        public int CompareTo(object _obj)
        {
            // Anything that is not an ArtTile, including null, returns Dev.comesBefore without
            // further checks.
            if (!(_obj is ArtTile))
                return Dev.comesBefore;
            ArtTile other = (ArtTile)_obj;
            // Tile type decides the order, and the prefab name only breaks ties within one type.
            return type != other.type ? type.CompareTo(other.type) : prefabName.CompareTo(other.prefabName);
        }

        /// <summary>
        /// Compare tiles for smart ordering method - because large objects cannot be placed without
        /// walls, large objects are placed first, so they can be checked for wall adjacency.
        /// Then, checking solved size is still valid.
        /// </summary>
        /// <param name="_other">_other ArtTile being compared</param>
        /// <returns></returns>
        public int ComparePlaceOrder(ArtTile _other)
        {
            // Operands are reversed so bigger footprints come first: this 2x3 tile (6) against a
            // 1x1 (1) gives 1.CompareTo(6) = -1, placing the 2x3 earlier.
            return (_other.xSize * _other.zSize).CompareTo( xSize * zSize);
        }

        public List<Transform> GetIntelTransforms()
        {
            // Only cover tiles flagged canHoldIntel report placeholders; every other tile gets a
            // new empty list, never null.
            if (type == TileType.Cover && canHoldIntel)
                return transform.FindChildrenWithName("IntelPlaceholder", false);
            return new List<Transform>(0);
        }

        public Transform GetMuzzle()
        {
            // Takes the first child tagged Muzzle; with none, g is null and the method returns
            // null.
            GameObject g = gameObject.GetChildrenWithTag("Muzzle").FirstOrDefault();
            return g?.transform;
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
            if (TileTypeTools.HasDirectionalChecks(type))
            {
                // Offsets treat the origin as the center of the first cell: right*-0.5 reaches the
                // x-negative edge and forward*(zSize/2 - 0.5) centers the box along z, e.g. 1 for
                // zSize 3.
                if (!needsXNegativeClear)
                    Gizmos.DrawCube(transform.position - transform.right * 0.5f + transform.forward * ((float)zSize / 2 - 0.5f) + transform.up * 0.5f, transform.forward * zSize + transform.up);
                if (!needsXPositiveClear)
                    Gizmos.DrawCube(transform.position + transform.right * (xSize - 0.5f) + transform.forward * ((float)zSize / 2 - 0.5f) + transform.up * 0.5f, transform.forward * zSize + transform.up);
                if (!needsZNegativeClear)
                    Gizmos.DrawCube(transform.position + transform.right * ((float)xSize / 2 - 0.5f) - transform.forward * 0.5f + transform.up * 0.5f, transform.right * xSize + transform.up);
                if (!needsZPositiveClear)
                    Gizmos.DrawCube(transform.position + transform.right * ((float)xSize / 2 - 0.5f) + transform.forward * (zSize - 0.5f) + transform.up * 0.5f, transform.right * xSize + transform.up);
            }
            else if (TileTypeTools.IsWall(type) && !needsZNegativeClear)
            {
                // Walls draw a single low box across their x width, centered on the origin row,
                // unless the z-negative side must be clear.
                Gizmos.DrawCube(transform.position + transform.right * ((float)xSize / 2 - 0.5f) + transform.up * 0.3f, transform.forward + transform.right * xSize + transform.up * 0.6f);
            }

            List<Transform> intel = GetIntelTransforms();
            if (intel != null && intel.Count > 0)
            {
                Gizmos.color = new Color(0.1f, 0.9f, 1, 0.5f);
                foreach (Transform point in intel)
                {
                    Gizmos.matrix = point.localToWorldMatrix; // enables the rotation on the placeholder does not scale
                    // The slab is raised by half its 0.05 height so it rests on the placeholder.
                    Gizmos.DrawCube(Vector3.up * 0.025f, new Vector3(0.3f, 0.05f, 0.3f));
                }
            }
        }

    }
}
