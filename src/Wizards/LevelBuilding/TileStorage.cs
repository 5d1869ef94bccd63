/*
 * Indexes level-building tiles both as a flat list and by grid cell, so lookups by cell, type and
 * conflict don't have to scan the scene. A tile is listed under every cell it touches. Corners go
 * under four cells, double cover and wall-type pieces under their own cell and the cell they face,
 * and everything else under one cell. Runtime helpers shuffle, reactivate and selectively
 * deactivate the stored tiles. ClearNulls drops tiles whose objects have been destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Wizards.LevelBuilding
{
    public class TileStorage
    {
        /// <summary>
        /// Each AddTile call appends once; duplicates are not filtered.
        /// </summary>
        private List<PlaceholderTile> allTiles;
        /// <summary>
        /// One tile can sit in several of these lists.
        /// </summary>
        private Dictionary<GridPosition, List<PlaceholderTile>> tilePositions;

        public TileStorage() : this(Enumerable.Empty<PlaceholderTile>()) { }
        public TileStorage(IEnumerable<PlaceholderTile> _tiles)
        {
            allTiles = new List<PlaceholderTile>();
            tilePositions = new Dictionary<GridPosition, List<PlaceholderTile>>();
            AddRange(_tiles);
        }

        public void AddTile(PlaceholderTile _tile)
        {
            allTiles.Add(_tile);
            // A corner's position is floored to the integer cell P and listed under P, P+(1,0),
            // P+(0,1) and P+(1,1), the four cells around that grid point.
            if (_tile.type.IsCorner())
            {
                GridPosition pos = Vector3Int.FloorToInt(_tile.transform.position).AsGridPosition();
                AddTileToPosition(_tile, pos);
                AddTileToPosition(_tile, pos + new GridPosition(1, 0));
                AddTileToPosition(_tile, pos + new GridPosition(0, 1));
                AddTileToPosition(_tile, pos + new GridPosition(1, 1));
            }
            else if (_tile.type == TileType.DoubleCover)
            {
                AddTileToPosition(_tile, _tile.gridPosition);
                AddTileToPosition(_tile, _tile.FacingPosition);
            }
            else
            {
                AddTileToPosition(_tile, _tile.gridPosition);
                if(_tile.type.IsWallOrWindowOrDoor())
                {
                    AddTileToPosition(_tile, _tile.FacingPosition);
                }
            }
        }

        public void AddRange(IEnumerable<PlaceholderTile> _tiles)
        {
            _tiles.ForEach(t => AddTile(t));
        }

        private void AddTileToPosition(PlaceholderTile _tile, GridPosition _gridPos)
        {
            if (!tilePositions.ContainsKey(_gridPos))
            {
                tilePositions[_gridPos] = new List<PlaceholderTile>();
            }
            tilePositions[_gridPos].Add(_tile);
        }

        public void Clear()
        {
            allTiles.Clear();
            tilePositions.Clear();
        }

        public void Remove(PlaceholderTile _tile)
        {
            allTiles.Remove(_tile);
            // Removes the tile only from the list under its own gridPosition, and that key must
            // already exist or the indexer throws.
            tilePositions[_tile.gridPosition].Remove(_tile);
        }

        /// <summary>
        /// Unity's overloaded == treats destroyed objects as null, so this prunes destroyed tiles
        /// and drops any cell whose list ends up empty. Keys are collected first because a
        /// dictionary can't be changed while it is being enumerated.
        /// </summary>
        public void ClearNulls()
        {
            allTiles.RemoveAll(_placeholder => _placeholder == null);
            List<GridPosition> removeKeys = new List<GridPosition>();
            foreach(KeyValuePair<GridPosition, List<PlaceholderTile>> _posList in tilePositions)
            {
                _posList.Value.RemoveAll(_placeholder => _placeholder == null);
                if(_posList.Value.Count == 0)
                {
                    removeKeys.Add(_posList.Key);
                }
            }
            foreach(var key in removeKeys)
            {
                tilePositions.Remove(key);
            }
        }
        #region Runtime Modifications

        /// <summary>
        /// Reorders only the flat list, which AllTiles and the type queries read; the per-cell
        /// lists keep their order.
        /// </summary>
        public void ShuffleAll()
        {
            allTiles.ShuffleList();
        }

        public void ActivateAll()
        {
            allTiles.ForEach(_tile => _tile.gameObject.SetActive(true));
        }

        /// <summary>
        /// Hides every non-dark tile listed under the given cells, with special rules for wall-type
        /// pieces. Such a piece is hidden when the cell being processed has a plain Floor, or when
        /// both its own and its facing cell are in the set. It is also hidden when one of those
        /// cells is in the set and the other has no floor of any kind. So a wall between a listed
        /// cell without a plain Floor and an unlisted cell with a floor stays visible.
        /// </summary>
        public void DeactivateTilesAtPositions(HashSet<GridPosition> _positions)
        {
            foreach (GridPosition pos in _positions)
            {
                foreach (PlaceholderTile t in TilesAtPosition(pos))
                {
                    // Never delete dark walls
                    if (t.type.IsDarkWall()) continue;
                    // Walls, Windows and Doors get xor deleted
                    if (t.type.IsWallOrWindowOrDoor())
                    {
                        GridPosition tilePos = t.gridPosition;
                        GridPosition facingPos = t.FacingPosition;

                        // pos is the cell currently being walked, which may be on either side of
                        // the wall.
                        if (TileTypeAtPosition(pos, TileType.Floor).Any())
                        {
                            t.gameObject.SetActive(false);
                        }
                        else if (_positions.Contains(tilePos) && _positions.Contains(facingPos))
                        {
                            t.gameObject.SetActive(false);
                        }
                        else if (_positions.Contains(tilePos) && !FloorsAtPosition(facingPos).Any())
                        {
                            t.gameObject.SetActive(false);
                        }
                        else if (_positions.Contains(facingPos) && !FloorsAtPosition(tilePos).Any())
                        {
                            t.gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        t.gameObject.SetActive(false);
                    }
                }
            }
        }
        #endregion

        #region Access
        public IEnumerable<PlaceholderTile> AllTiles()
        {
            // Returns the internal list itself, so later AddTile or Clear calls show through to
            // callers still enumerating it.
            return allTiles;
        }

        public IEnumerable<GridPosition> AllPositions()
        {
            return tilePositions.Keys;
        }

        public IEnumerable<PlaceholderTile> TilesAtPosition(GridPosition _pos)
        {
            if (tilePositions.ContainsKey(_pos))
            {
                return tilePositions[_pos];
            }
            // An unknown cell gives an empty sequence rather than throwing.
            return Enumerable.Empty<PlaceholderTile>();
        }

        public IEnumerable<PlaceholderTile> TileTypeAtPosition(GridPosition _pos, TileType _type)
        {
            return TilesAtPosition(_pos).Where(_tile => _tile.type == _type);
        }

        public IEnumerable<PlaceholderTile> TileTypesAtPosition(GridPosition _pos, params TileType[] _types)
        {
            return TilesAtPosition(_pos).Where(_tile => _types.Contains(_tile.type));
        }

        /// <summary>
        /// Returns tiles registered under both cells, such as a wall at A facing B, which AddTile
        /// lists under A and B.
        /// </summary>
        public IEnumerable<PlaceholderTile> TileTypesAtBothPositions(GridPosition _posA, GridPosition _posB, params TileType[] _types)
        {
            List<PlaceholderTile> _atB = TileTypesAtPosition(_posB, _types).ToList();
            return TileTypesAtPosition(_posA, _types).Where(_tile => _atB.Contains(_tile));
        }

        public bool AnyTileAtPosition(GridPosition _pos, params TileType[] _types)
        {
            return TileTypesAtPosition(_pos, _types).Any();
        }

        public IEnumerable<PlaceholderTile> FloorsAtPosition(GridPosition _pos)
        {
            return TilesAtPosition(_pos).Where(_tile => _tile.type.IsAnyFloor());
        }

        public bool AnyFloorAtPosition(GridPosition _pos)
        {
            return FloorsAtPosition(_pos).Any();
        }

        public IEnumerable<PlaceholderTile> WallWindowDoorAtPosition(GridPosition _pos)
        {
            return TilesAtPosition(_pos).Where(_tile => _tile.type.IsWallOrWindowOrDoor());
        }

        /// <summary>
        /// Only tiles under the tile's own cell are checked. A wall facing in from the neighbouring
        /// cell is also listed there, so the opposite-wall rule in BuildingConflictsWith can find
        /// it.
        /// </summary>
        public bool AnyConflictingBuildingTile(PlaceholderTile _tile)
        {
            GridPosition pos = _tile.transform.position.AsGridPosition();
            return TilesAtPosition(pos).Any(_other => _tile.BuildingConflictsWith(_other));
        }

        /// <summary>
        /// Compares each unordered pair of tiles in the cell once, with j starting after i.
        /// </summary>
        public bool AnyConflictingEditorTile(GridPosition _pos)
        {
            var tiles = TilesAtPosition(_pos).ToList();
            for (int i = 0; i < tiles.Count; i++)
            {
                var tileA = tiles[i];
                for (int j = i + 1; j < tiles.Count; j++)
                {
                    var tileB = tiles[j];
                    if (tileA.EditorConflictsWith(tileB))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public IEnumerable<PlaceholderTile> TilesOfType(params TileType[] _types)
        {
            return allTiles.Where(_tile => _types.Contains(_tile.type));
        }

        public IEnumerable<PlaceholderTile> CanBlockAutoWall()
        {
            // AntiWall pieces count alongside walls, windows and doors here.
            return allTiles.Where(_tile => _tile.type.IsWallOrWindowOrDoor() || _tile.type == TileType.AntiWall);
        }

        public IEnumerable<PlaceholderTile> WallsWindowsAndDoors()
        {
            return allTiles.Where(_tile => _tile.type.IsWallOrWindowOrDoor());
        }

        public IEnumerable<PlaceholderTile> Windows()
        {
            return allTiles.Where(_tile => _tile.type.IsWindow());
        }
        #endregion
    }
}
