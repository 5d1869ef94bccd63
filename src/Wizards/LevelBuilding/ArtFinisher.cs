/*
 * Turns a grid of placeholder tiles into finished art: it corrects the facing and height variant
 * of walls, danger walls, doors and windows, can add corner pieces where walls meet, then gives
 * each placeholder still without art a prefab from the tileset and instantiates it.
 * AssignArtPrefabs is the public method that drives every other method in a fixed order. The
 * helpers share the placeholders storage it selects and the intelLocations set that FindIntel
 * fills, so none of them can run before it. Prefab choice tries tag matches, multi-tile art,
 * single-tile art and, for dark floor only, a fallback tileset. Each candidate must pass the
 * per-level, spacing, intel, corner and clearance checks reached through TileCanBePlaced. For
 * level art, as opposed to building art, intel items and commentary tapes are finally snapped onto
 * the cover beneath them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Wizards.LevelBuilding
{
    /// <summary>
    /// Builds one tileset's art lookups once in the constructor and reuses them on every
    /// AssignArtPrefabs call, while the per-call state (placeholders, intelLocations) is replaced
    /// at the start of each call.
    /// </summary>
    public class ArtFinisher
    {
        private readonly Tileset tileset;
        private readonly Tileset fallbackTileset;
        /// <summary>
        /// Art candidates per tile type for multi-cell prefabs, from CreateArtMap(true);
        /// PlaceArtTile sorts these lists in place, so their order changes between calls.
        /// </summary>
        private readonly Dictionary<TileType, List<ArtTile>> multiTileArt;
        private readonly Dictionary<TileType, List<ArtTile>> singleTileArt;
        /// <summary>
        /// Special prefab names per art map; TileCanBePlaced uses them to keep special art a
        /// minimum distance from other special art of the same tile type.
        /// </summary>
        private readonly HashSet<ArtPrefabName> multiSpecialNames;
        private readonly HashSet<ArtPrefabName> singleSpecialNames;

        /// <summary>
        /// Storage being finished in the current call, either Managers.Level.buildingTiles or
        /// levelTiles. It is null until AssignArtPrefabs runs, and every private helper reads it.
        /// </summary>
        private TileStorage placeholders;
        /// <summary>
        /// Grid cells holding intel or commentary tapes, refilled by FindIntel; placement rejects
        /// art that cannot hold intel on these cells.
        /// </summary>
        private HashSet<GridPosition> intelLocations;
        /// <summary>
        /// The two orientations Managers.Level.yAngle and that angle minus 90 degrees, read once in
        /// the constructor; OrientationIsSwapAngle tests against them to decide flips and low
        /// variants.
        /// </summary>
        private float swapAngleA;
        private float swapAngleB;


        public ArtFinisher(Tileset _tileset, Tileset _fallbackTileset = null)
        {
            tileset = _tileset;
            fallbackTileset = _fallbackTileset;

            // Both art maps and both special sets come from the main tileset only; the fallback
            // tileset is reached solely through GetFallbackTile and its name.
            multiTileArt = tileset.CreateArtMap(true);
            singleTileArt = tileset.CreateArtMap(false);
            multiSpecialNames = tileset.CreateSpecialSet(true);
            singleSpecialNames = tileset.CreateSpecialSet(false);

            placeholders = null;
            intelLocations = new HashSet<GridPosition>();

            swapAngleA = Managers.Level.yAngle;
            swapAngleB = Managers.Level.yAngle - 90f;
        }

        /// <summary>
        /// Runs the whole finishing pass. _overrideExisting clears every placeholder's art so all
        /// of it is chosen again. _placeCorners adds corner pieces. _prohibitedTags excludes art
        /// carrying any of those tags, except in the first, tag-matched attempt.
        /// </summary>
        public void AssignArtPrefabs(bool _overrideExisting, bool _placeCorners, bool _isBuilding, HashSet<string> _prohibitedTags)
        {
            if (_isBuilding)
            {
                placeholders = Managers.Level.buildingTiles;
            }
            else
            {
                placeholders = Managers.Level.levelTiles;
            }
            // The storage is shuffled before any pass walks it; the order in which the placement
            // loop visits tiles decides which placeholder claims art that maxPerLevel or spacing
            // limits first.
            placeholders.ShuffleAll();

            HideLevelMarkers();

            if (_overrideExisting)
            {
                foreach (var tile in placeholders.AllTiles())
                {
                    tile.ClearArtPrefab();
                }
            }
            else if (_isBuilding)
            {
                foreach (var wall in placeholders.AllTiles().Where(tile => TileTypeTools.IsWall(tile.type)))
                {
                    wall.ClearArtPrefab();
                }
            }

            // Order matters: intel cells must be known before placement checks them, wall and door
            // positions must be final before corners read their rotations, and corners must exist
            // before art marked cannotBePlacedInCorner is tested.
            FindIntel(_isBuilding);
            FixWallsAndDoors(_isBuilding);
            FixWindows();
            if (_placeCorners)
            {
                PlaceCorners();
                // Shuffled again so the corner tiles just added through AddTile are part of the
                // visit order as well.
                placeholders.ShuffleAll();
            }

            foreach (var placeholder in placeholders.AllTiles())
            {
                // Types flagged RemoveInArtFinisher only lose their placeholder art and receive no
                // prefab.
                if (TileTypeTools.RemoveInArtFinisher(placeholder.type))
                {
                    placeholder.RemovePlaceholderArt();
                }
                else if (placeholder.artPrefabName == ArtPrefabName.none)
                {
                    bool placedTile = false;
                    // First attempt: single-tile art carrying the placeholder's own artPrefabTag.
                    // This list is a fresh copy, and _prohibitedTags is not applied to it.
                    if (!string.IsNullOrEmpty(placeholder.artPrefabTag) && singleTileArt.ContainsKey(placeholder.type))
                    {
                        List<ArtTile> tileMatchesByTag = singleTileArt[placeholder.type].Where(art => art.tags.Contains(placeholder.artPrefabTag)).ToList();
                        if (tileMatchesByTag.Count > 0)
                        {
                            placedTile = PlaceArtTile(placeholder, tileMatchesByTag, singleSpecialNames, null);
                        }
                    }
                    // Multi-tile art is tried before single-tile art, and it needs the
                    // neighbouring placeholders to have no art yet, so it only fits while those
                    // are still unfilled.
                    if (!placedTile && multiTileArt.ContainsKey(placeholder.type))
                    {
                        placedTile = PlaceArtTile(placeholder, multiTileArt[placeholder.type], multiSpecialNames, _prohibitedTags);
                    }
                    if (!placedTile && singleTileArt.ContainsKey(placeholder.type))
                    {
                        placedTile = PlaceArtTile(placeholder, singleTileArt[placeholder.type], singleSpecialNames, _prohibitedTags);
                    }
                    // The fallback tileset is used only for DarkFloor, and only when a fallback
                    // tileset was given.
                    if (!placedTile && placeholder.type == TileType.DarkFloor && fallbackTileset != null)
                    {
                        placedTile = PlaceFallbackArtTile(placeholder);
                    }
                    if (placedTile)
                    {
                        placeholder.InstantiateArtPrefab();
                    }
                    else
                    {
                        // In building mode an unfilled placeholder is destroyed at once;
                        // ClearNulls after the loop drops those entries, since Unity reports
                        // destroyed objects as null.
                        if (_isBuilding)
                        {
                            placeholder.gameObject.SetActive(false);
                            UnityEngine.Object.DestroyImmediate(placeholder.gameObject);
                        }
                        else
                        {
                            Dev.Log("ArtTileDirections", "Unable to place any", placeholder.type, "@", placeholder.transform.position);
                        }
                    }
                }
            }

            if (_isBuilding)
            {
                placeholders.ClearNulls();
            }
            else
            {
                // Level pass only, run after every prefab has been instantiated.
                PlaceIntelOnCover();
            }
        }

        /// <summary>
        /// Snaps each intel item, plus each commentary tape when commentary is on, onto the cover
        /// at its cell. It finds a Cover or DoubleCover there and moves the item's first intel
        /// transform onto the cover's intel transform nearest the item's grid position, copying
        /// both position and rotation. Items with no cover get a warning.
        /// </summary>
        private void PlaceIntelOnCover()
        {
            IEnumerable<PlaceableOnCover> allPlaceableOnCover = placeholders.TilesOfType(TileType.Intel).OfType<PlaceableOnCover>();
            if (Managers.Options.CommentaryEnabled)
            {
                // Union also drops any object that appears in both sequences.
                allPlaceableOnCover = allPlaceableOnCover.Union(Managers.Level.levelContainer.GetComponentsInChildren<CommentaryTape>());
            }

            foreach (var _intel in allPlaceableOnCover)
            {
                PlaceholderTile cover = placeholders.TileTypesAtPosition(_intel.gridPosition, TileType.Cover, TileType.DoubleCover).FirstOrDefault();
                // A child tile of a multi-tile cover is swapped for the Cover placeholder found at
                // its artElementPosition before transforms are read.
                if (cover != null && cover.IsChildTile)
                {
                    cover = placeholders.TileTypeAtPosition(cover.artElementPosition.AsGridPosition(), TileType.Cover).FirstOrDefault();
                }
                if (cover != null)
                {
                    Transform intelTransform = _intel.GetIntelTransforms(false).FirstOrDefault();
                    if (intelTransform != null)
                    {
                        Transform closestTransform = cover.GetIntelTransforms(true).MinElement((_transform) => Vector3.Distance(_transform.position, _intel.gridPosition.AsVector3()));
                        if (intelTransform != null && closestTransform != null)
                        {
                            intelTransform.position = closestTransform.position;
                            intelTransform.rotation = closestTransform.rotation;
                        }
                    }
                }
                else
                {
                    Dev.LogWarning("ArtFinisher", "Could not find cover to place intel on at", _intel.gridPosition);
                }
            }
        }

        /// <summary>
        /// Flips windows that face the wrong way, then gives exterior windows their low or tall
        /// variant.
        /// </summary>
        private void FixWindows()
        {
            foreach (var window in placeholders.TilesOfType(TileType.Window, TileType.LowWindow, TileType.WindowInterior))
            {
                // A tall Window is flipped when its own cell has no floor but its facing cell
                // does; a WindowInterior is flipped whenever it is at a swap angle. Flipping moves
                // the piece onto its facing cell and turns it 180 degrees.
                if (window.type == TileType.Window && !placeholders.FloorsAtPosition(window.transform.position.AsGridPosition()).Any() && placeholders.FloorsAtPosition(window.FacingPosition).Any()
                    || window.type == TileType.WindowInterior && OrientationIsSwapAngle(window))
                {
                    window.transform.position = window.FacingPosition.AsVector3();
                    window.transform.Rotate(0f, 180f, 0f);
                }

                // Only Window and LowWindow get a height; WindowInterior keeps its type.
                if (window.type == TileType.Window || window.type == TileType.LowWindow)
                {
                    SliceWindowIfNeeded(window);
                }
            }
        }

        /// <summary>
        /// Adds a corner piece at each half-unit grid point where walls, windows or doors meet and
        /// no corner exists yet.
        /// </summary>
        private void PlaceCorners()
        {
            List<PlaceholderTile> helper = new List<PlaceholderTile>();
            // Existing corners sit on half-unit points, so adding 0.5 on x and z maps a corner at
            // (1.5, 0, 2.5) to key (2, 3), the same key the loop builds for that point, and
            // already cornered points are skipped.
            HashSet<GridPosition> cornerPositions = new HashSet<GridPosition>(placeholders.TilesOfType(TileType.Corner, TileType.LowCorner).Select(_tile => (_tile.transform.position + new Vector3(0.5f, 0f, 0.5f)).AsGridPosition()));

            // x and z run one past XMax and ZMax because corner points sit half a unit before each
            // cell, so the far edges need one more column and row.
            for (int x = Managers.Level.XMin; x <= Managers.Level.XMax + 1; x++)
            {
                for (int z = Managers.Level.ZMin; z <= Managers.Level.ZMax + 1; z++)
                {
                    GridPosition gridPosition = new GridPosition(x, z);
                    if (cornerPositions.Contains(gridPosition))
                    {
                        continue;
                    }

                    // Key (x, z) stands for the point (x - 0.5, z - 0.5). Every tile is tested
                    // against each point, so this pass costs grid points times tiles.
                    Vector3 position = new Vector3(x - 0.5f, 0f, z - 0.5f);
                    helper.Clear();
                    foreach (var wall in placeholders.AllTiles())
                    {
                        if (TileTypeTools.IsWallOrWindowOrDoor(wall.type) && WallIsTouchingCorner(wall, position))
                        {
                            helper.Add(wall);
                        }
                    }
                    bool hasZWall = false;
                    bool hasXWall = false;
                    bool hasRegularWall = false;
                    bool lookWindowAtCorner = true;
                    foreach (var helperWall in helper)
                    {
                        // Rotations 0 and 180 count as one axis, 90 and 270 as the other; both
                        // axes must be present for a turn.
                        if (Dev.YRotationIs(helperWall.transform, 0f) || Dev.YRotationIs(helperWall.transform, 180f))
                        {
                            hasZWall = true;
                        }
                        if (Dev.YRotationIs(helperWall.transform, 90f) || Dev.YRotationIs(helperWall.transform, 270f))
                        {
                            hasXWall = true;
                        }
                        // Any tall Wall or Window makes the corner tall; only low pieces give a
                        // low corner.
                        if (helperWall.type == TileType.Wall || helperWall.type == TileType.Window)
                        {
                            hasRegularWall = true;
                        }
                        // lookWindowAtCorner stays true only if every touching piece is a window.
                        if (!TileTypeTools.IsWindow(helperWall.type))
                        {
                            lookWindowAtCorner = false;
                        }
                    }

                    // A corner is placed where both axes meet, or, for tilesets with
                    // singleWallsNeedCorners, where exactly one piece touches the point.
                    if (hasZWall && hasXWall || (tileset.singleWallsNeedCorners && helper.Count == 1))
                    {
                        PlaceCornerAtPosition(position, hasRegularWall, lookWindowAtCorner);
                    }
                }
            }
        }

        /// <summary>
        /// Corner points lie on half units, so Floor and Ceil give the four cells around one: for
        /// (1.5, 2.5) they are (1, 2), (2, 2), (1, 3) and (2, 3). A wall touches the point only if
        /// it stands in one of those cells with one of the two rotations listed for that cell.
        /// </summary>
        private bool WallIsTouchingCorner(PlaceholderTile _wall, Vector3 _cornerPos)
        {
            Vector3 wallPos = new Vector3(Mathf.Floor(_cornerPos.x), 0f, Mathf.Floor(_cornerPos.z)); // bottom left wall
            if (Dev.SameGridPosition(_wall.transform.position, wallPos)) // wall on bottom left corner
            {
                if (Dev.YRotationIs(_wall.transform, 0f) || Dev.YRotationIs(_wall.transform, 90f))
                {
                    return true;
                }
            }

            wallPos = new Vector3(Mathf.Ceil(_cornerPos.x), 0f, Mathf.Floor(_cornerPos.z)); // bottom right wall
            if (Dev.SameGridPosition(_wall.transform.position, wallPos)) // wall on bottom right corner
            {
                if (Dev.YRotationIs(_wall.transform, 0f) || Dev.YRotationIs(_wall.transform, 270f))
                {
                    return true;
                }
            }

            wallPos = new Vector3(Mathf.Floor(_cornerPos.x), 0f, Mathf.Ceil(_cornerPos.z)); // top left wall
            if (Dev.SameGridPosition(_wall.transform.position, wallPos)) // wall on top left corner
            {
                if (Dev.YRotationIs(_wall.transform, 180f) || Dev.YRotationIs(_wall.transform, 90f))
                {
                    return true;
                }
            }

            wallPos = new Vector3(Mathf.Ceil(_cornerPos.x), 0f, Mathf.Ceil(_cornerPos.z));
            if (Dev.SameGridPosition(_wall.transform.position, wallPos)) // wall on top right corner
            {
                if (Dev.YRotationIs(_wall.transform, 180f) || Dev.YRotationIs(_wall.transform, 270f))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Spawns the saveable tall or low corner prefab at the point, hands it to
        /// SetObjectsContainer and registers its PlaceholderTile in storage so later passes and
        /// placement see it. A corner touching only windows has every child collider disabled.
        /// </summary>
        private void PlaceCornerAtPosition(Vector3 _position, bool _tallCorner, bool _onlyWindows)
        {
            var newCorner = GameObject.Instantiate(_tallCorner ? Managers.LevelEditor.cornerSaveable : Managers.LevelEditor.lowCornerSaveable, _position, Quaternion.identity);
            Managers.Level.SetObjectsContainer(newCorner.gameObject);
            placeholders.AddTile(newCorner.GetComponent<PlaceholderTile>());
            if (_onlyWindows)
            {
                Collider[] colliders = newCorner.GetComponentsInChildren<Collider>();
                foreach (var coll in colliders)
                {
                    coll.enabled = false;
                }
            }
        }

        /// <summary>
        /// Facing is fixed before height because the height rules read the facing cell: walls are
        /// flipped if needed and then sliced, danger walls and doors are sliced, and for levels a
        /// further pass can lower connected walls.
        /// </summary>
        private void FixWallsAndDoors(bool _isBuilding)
        {
            foreach (var wall in placeholders.AllTiles().Where(_tile => TileTypeTools.IsWall(_tile.type)))
            {
                FixWallRotation(wall, _isBuilding);

                SliceWallIfNeeded(wall);
            }

            foreach (var dangerWall in placeholders.AllTiles().Where(_tile => TileTypeTools.IsDangerWall(_tile.type)))
            {
                SliceDangerWallIfNeeded(dangerWall);
            }

            foreach (var door in placeholders.TilesOfType(TileType.ReinforcementDoor, TileType.LowReinforcementDoor,
                TileType.SecurityDoor, TileType.LowSecurityDoor, TileType.NeutralDoor, TileType.LowNeutralDoor))
            {
                SliceDoorIfNeeded(door);
            }

            if (!_isBuilding)
            {
                Queue<PlaceholderTile> startTiles = new Queue<PlaceholderTile>();
                // Start points are tall walls that have a swap-angle wall, window or door among
                // GetInternalCornerNeighboringWalls.
                foreach (var wall in placeholders.AllTiles().Where(_tile => _tile.type == TileType.Wall))
                {
                    if (GetInternalCornerNeighboringWalls(wall).Where(_neighbor => OrientationIsSwapAngle(_neighbor)).Any())
                    {
                        startTiles.Enqueue(wall);
                    }
                }
                FixConcaveWallSections(startTiles);
            }
        }

        /// <summary>
        /// Walks outward from the start walls and lowers every tall Wall it reaches. It follows
        /// same-rotation pieces one step to the left and right, and neighbours from
        /// GetInternalCornerNeighboringWalls that are not at a swap angle; windows and doors are
        /// walked through but keep their type. A tile is only closed when dequeued, so it can be
        /// queued more than once, and a repeat visit just repeats the same change.
        /// </summary>
        private void FixConcaveWallSections(Queue<PlaceholderTile> _startTiles)
        {
            HashSet<PlaceholderTile> closed = new HashSet<PlaceholderTile>();
            while (_startTiles.Any())
            {
                PlaceholderTile current = _startTiles.Dequeue();
                closed.Add(current);
                if (current.type == TileType.Wall)
                {
                    current.type = TileType.LowWall;
                }
                foreach (var neighbor in GetAlignedNeighboringWalls(current, current.Left)
                    .Concat(GetAlignedNeighboringWalls(current, current.Right))
                    .Concat(GetInternalCornerNeighboringWalls(current).Where(_neighbor => !OrientationIsSwapAngle(_neighbor))))
                {
                    if (!closed.Contains(neighbor))
                    {
                        _startTiles.Enqueue(neighbor);
                    }
                }
            }
        }

        /// <summary>
        /// Returns wall, window or door pieces anchored exactly on the cell one step along _dir
        /// with the same y rotation as _tile, so the walk stays on one straight line.
        /// </summary>
        private IEnumerable<PlaceholderTile> GetAlignedNeighboringWalls(PlaceholderTile _tile, GridPosition _dir)
        {
            var searchPos = _tile.gridPosition + _dir;
            return placeholders.TilesAtPosition(searchPos)
                .Where(_neighbor => _neighbor.gridPosition == searchPos
                    && TileTypeTools.IsWallOrWindowOrDoor(_neighbor.type)
                    && Dev.SameYRotation(_neighbor, _tile));
        }

        /// <summary>
        /// Returns wall, window or door pieces that TilesAtPosition reports for the tile's facing
        /// cell but whose own grid position is a different cell, leaving out _tile itself.
        /// </summary>
        private IEnumerable<PlaceholderTile> GetInternalCornerNeighboringWalls(PlaceholderTile _tile)
        {
            return placeholders.TilesAtPosition(_tile.FacingPosition)
                .Where(_neighbor => _neighbor != _tile && _neighbor.gridPosition != _tile.FacingPosition && TileTypeTools.IsWallOrWindowOrDoor(_neighbor.type));
        }

        /// <summary>
        /// Three flip rules, each moving the piece onto its facing cell and turning it 180 degrees:
        /// no floor under it but floor ahead; otherwise, in levels only and never for doors, a
        /// swap-angle piece with floor ahead; and, tested after those two, dark floor under a wall
        /// of an exterior-corridor tileset with plain floor ahead, or SpaceFill under it with any
        /// floor ahead.
        /// </summary>
        private void FixWallRotation(PlaceholderTile _placeholder, bool _isBuilding)
        {
            if (!placeholders.FloorsAtPosition(_placeholder.transform.position.AsGridPosition()).Any() && placeholders.FloorsAtPosition(_placeholder.FacingPosition).Any())
            {
                _placeholder.transform.position = _placeholder.FacingPosition.AsVector3();
                _placeholder.transform.Rotate(0f, 180f, 0f);
            }
            else if (OrientationIsSwapAngle(_placeholder) && placeholders.FloorsAtPosition(_placeholder.FacingPosition).Any() && !_isBuilding
                && !TileTypeTools.IsDoor(_placeholder.type))
            {
                _placeholder.transform.position = _placeholder.FacingPosition.AsVector3();
                _placeholder.transform.Rotate(0f, 180f, 0f);
            }
            if (
                (tileset.corridorIsExterior && placeholders.TileTypeAtPosition(_placeholder.gridPosition, TileType.DarkFloor).Any() && placeholders.TileTypeAtPosition(_placeholder.FacingPosition, TileType.Floor).Any())
                || (placeholders.TileTypeAtPosition(_placeholder.gridPosition, TileType.SpaceFill).Any() && placeholders.FloorsAtPosition(_placeholder.FacingPosition).Any())
                )
            {
                _placeholder.transform.position = _placeholder.FacingPosition.AsVector3();
                _placeholder.transform.Rotate(0f, 180f, 0f);
            }
        }

        /// <summary>
        /// Drops destroyed tiles from storage, then collects intel and commentary tape cells;
        /// building passes leave the set empty.
        /// </summary>
        private void FindIntel(bool _isBuilding)
        {
            intelLocations.Clear();
            placeholders.ClearNulls();
            if (_isBuilding)
            {
                return;
            }

            intelLocations.UnionWith(placeholders.TilesOfType(TileType.Intel).Select(_tile => _tile.gridPosition));
            if (Managers.Options.CommentaryEnabled)
            {
                intelLocations.UnionWith(Managers.Level.levelContainer.GetComponentsInChildren<CommentaryTape>().Select(t => t.gridPosition));
            }
        }

        private void SliceWallIfNeeded(PlaceholderTile _placeholder)
        {
            // Low variant when the piece is at a swap angle or its facing cell holds floor or
            // SpaceFill; tall otherwise.
            if (OrientationIsSwapAngle(_placeholder) || placeholders.FloorsAtPosition(_placeholder.FacingPosition).Any() || placeholders.TileTypeAtPosition(_placeholder.FacingPosition, TileType.SpaceFill).Any())
            {
                // Dark walls stay dark and only their height changes.
                _placeholder.type = TileTypeTools.IsDarkWall(_placeholder.type) ? TileType.DarkLowWall : TileType.LowWall;
            }
            else
            {
                _placeholder.type = TileTypeTools.IsDarkWall(_placeholder.type) ? TileType.DarkWall : TileType.Wall;
            }
        }

        /// <summary>
        /// Same low-or-tall rule as ordinary walls, with no dark variant.
        /// </summary>
        private void SliceDangerWallIfNeeded(PlaceholderTile _placeholder)
        {
            if (OrientationIsSwapAngle(_placeholder) || placeholders.FloorsAtPosition(_placeholder.FacingPosition).Any() || placeholders.TileTypeAtPosition(_placeholder.FacingPosition, TileType.SpaceFill).Any())
            {
                _placeholder.type = TileType.LowDangerWall;
            }
            else
            {
                _placeholder.type = TileType.DangerWall;
            }
        }

        /// <summary>
        /// If the tileset has no single-tile art for a family's low door, the door is forced tall
        /// so it can still find art; otherwise the wall rule picks low or tall.
        /// </summary>
        private void SliceDoorIfNeeded(PlaceholderTile _placeholder)
        {
            if (TileTypeTools.IsSecurityDoor(_placeholder.type) && !singleTileArt.ContainsKey(TileType.LowSecurityDoor))
            {
                _placeholder.type = TileType.SecurityDoor;
            }
            else if (TileTypeTools.IsReinforcementDoor(_placeholder.type) && !singleTileArt.ContainsKey(TileType.LowReinforcementDoor))
            {
                _placeholder.type = TileType.ReinforcementDoor;
            }
            else if (TileTypeTools.IsNeutralDoor(_placeholder.type) && !singleTileArt.ContainsKey(TileType.LowNeutralDoor))
            {
                _placeholder.type = TileType.NeutralDoor;
            }
            else if (OrientationIsSwapAngle(_placeholder) || placeholders.FloorsAtPosition(_placeholder.FacingPosition).Any()
                || placeholders.TileTypeAtPosition(_placeholder.FacingPosition, TileType.SpaceFill).Any())
            {
                _placeholder.type = GetDoorOfHeight(_placeholder.type, true);
            }
            else
            {
                _placeholder.type = GetDoorOfHeight(_placeholder.type, false);
            }
        }

        /// <summary>
        /// Maps a door type to the low or tall member of its family; any other type is logged as an
        /// error and returned unchanged.
        /// </summary>
        private TileType GetDoorOfHeight(TileType _currentType, bool _lowVersion)
        {
            if (TileTypeTools.IsSecurityDoor(_currentType))
            {
                return _lowVersion ? TileType.LowSecurityDoor : TileType.SecurityDoor;
            }
            if (TileTypeTools.IsReinforcementDoor(_currentType))
            {
                return _lowVersion ? TileType.LowReinforcementDoor : TileType.ReinforcementDoor;
            }
            if (TileTypeTools.IsNeutralDoor(_currentType))
            {
                return _lowVersion ? TileType.LowNeutralDoor : TileType.NeutralDoor;
            }

            Dev.LogError("ArtFinisher", "GetDoorOfHeight cannot adjust height of tile type:", _currentType);
            return _currentType;
        }

        private void SliceWindowIfNeeded(PlaceholderTile _placeholder)
        {
            if (OrientationIsSwapAngle(_placeholder) || placeholders.FloorsAtPosition(_placeholder.FacingPosition).Any() || placeholders.TileTypeAtPosition(_placeholder.FacingPosition, TileType.SpaceFill).Any())
            {
                _placeholder.type = TileType.LowWindow;
            }
            else
            {
                _placeholder.type = TileType.Window;
            }
        }

        /// <summary>
        /// Hides every LevelMarker under the level container before art is placed.
        /// </summary>
        private void HideLevelMarkers()
        {
            Array.ForEach(Managers.Level.levelContainer.GetComponentsInChildren<LevelMarker>(), _m => _m.HideMarker());
        }

        /// <summary>
        /// True when the rotation matches either swap angle set in the constructor.
        /// </summary>
        private bool OrientationIsSwapAngle(Component _obj)
        {
            return _obj.transform.rotation.OrientationIsAngle(swapAngleA) || _obj.transform.rotation.OrientationIsAngle(swapAngleB);
        }

        /// <summary>
        /// Tries candidates in place-order and assigns the first one that is allowed here, naming
        /// it under the main tileset; returns false when none fits.
        /// </summary>
        private bool PlaceArtTile(PlaceholderTile _placeholder, List<ArtTile> _artTiles, HashSet<ArtPrefabName> _specialNames, HashSet<string> _prohibitedTags)
        {
            // Shuffling before the sort by ComparePlaceOrder varies which of equally ranked
            // candidates is tried first.
            _artTiles.ShuffleList();
            _artTiles.Sort((a, b) => a.ComparePlaceOrder(b));

            for (int i = 0; i < _artTiles.Count; ++i)
            {
                ArtTile art = _artTiles[i];
                // A null _prohibitedTags, as passed by the tag-matched attempt, turns this filter
                // off.
                if (_prohibitedTags != null)
                {
                    if (art.tags.Any(_tag => _prohibitedTags.Contains(_tag)))
                    {
                        continue;
                    }
                }
                bool canBePlaced = TileCanBePlaced(_placeholder, art, _specialNames);
                if (canBePlaced)
                {
                    _placeholder.SetArtPrefab(new ArtPrefabName(tileset.name, art.prefabName));
                    return canBePlaced;
                }
            }
            return false;
        }

        /// <summary>
        /// Only the geometric checks of the two-argument TileCanBePlaced apply to fallback art;
        /// per-level counts, spacing, corner and intel rules are not tested, and the art is named
        /// under the fallback tileset.
        /// </summary>
        private bool PlaceFallbackArtTile(PlaceholderTile _placeholder)
        {
            bool canBePlaced = false;
            ArtTile artTile = fallbackTileset.GetFallbackTile(_placeholder.type);
            if (artTile != null && TileCanBePlaced(_placeholder, artTile))
            {
                canBePlaced = true;
                _placeholder.SetArtPrefab(new ArtPrefabName(fallbackTileset.name, artTile.prefabName));
            }

            return canBePlaced;
        }

        /// <summary>
        /// Applies level-wide rules, then orientation and geometry. Counting starts at 1 for the
        /// candidate itself and adds each other same-type placeholder already using this art: with
        /// maxPerLevel 2, the first copy found gives 2 and passes, a second gives 3 and rejects.
        /// </summary>
        private bool TileCanBePlaced(PlaceholderTile _placeholder, ArtTile _prefab, HashSet<ArtPrefabName> _specialNames)
        {
            ArtPrefabName placeholderArtName = new ArtPrefabName(tileset.name, _prefab.prefabName);
            int numCurrentTilesOfType = 1;
            foreach (var tile in placeholders.AllTiles())
            {
                // Only same-type placeholders matter. Copies must also lie farther than
                // minDistanceToCopy on the ground, and a special candidate must stay farther than
                // minDistanceToSpecial from any tile whose different art is in _specialNames.
                if (tile.type == _placeholder.type && tile != _placeholder)
                {
                    // this checks to see if another placeholder has the same art
                    if (tile.artPrefabName == placeholderArtName)
                    {
                        ++numCurrentTilesOfType;
                        if (_prefab.maxPerLevel > 0 && numCurrentTilesOfType > _prefab.maxPerLevel)
                        {
                            return false;
                        }
                        if (_prefab.minDistanceToCopy > 0f && Dev.GroundDistance(_placeholder.transform.position, tile.transform.position) <= _prefab.minDistanceToCopy)
                        {
                            return false;
                        }
                        continue;
                    }

                    // this checks for placeholders of a different art name, but is also a special one
                    if (_prefab.IsSpecial && _specialNames.Contains(tile.artPrefabName)
                        && Dev.GroundDistance(_placeholder.transform.position, tile.transform.position) <= _prefab.minDistanceToSpecial)
                    {
                        return false;
                    }
                }
            }

            // This only checks the origin cell; MultiTileCanBePlaced repeats the corner rule for
            // the other footprint cells.
            if (_prefab.cannotBePlacedInCorner && placeholders.TileTypeAtPosition(_placeholder.gridPosition, TileType.Corner).Any())
            {
                return false;
            }

            // Intel cells refuse art that cannot hold intel, but only for tile types that can hold
            // intel at all.
            if (TileTypeTools.CanHoldIntel(_placeholder.type) && !_prefab.canHoldIntel && intelLocations.Contains(_placeholder.gridPosition))
            {
                return false;
            }

            if (TileTypeTools.CanRotate(_placeholder.type))
            {
                // Rotatable types start from a random quarter turn; each pass turns 90 degrees and
                // then tests, so all four orientations are tried, starting 90 degrees past the
                // random one. If none fits, the four turns return the tile to that random start,
                // not to its rotation before the call.
                _placeholder.transform.rotation = Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0, 4) * 90f);
                bool canBePlaced = false;
                for (int rotations = 0; rotations < 4 && !canBePlaced; canBePlaced = TileCanBePlaced(_placeholder, _prefab), rotations++)
                {
                    _placeholder.transform.Rotate(Vector3.up * 90f);
                }
                return canBePlaced;
            }
            else if (_placeholder.type == TileType.DoubleCover)
            {
                // Double cover starts in a random one of its two facings and flips once more if
                // the first test fails.
                if (Dev.RandomChance(0.5f))
                {
                    FlipDoubleCover(_placeholder);
                }
                bool canBePlaced = TileCanBePlaced(_placeholder, _prefab);
                if (!canBePlaced)
                {
                    FlipDoubleCover(_placeholder);
                    canBePlaced = TileCanBePlaced(_placeholder, _prefab);
                }

                return canBePlaced;
            }
            else
            {
                return TileCanBePlaced(_placeholder, _prefab);
            }
        }

        /// <summary>
        /// Moves the piece onto its facing cell and turns it 180 degrees, the same flip used for
        /// walls and windows.
        /// </summary>
        private static void FlipDoubleCover(PlaceholderTile _placeholder)
        {
            _placeholder.transform.position = _placeholder.FacingPosition.AsVector3();
            _placeholder.transform.Rotate(0f, 180f, 0f);
        }

        /// <summary>
        /// Geometry only: side clearance first, then, for multi-tile art, the whole footprint,
        /// which also assigns the art when it fits.
        /// </summary>
        private bool TileCanBePlaced(PlaceholderTile _placeholder, ArtTile _prefab)
        {
            bool isClearCentral = TileHasDirectionClearance(_placeholder, _prefab);
            if (isClearCentral && _prefab.IsMultiTile)
            {
                isClearCentral = MultiTileCanBePlaced(_placeholder, _prefab);
            }
            return isClearCentral;
        }

        /// <summary>
        /// Walks the footprint with x along the placeholder's right and z along its forward; a 2 by
        /// 1 prefab covers the origin and origin plus right. Every non-origin cell must hold an
        /// artless placeholder of the prefab's type, which becomes a child of the origin on
        /// success. Double cover skips this lookup, so only clearance, corner and intel are checked
        /// for it.
        /// </summary>
        private bool MultiTileCanBePlaced(PlaceholderTile _placeholder, ArtTile _prefab)
        {
            List<PlaceholderTile> overlap = new List<PlaceholderTile>();

            for (int x = 0; x < _prefab.xSize; ++x)
            {
                for (int z = 0; z < _prefab.zSize; ++z)
                {
                    Vector3 currentPos = _placeholder.transform.position + _placeholder.transform.forward * z + _placeholder.transform.right * x;

                    // Only inner edges are tested, since the last column and row have no neighbour
                    // inside the footprint; cover is not checked here.
                    if (x < _prefab.xSize - 1 && !DirectionIsClear(currentPos, _placeholder.transform.right, false))
                    {
                        return false;
                    }
                    if (z < _prefab.zSize - 1 && !DirectionIsClear(currentPos, _placeholder.transform.forward, false))
                    {
                        return false;
                    }

                    if (_placeholder.type != TileType.DoubleCover)
                    {
                        if (x != 0 || z != 0)
                        {
                            // FindPlaceholderTypePosition compares this angle only when the prefab
                            // type is a wall.
                            float yAngle = _placeholder.transform.rotation.eulerAngles.y;
                            PlaceholderTile tileLocation = FindPlaceholderTypePosition(_prefab.type, currentPos, yAngle);
                            if (tileLocation == null)
                            {
                                return false;
                            }
                            if (tileLocation.artPrefabName != ArtPrefabName.none)
                            {
                                return false;
                            }
                            overlap.Add(tileLocation);
                        }
                    }

                    if (_prefab.cannotBePlacedInCorner && placeholders.TileTypeAtPosition(currentPos.AsGridPosition(), TileType.Corner).Any())
                    {
                        return false;
                    }

                    if (TileTypeTools.CanHoldIntel(_placeholder.type) && !_prefab.canHoldIntel && intelLocations.Contains(currentPos.AsGridPosition()))
                    {
                        return false;
                    }
                }
            }

            // all clear, lock it in
            _placeholder.SetArtPrefab(new ArtPrefabName(tileset.name, _prefab.prefabName));
            foreach (var child in overlap)
            {
                child.SetChildOf(_placeholder);
            }
            return true;
        }

        /// <summary>
        /// Wall art with needsZNegativeClear fails if a Cover placeholder sits on any of the xSize
        /// cells along the wall. Other types with directional checks test each flagged side: every
        /// footprint cell on that edge needs no wall or door toward the next cell and no cover in
        /// it. For xSize 2, zSize 3 and needsXPositiveClear, cells at right*1 plus forward*0, 1 and
        /// 2 are tested toward right.
        /// </summary>
        private bool TileHasDirectionClearance(PlaceholderTile _placeholder, ArtTile _prefab)
        {
            if (TileTypeTools.IsWall(_prefab.type))
            {
                if (_prefab.needsZNegativeClear)
                {
                    for (int _width = 0; _width < _prefab.xSize; ++_width)
                    {
                        Vector3 coverPos = _placeholder.transform.position + (_placeholder.transform.right * _width);
                        if (FindPlaceholderTypePosition(TileType.Cover, coverPos) != null)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            if (TileTypeTools.HasDirectionalChecks(_prefab.type))
            {
                if (_prefab.needsXPositiveClear)
                {
                    for (int z = 0; z < _prefab.zSize; ++z)
                    {
                        Vector3 checkPos = _placeholder.transform.position + _placeholder.transform.right * (_prefab.xSize - 1) + _placeholder.transform.forward * z;
                        if (!DirectionIsClear(checkPos, _placeholder.transform.right))
                        {
                            Dev.Log("ArtTileDirections", "no clearance x+", _prefab.name, "@", _placeholder.transform.position, "y:", _placeholder.transform.eulerAngles.y);
                            return false;
                        }
                    }
                }
                if (_prefab.needsXNegativeClear)
                {
                    for (int z = 0; z < _prefab.zSize; ++z)
                    {
                        Vector3 checkPos = _placeholder.transform.position + _placeholder.transform.forward * z;
                        if (!DirectionIsClear(checkPos, -_placeholder.transform.right))
                        {
                            Dev.Log("ArtTileDirections", "no clearance x-", _prefab.name, "@", _placeholder.transform.position, "y:", _placeholder.transform.eulerAngles.y);
                            return false;
                        }
                    }
                }
                if (_prefab.needsZPositiveClear)
                {
                    for (int x = 0; x < _prefab.xSize; ++x)
                    {
                        Vector3 checkPos = _placeholder.transform.position + _placeholder.transform.forward * (_prefab.zSize - 1) + _placeholder.transform.right * x;
                        if (!DirectionIsClear(checkPos, _placeholder.transform.forward))
                        {
                            Dev.Log("ArtTileDirections", "no clearance z+", _prefab.name, "@", _placeholder.transform.position, "y:", _placeholder.transform.eulerAngles.y);
                            return false;
                        }
                    }
                }
                if (_prefab.needsZNegativeClear)
                {
                    for (int x = 0; x < _prefab.xSize; ++x)
                    {
                        Vector3 checkPos = _placeholder.transform.position + _placeholder.transform.right * x;
                        if (!DirectionIsClear(checkPos, -_placeholder.transform.forward))
                        {
                            Dev.Log("ArtTileDirections", "no clearance z-", _prefab.name, "@", _placeholder.transform.position, "y:", _placeholder.transform.eulerAngles.y);
                            return false;
                        }
                    }
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Tests the one-unit step from _fromPosition along _direction: it fails on a wall or door
        /// in between and, unless _checkCover is false, on a Cover placeholder at the end point.
        /// </summary>
        private bool DirectionIsClear(Vector3 _fromPosition, Vector3 _direction, bool _checkCover = true)
        {
            Vector3 endPosition = _fromPosition + _direction;
            if (!Dev.NoWallsOrDoorsBetween(_fromPosition, endPosition))
            {
                return false;
            }
            if (_checkCover && FindPlaceholderTypePosition(TileType.Cover, endPosition) != null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Linear scan returning the first tile of _type within about 0.32 units of _position
        /// (squared distance under 0.1). Wall types must also be within 1 degree of _yAngle, with
        /// DeltaAngle handling wrap so 359.5 matches 0; other types ignore rotation, so the default
        /// angle of 0 has no effect on cover lookups.
        /// </summary>
        private PlaceholderTile FindPlaceholderTypePosition(TileType _type, Vector3 _position, float _yAngle = 0f)
        {
            foreach (PlaceholderTile tile in placeholders.AllTiles())
            {
                float yRot = Mathf.Abs(Mathf.DeltaAngle(_yAngle, tile.transform.rotation.eulerAngles.y));
                if (tile.type == _type)
                {
                    if ((_position - tile.transform.position).sqrMagnitude < 0.1f)
                    {
                        if (!TileTypeTools.IsWall(_type) || yRot < 1f)
                        {
                            return tile;
                        }
                    }
                }
            }
            return null;
        }
    }
}
