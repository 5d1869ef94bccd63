/*
 * Represents one level-building grid piece and manages the art model that stands in for it. A tile
 * either names an art prefab, which InstantiateArtPrefab spawns as a child, or is a dummy child
 * tile whose artElementPosition points at the tile that owns the art. The art assignment is saved
 * and loaded with the object, and LoadData rebuilds the art straight away. During play,
 * DestroyedInGameplay passes a call on a child tile to its cover provider, then removes the
 * provider, its neighbouring child tiles and intel on those cells. Two conflict checks decide
 * which tiles may share a cell, one for building and one for the editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wizards.Interactive;
using Wizards.SaveSystem;

namespace Wizards.LevelBuilding
{
    public class PlaceholderTile : PrefabSaveBehaviour, PlaceableOnCover
    {
        public TileType type = TileType.Floor;

        // Set if multiple objects share a tile prefab. Prefabs with the same tag can use the same tile
        [NonSerialized] public string artPrefabTag = null;

        /// <summary>
        /// The value none means the tile has no art, and dummy means it borrows another tile's art;
        /// HasArtElement and IsChildTile test these two values.
        /// </summary>
        public ArtPrefabName artPrefabName { get; private set; }
        /// <summary>
        /// For a dummy tile, the world position of the tile that owns the art; otherwise it is
        /// reset to Dev.nullVector.
        /// </summary>
        public Vector3 artElementPosition { get; private set; }
        /// <summary>
        /// Set on the art-owning tile by SetChildOf to the position of its child tile, and saved
        /// and loaded with it.
        /// </summary>
        private Vector3 hiddenCoverObjectPosition;

        /// <summary>
        /// Holds the prefab asset that was spawned, not the scene instance, so InstantiateArtPrefab
        /// can tell when the same art is already present.
        /// </summary>
        private ArtTile instantiatedPrefab;
        public bool HasArtElement => artPrefabName != ArtPrefabName.none;
        public bool IsChildTile => artPrefabName == ArtPrefabName.dummy;

        #region Position Variables
        /// <summary>
        /// The tile's own cell. FacingPosition is the cell one unit along transform.forward, which
        /// for a wall is the cell on the other side of its edge.
        /// </summary>
        public GridPosition gridPosition => transform.position.AsGridPosition();
        public GridPosition FacingPosition => (transform.position + transform.forward).AsGridPosition();

        // Directional right and left relative to tile
        public GridPosition Right => transform.right.AsGridPosition();
        /// <summary>
        /// Right and Left are unit offsets, not cells; add them to a GridPosition, as
        /// GetPositionsNearWall does.
        /// </summary>
        public GridPosition Left => (-transform.right).AsGridPosition();
        #endregion

        static public PlaceholderTile CreateEmpty(string name)
        {
            GameObject obj = new GameObject(name);
            Managers.Level.SetObjectsContainer(obj);
            return obj.AddComponent<PlaceholderTile>();
        }

        #region Setup
        void Awake()
        {
            base.Awake();
            // Starts every tile with no art until SetArtPrefab, SetChildOf or LoadData assigns
            // some.
            ClearArtPrefab();
            instantiatedPrefab = null;

            // This component must load before the other saved components on the object. A wrong
            // order is only reported, not corrected.
            if (Saveables.FirstOrDefault() != this)
            {
                Dev.LogError("PlaceholderTile", "PlaceholderTile is NOT the first saved component for object, please reorder components to ensure PlaceholderTile is loaded first!", name);
            }
        }

        public List<Transform> GetIntelTransforms(bool _includeInactive = false)
        {
            return transform.FindChildrenWithName("IntelPlaceholder", _includeInactive);
        }

        /// <summary>
        /// Brings the child art in line with artPrefabName. A named prefab is fetched from
        /// Managers.Art and spawned at the tile's local origin. A dummy only clears placeholder
        /// art, and none removes previously spawned art. Every InstantiateArtCallback under the
        /// tile is then notified, except when the same prefab was already in place.
        /// </summary>
        public void InstantiateArtPrefab()
        {
            if (artPrefabName != ArtPrefabName.none)
            {
                ArtTile prefab = null;
                if (artPrefabName != ArtPrefabName.dummy)
                {
                    prefab = Managers.Art.GetArtPrefab(artPrefabName);
                }

                // Already got an appropriate artTile
                if (prefab != null && prefab == instantiatedPrefab) return;

                // Old art is cleared before spawning, so a changed prefab does not leave two
                // models under the tile.
                RemovePlaceholderArt();

                // Create the art tile
                if (prefab != null)
                {
                    ArtTile instance = Instantiate(prefab, transform);
                    instance.transform.localPosition = Vector3.zero;
                    instance.transform.localRotation = Quaternion.identity;
                    instantiatedPrefab = prefab;
                }
                else if (artPrefabName != ArtPrefabName.dummy)
                {
                    Debug.LogErrorFormat("Did not get an art prefab for: {0}", artPrefabName);
                }
            }
            else
            {
                if (instantiatedPrefab != null)
                {
                    RemovePlaceholderArt();
                }
                // With no art assigned, any remaining children are only logged, not removed.
                if (transform.childCount > 0)
                {
                    Dev.LogFormat("ArtPlacement", "Tile {0} has no assigned art prefab", name);
                }
            }
            InstantiateArtCallback[] artCallbacks = GetComponentsInChildren<InstantiateArtCallback>();
            for (int i = 0; i < artCallbacks.Length; i++)
            {
                InstantiateArtCallback artCallback = artCallbacks[i];
                artCallback.OnArtInstatiated();
            }
        }

        // Keep useful components and delete child objects that don't have 'keep' components
        public void RemovePlaceholderArt()
        {
            // Unity defers Destroy to the end of the frame, so destroying children inside this
            // foreach does not change the collection being walked.
            foreach(Transform child in transform)
            {
                // No Canvas
                if (child.GetComponent<Canvas>() != null) continue;
                // No StartingPosition
                if (child.GetComponent<StartingPosition>() != null) continue;
                // No component specifically marked for protection
                if (child.GetComponent<DontRemoveWhenReplacingArt>() != null) continue;
                child.gameObject.SetActive(false); // deactivate the object this frame
                Destroy(child.gameObject);
            }
            // Resetting this makes the next InstantiateArtPrefab spawn art again, even for the
            // same prefab name.
            instantiatedPrefab = null;
        }

        /// <summary>
        /// Only records the name; InstantiateArtPrefab must run afterwards for the art to appear.
        /// </summary>
        public void SetArtPrefab(ArtPrefabName tile)
        {
            artPrefabName = tile;
            artElementPosition = Dev.nullVector;
        }

        /// <summary>
        /// Turns this tile into a dummy pointing at other and records this tile's position on
        /// other. The art refresh then strips this tile's placeholder art, because a dummy spawns
        /// nothing.
        /// </summary>
        public void SetChildOf(PlaceholderTile other)
        {
            artPrefabName = ArtPrefabName.dummy;
            artElementPosition = other.transform.position;
            other.hiddenCoverObjectPosition = transform.position;
            InstantiateArtPrefab();
        }
        /// <summary>
        /// Works like SetChildOf for any GameObject, but writes nothing back to it.
        /// </summary>
        public void SetChildOfGameObject(GameObject _obj)
        {
            artPrefabName = ArtPrefabName.dummy;
            artElementPosition = _obj.transform.position;
            InstantiateArtPrefab();
        }

        public void ClearArtPrefab()
        {
            artPrefabName = ArtPrefabName.none;
            artElementPosition = Dev.nullVector;
            hiddenCoverObjectPosition = Dev.nullVector;
        }

        #endregion

        /// <summary>
        /// If the cover object at artElementPosition is a different object, this is a child tile
        /// and the call is passed to that provider. Otherwise this tile is the provider: child
        /// tiles in the eight surrounding cells whose artElementPosition lands on this cell are
        /// destroyed, then this tile. Example: a provider at (3,5) has a child at (4,5) pointing at
        /// (3,5); calling this on either destroys both.
        /// </summary>
        public void DestroyedInGameplay()
        {
            GameObject _coverProvider = Dev.CoverObjectAt(artElementPosition.AsGridPosition());
            if(_coverProvider != null && _coverProvider != this.gameObject)
            {
                // This is a child tile, find the cover provider
                _coverProvider.GetComponent<PlaceholderTile>()?.DestroyedInGameplay();
                return;
            }

            // iterate through surrounding positions, destroying child tiles
            for (int x = gridPosition.x - 1; x <= gridPosition.x + 1; ++x)
            {
                for (int z = gridPosition.z - 1; z <= gridPosition.z + 1; ++z)
                {
                    GridPosition position = new GridPosition(x, z);
                    if (position == gridPosition) continue;
                    GameObject testObject = Dev.CoverObjectAt(position);
                    var tile = testObject?.GetComponent<PlaceholderTile>();
                    if (tile != null && tile.artElementPosition.AsGridPosition() == gridPosition)
                    {
                        DestroyCoverTile(tile);
                    }
                }
            }
            DestroyCoverTile(this);
        }

        void DestroyCoverTile(PlaceholderTile _tile)
        {
            // Intel on the destroyed cell goes too. A DoubleCover tile also clears the cell in
            // front of it, since it spans two cells.
            DestroyIntelAtPosition(_tile.gridPosition);
            if(_tile.type == TileType.DoubleCover)
            {
                DestroyIntelAtPosition(_tile.gridPosition + _tile.transform.forward.AsGridPosition());
            }
            _tile.gameObject.SetActive(false);
            Destroy(_tile.gameObject);
        }

        void DestroyIntelAtPosition(GridPosition _pos)
        {
            var intels = Dev.ListMembersAtPosition(_pos, Lists.Interactibles)
                .Select(i => i.GetComponent<Intel>())
                .ExcludeNull()
                .ToArray();
            foreach (Intel c in intels)
            {
                // SetActive(false) before Destroy means intel already removed this frame fails
                // this check and is not destroyed twice.
                if (c.gameObject.activeInHierarchy)
                {
                    c.gameObject.SetActive(false);
                    Destroy(c.gameObject);
                }
            }
        }

        #region Save and Load
        /// <summary>
        /// Writes artElementPosition for a dummy or artPrefabName for named art, never both, and
        /// neither for none. LoadData uses whichever key exists to rebuild the same state.
        /// hiddenCoverObjectPosition is always written.
        /// </summary>
        public override void SaveData(IDataBlockRecorder _writer)
        {
            base.SaveData(_writer);
            if (!string.IsNullOrEmpty(artPrefabTag))
            {
                _writer.WriteData("artPrefabTag", artPrefabTag);
            }

            if (artPrefabName == ArtPrefabName.dummy)
            {
                _writer.WriteData("artElementPosition", artElementPosition);
            }
            else if (artPrefabName != ArtPrefabName.none)
            {
                _writer.WriteData("artPrefabName", artPrefabName.ToString());
            }

            _writer.WriteData("hiddenCoverObjectPosition", this.hiddenCoverObjectPosition);
        }

        public override void LoadData(DataBlock _data)
        {
            base.LoadData(_data);
            artPrefabTag = _data.GetValueOrDefault("artPrefabTag", null);
            // Resets all art fields first, so values from before the load do not survive when keys
            // are missing.
            ClearArtPrefab();
            if (_data.ContainsKey("artElementPosition"))
            {
                artPrefabName = ArtPrefabName.dummy;
                artElementPosition = _data["artElementPosition"].valueAsVector3;
            }
            else if (_data.ContainsKey("artPrefabName"))
            {
                artPrefabName = ArtPrefabName.FromString(_data.GetValueOrDefault("artPrefabName", ""));
            }

            if (_data.ContainsKey("hiddenCoverObjectPosition"))
            {
                hiddenCoverObjectPosition = _data["hiddenCoverObjectPosition"].valueAsVector3;
            }
            // Rebuilds the art during load, so the art children exist by the time later saved
            // components on the object load.
            InstantiateArtPrefab();
        }
        #endregion

        #region Comparisons
        /*
         * A tile conflicts with another tile if they should not be in the same grid position.
         * 
         * Any floor conflicts with any other floor
         * Any wall/door/window conflicts with a wall/door/window on the same edge of the same tile
         * Cover conflicts with other cover in the same tile
         */
        public bool BuildingConflictsWith(PlaceholderTile _other)
        {
            // Wall - Wall, Wall - Door, Wall - Window, nothing sensible should be in the same position and rotation
            if (type.IsWallOrWindowOrDoor() && _other.type.IsWallOrWindowOrDoor())
            {
                // Both are on the same edge and face the same direction
                if ((gridPosition == _other.gridPosition && this.SameYRotation(_other)) ||
                    // This is on another tile, but the other tile's wall is facing this one
                    (FacingPosition == _other.gridPosition && _other.transform.YRotationIs(transform.eulerAngles.y + 180)))
                {
                    return true;
                }
            }
            else if (this.gridPosition == _other.gridPosition)
            {
                // Can't have two floors the same
                if ((this.type.IsAnyFloor() && _other.type.IsAnyFloor()) 
                    || (this.type == _other.type))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the same wall rule. For other pairs, two covers conflict when a DoubleCover's
        /// facing cell holds the other cover; for example, a DoubleCover at (1,1) facing (2,1)
        /// clashes with Cover at (2,1). Any two floors or two covers in one cell also conflict.
        /// Unlike the building check, two identical non-floor, non-cover types may share a cell.
        /// </summary>
        public bool EditorConflictsWith(PlaceholderTile _other)
        {
            if (type.IsWallOrWindowOrDoor() && _other.type.IsWallOrWindowOrDoor())
            {
                // Both are on the same edge and face the same direction
                if ((gridPosition == _other.gridPosition && this.SameYRotation(_other)) ||
                    // This is on another tile, but the other tile's wall is facing this one
                    (FacingPosition == _other.gridPosition && _other.transform.YRotationIs(transform.eulerAngles.y + 180)))
                {
                    return true;
                }
            }
            else
            {
                if(type.IsCover() && _other.type.IsCover())
                {
                    if((type == TileType.DoubleCover && FacingPosition == _other.gridPosition)
                        || _other.type == TileType.DoubleCover && _other.FacingPosition == gridPosition)
                    {
                        return true;
                    }
                }
                if(gridPosition == _other.gridPosition)
                {
                    if(type.IsAnyFloor() && _other.type.IsAnyFloor())
                    {
                        return true;
                    }
                    if(type.IsCover() && _other.type.IsCover())
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region Misc Logic
        /// <summary>
        /// Returns six cells: the wall's own cell and the cell it faces, each with its right and
        /// left neighbours.
        /// </summary>
        public IEnumerable<GridPosition> GetPositionsNearWall()
        {
            return new GridPosition[] { gridPosition, gridPosition + Right, gridPosition + Left, FacingPosition, FacingPosition + Right, FacingPosition + Left };
        }
        #endregion

        #region Editor Aiding
        void OnDrawGizmos()
        {
            if (type == TileType.InvisibleWall)
            {
                // Draws a flat red panel one unit square, half a unit in front of the tile and
                // half a unit up, spanning the tile's right and up axes.
                Vector3 center = transform.position + (transform.forward * 0.5f) + (Vector3.up * 0.5f);
                Vector3 size = transform.right + transform.up;
                Gizmos.color = new Color(1, 0, 0, 0.2f);
                Gizmos.DrawCube(center, size);
                Gizmos.color = new Color(1, 0, 0, 0.6f);
                Gizmos.DrawWireCube(center, size);
            }
        }
        #endregion
    }
}
