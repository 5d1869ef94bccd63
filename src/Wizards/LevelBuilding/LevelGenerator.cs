/*
 * Fills a level's grid with wizards, cover, a laptop, intel, windows, enemy doors, enemies and
 * explosive barrels according to a MissionRecipe. ParsePositions first builds one PositionInfo per
 * floor or corridor tile, plus sets of door, breach and overwatch positions, and each later
 * placement step both reads and sets flags on those records. Because of that shared state, the
 * steps in the GenerateLevel coroutine depend on their order. Amounts are recipe fractions scaled
 * by the floor tile count or by the counted window and door options, rounded with RoundUp. Nav
 * mesh queries measure distances to doors and reject cover that would cut the path from the doors
 * to the far end of the level.
 */
namespace Wizards.LevelBuilding {
    using Interactive;
    using People;
    using SaveSystem;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.AI;

    /// <summary>
    /// Holds per-tile state between placement steps, so a single instance should run ParsePositions
    /// (via GenerateLevel) before any placement; ParsePositions clears every collection, so a
    /// second run starts fresh.
    /// </summary>
    public class LevelGenerator {
        /// <summary>
        /// Only PlaceWindows reads this; GenerateLevel calls it with the default, so the
        /// targettable-based ordering is unused in the shown flow.
        /// </summary>
        public enum WindowPlacement {
            any,
            behindEnemies,
            notBehindEnemies
        }

        /// <summary>
        /// Read from each enemy's class data; Overwatch enemies are placed first and mark their
        /// line of fire as hazardous for later placements.
        /// </summary>
        public enum EnemyPlacement {
            Default,
            Overwatch
        }

        /// <summary>
        /// One record per corridor or floor tile; placement steps set these flags so later steps
        /// can avoid or prefer the tile.
        /// </summary>
        class PositionInfo {
            public GridPosition position;
            public bool inCorridor;
            /// <summary>
            /// Count of cardinal neighbours that are also recorded tiles with no wall or door
            /// between, so it ranges 0 to 4; 4 means fully open.
            /// </summary>
            public int neighborCount;
            public bool nearDoor;
            /// <summary>
            /// Number of doors for which the tile one step toward that door holds cover.
            /// </summary>
            public int coverToDoorCount;
            /// <summary>
            /// Shortest rounded nav distance to any door; int.MaxValue when there are no doors.
            /// </summary>
            public int distToDoor;
            public bool isCover;
            /// <summary>
            /// Set when a wizard, enemy or explosive stands here.
            /// </summary>
            public bool hasTargettable;
            public bool hasWindow;
            public bool hasEnemyDoor;
            public bool isLaptop;
            public bool hasIntel;
            public bool isHazardous;

            public PositionInfo(GridPosition _position) {
                position = _position;
                inCorridor = false;
                nearDoor = false;
                neighborCount = 0;
                coverToDoorCount = 0;
                distToDoor = 0;
                isCover = false;
                hasTargettable = false;
                hasWindow = false;
                hasEnemyDoor = false;
                isLaptop = false;
                hasIntel = false;
                isHazardous = false;
            }
        }

        /// <summary>
        /// Keyed by grid position; only corridor and ground tiles are present, so ContainsKey
        /// doubles as the test for being inside the playable area.
        /// </summary>
        private readonly Dictionary<GridPosition, PositionInfo> positions;
        /// <summary>
        /// Only tiles of type Door; security doors only mark their neighbours as nearDoor.
        /// </summary>
        private readonly HashSet<GridPosition> doorPositions;
        private readonly HashSet<GridPosition> breachPositions;
        /// <summary>
        /// Tiles on the far side of doors that an overwatch enemy's line must not cross.
        /// </summary>
        private readonly HashSet<GridPosition> overwatchForbidden;
        /// <summary>
        /// Tiles near doors that overwatch enemies are preferred to line up with.
        /// </summary>
        private readonly HashSet<GridPosition> overwatchTargets;

        private readonly MissionRecipe recipe;

        /// <summary>
        /// Ground tiles only, corridors excluded; most recipe amounts scale from this.
        /// </summary>
        private int floorCount;
        /// <summary>
        /// Counts position and direction pairs, not tiles, so one tile with two open outer sides
        /// adds 2.
        /// </summary>
        private int windowOptionCount;
        private int enemyDoorOptionCount;
        /// <summary>
        /// Largest x among ground tiles; cover never goes in this column.
        /// </summary>
        private int maxX;
        /// <summary>
        /// Ground tile that nav paths from each door must still reach after cover is placed.
        /// </summary>
        private GridPosition endRowPos;

        public LevelGenerator(MissionRecipe _recipe) {
            positions = new Dictionary<GridPosition, PositionInfo>();
            overwatchForbidden = new HashSet<GridPosition>();
            overwatchTargets = new HashSet<GridPosition>();
            doorPositions = new HashSet<GridPosition>();
            breachPositions = new HashSet<GridPosition>();
            recipe = _recipe;
        }

        /// <summary>
        /// Rebuilds every collection and counter from the current level; must run before any
        /// placement method.
        /// </summary>
        private void ParsePositions() {
            positions.Clear();
            overwatchForbidden.Clear();
            overwatchTargets.Clear();
            doorPositions.Clear();
            breachPositions.Clear();
            floorCount = 0;
            windowOptionCount = 0;
            enemyDoorOptionCount = 0;
            maxX = int.MinValue;

            endRowPos = null;

            // Iterates x ascending, then z ascending, so endRowPos ends up as the ground tile with
            // the largest x and, within that column, the largest z.
            for (int x = Managers.Level.XMin; x <= Managers.Level.XMax; x++) {
                for (int z = Managers.Level.ZMin; z <= Managers.Level.ZMax; z++) {
                    GridPosition gridPos = new GridPosition(x, z);
                    PositionInfo info = new PositionInfo(gridPos);
                    if (Dev.PositionIsInCorridor(gridPos)) {
                        info.inCorridor = true;
                    } else if (Dev.PositionIsOnGround(gridPos)) {
                        info.inCorridor = false;
                        floorCount++;
                    } else {
                        // Tiles that are neither corridor nor ground are left out of positions
                        // entirely.
                        continue;
                    }

                    if (!info.inCorridor) {
                        maxX = Mathf.Max(maxX, gridPos.x);

                        if (maxX == gridPos.x) {
                            endRowPos = gridPos;
                        }
                    }

                    positions.Add(gridPos, info);
                }
            }

            // Runs after all tiles are added, so every neighbour lookup sees the complete map.
            foreach (PositionInfo info in positions.Values) {
                foreach (GridPosition neighbor in Dev.CardinalAdjacentTiles(info.position)) {
                    if (positions.ContainsKey(neighbor) && Dev.NoWallsOrDoorsBetween(info.position, neighbor)) {
                        info.neighborCount++;
                    }
                }
            }

            // All three door types mark nearby tiles as nearDoor, but only plain doors feed the
            // door, breach and overwatch sets.
            foreach (PlaceholderTile tile in Managers.Level.levelTiles.TilesOfType(TileType.Door, TileType.SecurityDoor, TileType.LowSecurityDoor)) {
                if (tile.type == TileType.Door) {
                    doorPositions.Add(tile.gridPosition);
                    Door door = tile.GetComponent<Door>();
                    if (door != null) {
                        breachPositions.Add(door.BreachFromPosition);
                        OverwatchAddDoorPosition(door);
                    } else {
                        Dev.LogError("LevelGen", "Found a door tile without Door script:", tile.name);
                    }
                }

                foreach (GridPosition doorNeighbor in tile.GetPositionsNearWall()) {
                    if (positions.ContainsKey(doorNeighbor)) {
                        positions[doorNeighbor].nearDoor = true;
                    }
                }
            }


            // For each tile and each side not facing the camera, a neighbour outside the map
            // counts as both a window and an enemy door option, while a corridor neighbour counts
            // only as an enemy door option.
            IEnumerable<GridPosition> cannotFaceCameraDirs = NotFacingCamera();
            foreach (PositionInfo info in positions.Values) {
                foreach (GridPosition dir in cannotFaceCameraDirs) {
                    GridPosition checkPos = info.position + dir;

                    if (positions.ContainsKey(checkPos)) {
                        if (positions[checkPos].inCorridor) {
                            enemyDoorOptionCount++;
                        }
                    } else {
                        windowOptionCount++;
                        enemyDoorOptionCount++;
                    }
                }
            }
        }

        /// <summary>
        /// Rolls the recipe chances for explosives and enemy doors, then calls the coroutine with a
        /// null timer through RunAll.
        /// </summary>
        public void GenerateLevel() {
            string explosivesType = Dev.RandomChance(recipe.explosivesChance) ? "Explosive Barrel" : null;
            GenerateLevel(null, Dev.RandomChance(recipe.enemyDoorsChance), explosivesType).RunAll();
        }

        /// <summary>
        /// Each yield hands _timer back to the caller between steps. Order matters: the laptop
        /// replaces cover, intel sits on cover, enemy doors skip window tiles, and explosives skip
        /// tiles already taken by people.
        /// </summary>
        public IEnumerator GenerateLevel(CoroutineTimer _timer, bool _placeEnemyDoors, string _explosivesPrefab = null) {
            ParsePositions();
            yield return _timer;

            Managers.Level.tilesetName = Dev.GetRandomElementFromList(recipe.tilesets).name;

            PlaceWizards();
            yield return _timer;

            Dev.Log("LevelGen", floorCount, "floors", windowOptionCount, "window options", enemyDoorOptionCount, "door options");

            // Each double placement puts down two cover tiles, hence the half. Example:
            // doubleCover 0.1 and 40 floors gives 2 pairs, 4 tiles.
            int doubleCoverCount = RoundUp(recipe.doubleCover * floorCount * 0.5f);
            int coverCount = RoundUp(recipe.singleCover * floorCount);

            PlaceCover(doubleCoverCount, coverCount);

            // The nav mesh is rebuilt after the laptop swap so later distance queries see the
            // final cover layout.
            PlaceLaptop();
            Dev.RebuildNavMesh(_navMeshTimeout: true);

            yield return _timer;

            int intelCount = RoundUp(recipe.intel * floorCount);

            PlaceIntel(intelCount);

            yield return _timer;

            int windowCount = RoundUp(recipe.windows * windowOptionCount);

            PlaceWindows(windowCount);

            yield return _timer;

            List<Enemy> allEnemies = GetEnemiesFromBudget();
            List<Tuple<Enemy, int>> enemyCounts = allEnemies.GetCounts();
            Dev.Log("LevelGen", "Selected Enemies:", allEnemies);

            // Enemy doors spawn the cheapest door-capable enemy among those already chosen; with
            // none, no doors are placed.
            if (_placeEnemyDoors) {
                int enemyDoorsCount = RoundUp(recipe.enemyDoorsFill * enemyDoorOptionCount);
                Enemy spawnPrefab = SelectEnemyForDoors(allEnemies);
                if (enemyDoorsCount > 0 && spawnPrefab != null) {
                    PlaceEnemyDoors(enemyDoorsCount, spawnPrefab);
                }
                yield return _timer;
            }

            // Overwatch enemies go first so the tiles they cover are hazardous before the other
            // enemies choose positions.
            enemyCounts.Prioritize(Dev.FirstIf<Tuple<Enemy, int>>(_enemy => _enemy.Item1.classSO.placement == EnemyPlacement.Overwatch));

            foreach (Tuple<Enemy, int> enemyCount in enemyCounts) {
                Enemy e = enemyCount.Item1;
                int count = enemyCount.Item2;
                // All enemies of one type are placed in a single call; fewer than count may be
                // placed if positions run out.
                PlaceEnemies(e.GetComponent<PrefabSaveBehaviour>().prefabName, count, e.classSO.placement);
                yield return _timer;
            }

            if (_explosivesPrefab != null) {
                int explosivesCount = RoundUp(recipe.explosivesFill * floorCount);
                PlaceExplosives(_explosivesPrefab, explosivesCount);
            }
        }

        /// <summary>
        /// Wizards stand in corridor tiles that are not doors, with breach tiles first and then by
        /// nav distance to the nearest door.
        /// </summary>
        private void PlaceWizards() {
            List<PositionInfo> placementOptions = positions.Values.Where(_pos => _pos.inCorridor && !doorPositions.Contains(_pos.position)).ToList();
            placementOptions.ShuffleAndPrioritize(Dev.FirstIf<PositionInfo>(p => breachPositions.Contains(p.position)), Dev.Ascending<PositionInfo>(p => NavDistToNearestDoor(p.position)));

            List<Person> wizardsToSpawn = Managers.Characters.UnlockedCharacterList
                .Select(_char => Managers.Characters.GetCharacterPrefab(_char))
                .Where(_prefab => _prefab != null)
                .ToList();

            wizardsToSpawn.ShuffleList();

            // Each wizard takes the best remaining option; once the options are used up the
            // remaining wizards are not spawned.
            foreach (Person w in wizardsToSpawn) {
                PositionInfo choice = placementOptions[0];
                placementOptions.Remove(choice);
                Person newPerson = PlacePersonAt(w, choice);
                RotateObjectTowardNearestDoor(newPerson);

                if (placementOptions.Count() <= 0) {
                    break;
                }
            }
        }

        /// <summary>
        /// Walks shuffled ground tiles outside the max-x column that are open on at least three
        /// sides, not by a door and not touching existing cover. Each tile first tries double cover
        /// while that quota remains, and otherwise takes single cover.
        /// </summary>
        private void PlaceCover(int _doubleCount, int _singleCount) {
            if (_doubleCount <= 0 && _singleCount <= 0) { return; }
            int doubleCoverPlaced = 0;
            int singleCoverPlaced = 0;

            List<PositionInfo> posOptions = positions.Values.Where(_pos => _pos.position.x != maxX).ToList();
            posOptions.ShuffleList();

            foreach (PositionInfo info in posOptions) {
                if (!info.inCorridor &&
                    info.neighborCount >= 3 &&
                    !info.nearDoor &&
                    !PositionHasAdjacentCover(info.position)) {
                    if (doubleCoverPlaced < _doubleCount && PlaceDoubleCoverAt(info)) {
                        doubleCoverPlaced++;
                    } else {
                        if (singleCoverPlaced < _singleCount) {
                            PlaceCoverAtPosition(info);
                            singleCoverPlaced++;
                        }
                        // The early exit is reached only on this branch, so a successful double
                        // placement never ends the loop itself.
                        if (doubleCoverPlaced >= _doubleCount && singleCoverPlaced >= _singleCount) {
                            break;
                        }
                    }
                }
            }
            // Cover now changes distances and the cover-toward-door counts that laptop, enemy and
            // explosive placement rely on.
            CalculateCoverTowardDoors();
        }

        /// <summary>
        /// Replaces one cover tile with the laptop, preferring cover with no adjacent cover and
        /// then the tile farthest from any door.
        /// </summary>
        private void PlaceLaptop() {
            List<PositionInfo> coverPositions = positions.Values.Where(p => p.isCover).ToList();
            coverPositions.ShuffleAndPrioritize(
                Dev.LastIf<PositionInfo>(p => PositionHasAdjacentCover(p.position)),
                Dev.Descending<PositionInfo>(p => p.distToDoor));

            PositionInfo laptopPos = coverPositions.FirstOrDefault();
            if (laptopPos != null) {
                // The cover tile is deactivated as well as destroyed because Destroy only takes
                // effect at the end of the frame.
                PlaceholderTile tile = Managers.Level.levelTiles.TileTypeAtPosition(laptopPos.position, TileType.Cover).FirstOrDefault();
                if (tile != null) {
                    Managers.Level.levelTiles.Remove(tile);
                    tile.gameObject.SetActive(false);
                    UnityEngine.Object.Destroy(tile.gameObject);
                }

                PrefabSaveBehaviour newLaptop = UnityEngine.Object.Instantiate(Managers.Save.saveablesMap[laptop], Managers.Level.levelContainer);
                newLaptop.transform.position = laptopPos.position.AsVector3();
                Managers.Level.levelTiles.AddTile(newLaptop.GetComponent<PlaceholderTile>());
                RotateObjectTowardNearestDoor(newLaptop, false);

                // isCover stays true here; isLaptop is what keeps intel off this tile.
                laptopPos.isLaptop = true;
            } else {
                Dev.LogError("LevelGen", "Didn't find any cover to replace with Laptop");
            }
        }

        /// <summary>
        /// Intel is added on top of existing cover tiles, other than the laptop, skipping tiles
        /// adjacent to intel already placed; fewer than _count may appear.
        /// </summary>
        private void PlaceIntel(int _count) {
            List<PositionInfo> coverPositions = positions.Values.Where(_info => _info.isCover && !_info.isLaptop).ToList();
            coverPositions.ShuffleList();

            int placedSoFar = 0;

            foreach (PositionInfo info in coverPositions) {
                if (!PositionHasAdjacentIntel(info.position)) {
                    PrefabSaveBehaviour newIntel = UnityEngine.Object.Instantiate(Managers.Save.saveablesMap[intel], Managers.Level.levelContainer);
                    newIntel.transform.position = info.position.AsVector3();
                    Managers.Level.levelTiles.AddTile(newIntel.GetComponent<PlaceholderTile>());
                    info.hasIntel = true;

                    placedSoFar++;
                    if (placedSoFar >= _count) { break; }
                }
            }
        }

        private bool PositionHasAdjacentCover(GridPosition _checkPos) {
            foreach (GridPosition adjPos in Dev.AdjacentTiles(_checkPos)) {
                if (CoverAtPosition(adjPos)) {
                    return true;
                }
            }
            return false;
        }

        private bool PositionHasAdjacentIntel(GridPosition _checkPos) {
            foreach (GridPosition adjPos in Dev.AdjacentTiles(_checkPos)) {
                if (positions.ContainsKey(adjPos) && positions[adjPos].hasIntel) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false and removes the cover if any door loses its nav path to endRowPos; only
        /// kept cover is registered as a tile and flagged isCover.
        /// </summary>
        private bool PlaceCoverAtPosition(PositionInfo _info) {
            PrefabSaveBehaviour newCover = UnityEngine.Object.Instantiate(Managers.Save.saveablesMap[cover], Managers.Level.levelContainer);
            newCover.transform.position = _info.position.AsVector3();

            // Rebulid the navmesh and see if there's a path from every door to the end
            // If no, destroy new cover and return false
            Dev.RebuildNavMesh(_navMeshTimeout: true);
            // The path check starts one tile in +x from each door, not from the door tile itself.
            GridPosition doorForward = new GridPosition(1, 0);
            foreach (GridPosition door in doorPositions) {
                if (!Dev.IsNavPathFromAndTo(door + doorForward, endRowPos)) {
                    Dev.LogWarning("LevelGen", "Placement of Cover blocked path to end of level, destroying cover");
                    // DestroyImmediate, unlike the deferred Destroy, removes the blocker before
                    // the next nav mesh rebuild.
                    UnityEngine.Object.DestroyImmediate(newCover.gameObject);
                    return false;
                }
            }

            Managers.Level.levelTiles.AddTile(newCover.GetComponent<PlaceholderTile>());
            _info.isCover = true;
            return true;
        }

        /// <summary>
        /// Looks for a partner tile beside _info that is fully open on all four sides, touches no
        /// cover and is outside the max-x column, then covers both tiles.
        /// </summary>
        private bool PlaceDoubleCoverAt(PositionInfo _info) {
            // A random start index rotates which direction is tried first; the modulo wraps the
            // index so every direction is still checked.
            int startIndex = UnityEngine.Random.Range(0, Dev.cardinalDirections.Length - 1);
            for (int i = 0; i < Dev.cardinalDirections.Length; i++) {
                GridPosition checkPos = _info.position + Dev.cardinalDirections[(i + startIndex) % Dev.cardinalDirections.Length];
                if (positions.ContainsKey(checkPos)) {
                    PositionInfo checkInfo = positions[checkPos];
                    if (positions[checkPos].neighborCount == 4 && !PositionHasAdjacentCover(checkPos) && checkPos.x != maxX) {
                        PlaceCoverAtPosition(_info);
                        PlaceCoverAtPosition(checkInfo);
                        return true;
                    }
                }
            }
            return false;
        }

        private bool CoverAtPosition(GridPosition _pos) {
            return positions.ContainsKey(_pos) && positions[_pos].isCover;
        }

        /// <summary>
        /// Resets and recomputes distToDoor and coverToDoorCount for every tile against every door;
        /// each door is a nav query, so cost grows with tiles times doors.
        /// </summary>
        private void CalculateCoverTowardDoors() {
            foreach (PositionInfo posInfo in positions.Values) {
                posInfo.coverToDoorCount = 0;
                posInfo.distToDoor = int.MaxValue;

                foreach (GridPosition door in doorPositions) {
                    if (door == posInfo.position) {
                        posInfo.distToDoor = 0;
                        continue;
                    }

                    // The offset toward the door is rounded to cardinal steps and one is picked at
                    // random. Example: tile (2,2) and door (5,2) give (1,0), so cover at (3,2)
                    // counts.
                    GridPosition forwardDir = Dev.GetRandomElementFromList(Dev.RoundToFourDirections(door - posInfo.position));
                    int distance = Mathf.RoundToInt(Dev.FindNavDistanceFromAndTo(posInfo.position, door));
                    posInfo.distToDoor = Mathf.Min(distance, posInfo.distToDoor);
                    if (CoverAtPosition(posInfo.position + forwardDir)) {
                        posInfo.coverToDoorCount++;
                    }
                }
            }
        }

        /// <summary>
        /// Budget is enemyBudgetPerFloorTile times floorCount, rounded. Each pass reshuffles the
        /// allowed list and takes the first enemy that fits the remaining budget and its
        /// maxPerLevel, where a negative max means no limit. Selection stops when nothing fits.
        /// </summary>
        private List<Enemy> GetEnemiesFromBudget() {
            int budget = RoundUp(recipe.enemyBudgetPerFloorTile * floorCount);
            List<Enemy> chosenEnemies = new List<Enemy>();

            Dev.Log("LevelGen", "Enemy Budget:", budget);
            while (budget > 0) {
                bool foundEnemy = false;
                List<Enemy> allowedEnemies = new List<Enemy>(recipe.enemyPrefabsAllowed);
                allowedEnemies.ShuffleList();
                foreach (Enemy enemy in allowedEnemies) {
                    ClassData classData = enemy.classSO;
                    int count = chosenEnemies.Count(e => e == enemy);
                    if (classData != null && budget >= classData.placementCost) {
                        if (classData.maxPerLevel < 0 || count < classData.maxPerLevel) {
                            chosenEnemies.Add(enemy);
                            budget -= classData.placementCost;
                            foundEnemy = true;
                            break;
                        }
                    }
                }
                if (!foundEnemy) {
                    Dev.LogWarning("LevelGen", "Level Generator unable to select additional enemies with remaing budget of:", budget);
                    break;
                }
            }
            return chosenEnemies;
        }

        /// <summary>
        /// Picks the lowest placementCost among door-capable chosen enemies, breaking ties at
        /// random; returns null when none can use doors.
        /// </summary>
        private Enemy SelectEnemyForDoors(List<Enemy> _allEnemies) {
            IEnumerable<Enemy> doorEnemies = _allEnemies.Where(_enemy => _enemy.classSO.enemyDoorAllowed);
            if (!doorEnemies.Any()) { return null; }

            int minCost = doorEnemies.Min(_enemy => _enemy.classSO.placementCost);
            return doorEnemies.Where(_enemy => _enemy.classSO.placementCost == minCost).GetRandomElementFromEnumerable();
        }

        /// <summary>
        /// Candidates are free ground tiles away from doors, cover, people and overwatch lines.
        /// Overwatch sorting puts tiles lined up with door targets first, then tiles with cover
        /// toward a door, then longer sightlines, then farther from doors. Default sorting puts
        /// more cover toward doors first, then greater distance.
        /// </summary>
        private void PlaceEnemies(string _prefabName, int _count, EnemyPlacement _placementType = EnemyPlacement.Default) {
            List<PositionInfo> posOptions = positions.Values.Where(_info => !_info.inCorridor && !_info.nearDoor && !_info.isCover && !_info.hasTargettable && !_info.isHazardous).ToList();

            if (_placementType == EnemyPlacement.Overwatch) {
                Dev.Log("LevelGen", "Using Overwatch placement for enemy");
                posOptions.ShuffleAndPrioritize(
                    Dev.FirstIf<PositionInfo>(_pos => OverwatchCanHitAnyDesiredTarget(_pos.position)),
                    Dev.FirstIf<PositionInfo>(_pos => _pos.coverToDoorCount > 0),
                    Dev.Descending<PositionInfo>(_pos => GetOverwatchTileCount(_pos.position)),
                    Dev.Descending<PositionInfo>(_pos => _pos.distToDoor));
            } else {
                posOptions.ShuffleAndPrioritize(
                    Dev.Descending<PositionInfo>(p => p.coverToDoorCount),
                    Dev.Descending<PositionInfo>(p => p.distToDoor));
            }

            HashSet<GridPosition> _placedPosition = new HashSet<GridPosition>();
            foreach (PositionInfo posInfo in posOptions) {
                if (posInfo.isHazardous) {
                    continue;
                }

                // Tiles adjacent to an enemy placed in this call are skipped, so several enemies
                // of one type are spread out.
                if (Dev.AdjacentTiles(posInfo.position).Any(_adj => _placedPosition.Contains(_adj))) {
                    // try not to place enemies adjacent to eachother
                    continue;
                }

                if (_placementType == EnemyPlacement.Overwatch && OverwatchWillHitForbiddenPosition(posInfo.position)) {
                    // Don't aim at positions behind doors or at targettables
                    continue;
                }

                Person prefab = Managers.Save.saveablesMap[_prefabName].GetComponent<Person>();
                if (prefab != null) {
                    Person newCorpse = PlacePersonAt(prefab, posInfo);
                    _placedPosition.Add(posInfo.position);
                    RotateObjectTowardNearestDoor(newCorpse);
                    // The facing set by the rotation above decides which line of tiles becomes
                    // hazardous for later enemies.
                    if (_placementType == EnemyPlacement.Overwatch) {
                        MarkOverwatchTilesHazardous(newCorpse.gridPosition, newCorpse.transform.forward.AsGridPosition());
                    }

                    if (_placedPosition.Count >= _count) {
                        break;
                    }
                }
            }

            Dev.Log("LevelGen", "Placed", _placedPosition.Count, "enemies:", _prefabName);
        }

        /// <summary>
        /// Forbids the tile on the far side of the door and adds three targets: the tile one step
        /// beyond it, plus the tiles to one randomly chosen side of both.
        /// </summary>
        private void OverwatchAddDoorPosition(Door _door) {
            overwatchForbidden.Add(_door.OtherSide);

            GridPosition forward = _door.OtherSide + _door.transform.forward.AsGridPosition();
            GridPosition right = _door.transform.right.AsGridPosition();

            overwatchTargets.Add(forward);

            if (Dev.RandomChance(0.5f)) {
                overwatchTargets.Add(forward + right);
                overwatchTargets.Add(_door.OtherSide + right);
            } else {
                overwatchTargets.Add(forward - right);
                overwatchTargets.Add(_door.OtherSide - right);
            }
        }

        private bool OverwatchCanHitAnyDesiredTarget(GridPosition _pos) {
            return overwatchTargets.Any(_target => Dev.PositionsAreIn4DirectionalLine(_pos, _target));
        }

        /// <summary>
        /// Uses the same facing as RotateObjectTowardNearestDoor; the positions lookup holds
        /// because GetOverwatchTiles only returns recorded tiles.
        /// </summary>
        private bool OverwatchWillHitForbiddenPosition(GridPosition _pos) {
            GridPosition direction = GetDirectionFacingNearestDoor(_pos, true);
            if (direction != null && GetOverwatchTiles(_pos, direction).Any(_tile => overwatchForbidden.Contains(_tile) || positions[_tile].hasTargettable)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counts non-cover tiles along the facing line, or 0 when the tile has no valid facing.
        /// </summary>
        private int GetOverwatchTileCount(GridPosition _pos) {
            GridPosition direction = GetDirectionFacingNearestDoor(_pos, true);
            return direction != null ? GetOverwatchTiles(_pos, direction).Count(_tile => positions.ContainsKey(_tile) && !positions[_tile].isCover) : 0;
        }

        /// <summary>
        /// Steps from _start along _direction, start excluded, until the next tile is off the map,
        /// a corridor, or behind a wall or door.
        /// </summary>
        private List<GridPosition> GetOverwatchTiles(GridPosition _start, GridPosition _direction) {
            List<GridPosition> overWatchTiles = new List<GridPosition>();
            GridPosition currPos = _start;

            bool foundNext = true;
            while (foundNext) {
                foundNext = false;
                GridPosition nextPos = currPos + _direction;
                if (positions.ContainsKey(nextPos) && !positions[nextPos].inCorridor &&
                    Dev.NoWallsOrDoorsBetween(currPos, nextPos)) {
                    overWatchTiles.Add(nextPos);
                    currPos = nextPos;
                    foundNext = true;
                }
            }

            return overWatchTiles;
        }

        private void MarkOverwatchTilesHazardous(GridPosition _start, GridPosition _direction) {
            foreach (GridPosition overWatch in GetOverwatchTiles(_start, _direction)) {
                positions[overWatch].isHazardous = true;
            }
        }

        /// <summary>
        /// Candidates are ground tiles with at least one blocked side, away from doors and cover.
        /// Windows are spaced so none are adjacent, and tiles where PlaceWallAt finds no outward
        /// side are skipped without counting.
        /// </summary>
        private void PlaceWindows(int _count, WindowPlacement _placement = WindowPlacement.any) {
            if (_count <= 0) { return; }
            List<PositionInfo> posOptions =
                positions.Values.Where(_info => !_info.inCorridor && !_info.nearDoor && !_info.isCover && _info.neighborCount <= 3).ToList();
            posOptions.ShuffleList();
            int placed = 0;

            if (_placement == WindowPlacement.behindEnemies) {
                // true sorts above false when compared as b to a, so tiles holding a person or
                // explosive come first; the other branch reverses this.
                posOptions.Sort((a, b) => b.hasTargettable.CompareTo(a.hasTargettable));
            } else if (_placement == WindowPlacement.notBehindEnemies) {
                posOptions.Sort((a, b) => a.hasTargettable.CompareTo(b.hasTargettable));
            }

            foreach (PositionInfo posInfo in posOptions) {
                if (!PositionHasAdjacentWindow(posInfo.position)) {
                    if (PlaceWallAt(posInfo) != null) {
                        placed++;
                        if (placed >= _count) { break; }
                    }
                }
            }
        }

        private bool PositionHasAdjacentWindow(GridPosition _checkPos) {
            foreach (GridPosition adjPos in Dev.AdjacentTiles(_checkPos)) {
                if (positions.ContainsKey(adjPos) && positions[adjPos].hasWindow) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Like PlaceWindows but also skips window tiles, and each door's spawn queue is reset to
        /// hold only _spawnPrefab.
        /// </summary>
        private void PlaceEnemyDoors(int _count, Enemy _spawnPrefab) {
            if (_count <= 0) { return; }

            List<PositionInfo> posOptions = positions.Values.Where(_info => !_info.inCorridor && !_info.nearDoor && !_info.hasWindow && !_info.isCover && _info.neighborCount <= 3).ToList();
            posOptions.ShuffleList();
            int placed = 0;

            foreach (PositionInfo posInfo in posOptions) {
                if (PositionHasAdjacentEnemyDoor(posInfo.position)) {
                    continue;
                }

                PrefabSaveBehaviour newEnemyDoor = PlaceWallAt(posInfo, true);
                if (newEnemyDoor != null) {
                    EnemyDoor enemyDoor = newEnemyDoor.GetComponent<EnemyDoor>();
                    if (enemyDoor != null) {
                        enemyDoor.spawnQueue.Clear();
                        enemyDoor.spawnQueue.Add(_spawnPrefab.GetComponent<PrefabSaveBehaviour>());
                    } else {
                        Dev.LogError("LevelGen", "EnemyDoor placed, but doesn't have EnemyDoor component.");
                    }
                    placed++;
                    if (placed >= _count) { break; }
                }
            }
        }

        private bool PositionHasAdjacentEnemyDoor(GridPosition _checkPos) {
            foreach (GridPosition adjPos in Dev.AdjacentTiles(_checkPos)) {
                if (positions.ContainsKey(adjPos) && positions[adjPos].hasEnemyDoor) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Barrels go farthest from doors first and are never adjacent to each other; they are not
        /// added to the level tiles and are only marked as targettable.
        /// </summary>
        private void PlaceExplosives(string _prefabName, int _count) {
            if (_count <= 0) { return; }

            List<PositionInfo> posOptions = positions.Values.Where(_info => !_info.inCorridor && !_info.nearDoor && !_info.isCover && !_info.hasTargettable).ToList();
            posOptions.ShuffleAndPrioritize(
                Dev.Descending<PositionInfo>(p => p.distToDoor));

            HashSet<GridPosition> _placedPosition = new HashSet<GridPosition>();
            foreach (PositionInfo posInfo in posOptions) {
                if (Dev.AdjacentTiles(posInfo.position).Any(_adj => _placedPosition.Contains(_adj))) {
                    continue;
                }

                PrefabSaveBehaviour newTargettable = UnityEngine.Object.Instantiate(Managers.Save.saveablesMap[_prefabName], Managers.Level.levelContainer);
                newTargettable.transform.position = posInfo.position.AsVector3();
                posInfo.hasTargettable = true;
                _placedPosition.Add(posInfo.position);

                if (_placedPosition.Count >= _count) { break; }
            }
        }

        /// <summary>
        /// Returns the two grid directions derived from the level's y angle and that angle minus 90
        /// degrees; walls on these sides are never replaced.
        /// </summary>
        public IEnumerable<GridPosition> FacingCamera() {
            return new List<GridPosition>() {
                Dev.YAngleToVector3(Managers.Level.yAngle).AsGridPosition(),
                Dev.YAngleToVector3(Managers.Level.yAngle - 90f).AsGridPosition()
            };
        }

        public bool IsFacingCamera(GridPosition _dir) {
            return FacingCamera().Contains(_dir);
        }

        /// <summary>
        /// The cardinal directions minus the two camera-facing ones.
        /// </summary>
        public IEnumerable<GridPosition> NotFacingCamera() {
            return Dev.cardinalDirections.Where(_dir => !IsFacingCamera(_dir));
        }

        /// <summary>
        /// Min throws InvalidOperationException on an empty sequence, which happens when there are
        /// no doors, so this returns float.MaxValue in that case.
        /// </summary>
        private float NavDistToNearestDoor(GridPosition _pos) {
            try {
                return doorPositions.Select(_door => Dev.FindNavDistanceFromAndTo(_pos, _door)).Min();
            } catch (System.InvalidOperationException) {
                Dev.LogWarning("LevelGen", "Pos", _pos, "Has no path to any door");
                return float.MaxValue;
            }
        }

        /// <summary>
        /// Rounds up only when the fractional part exceeds 0.1. Examples: 4.05 gives 4, 4.2 gives
        /// 5, 4.0 gives 4.
        /// </summary>
        private int RoundUp(float _value) {
            int roundDown = Mathf.FloorToInt(_value);
            if (_value - roundDown > 0.1f) {
                return roundDown + 1;
            } else {
                return roundDown;
            }
        }

        /// <summary>
        /// Spawns the prefab under the people container on the tile and marks it targettable so
        /// later placements avoid it.
        /// </summary>
        private Person PlacePersonAt(Person _prefab, PositionInfo _placement) {
            Person newCorpse = UnityEngine.Object.Instantiate(_prefab, Managers.Level.peopleContainer);
            newCorpse.transform.position = _placement.position.AsVector3();
            _placement.hasTargettable = true;

            if (newCorpse != null) {
                newCorpse.StartOfLevel();
            }

            return newCorpse;
        }


        /// <summary>
        /// Keys into the save system's prefab map.
        /// </summary>
        private static string cover = "Cover";
        private static string window = "Window";
        private static string laptop = "Laptop";
        private static string intel = "Intel";
        private static string enemyDoor = "Enemy Door";
        /// <summary>
        /// Uses the first cardinal neighbour that is off the map, or a corridor when placing an
        /// enemy door, and does not face the camera. It turns the new piece toward that neighbour
        /// and removes the wall at this tile with the same y rotation. Returns null when no side
        /// qualifies.
        /// </summary>
        private PrefabSaveBehaviour PlaceWallAt(PositionInfo _info, bool _placeEnemyDoor = false) {
            GridPosition direction = null;
            // These are neighbour positions, not offsets, so the camera test subtracts the tile
            // position first.
            foreach (GridPosition dir in Dev.CardinalAdjacentTiles(_info.position)) {
                if (!positions.ContainsKey(dir) || (_placeEnemyDoor && (positions[dir].inCorridor))) {
                    if (!IsFacingCamera(dir - _info.position)) {
                        direction = dir;
                        break;
                    }
                }
            }

            if (direction != null) {
                PrefabSaveBehaviour prefab = Managers.Save.saveablesMap[_placeEnemyDoor ? enemyDoor : window];
                PrefabSaveBehaviour newInstance = UnityEngine.Object.Instantiate(prefab, Managers.Level.levelContainer);
                newInstance.transform.position = _info.position.AsVector3();
                Managers.Level.levelTiles.AddTile(newInstance.GetComponent<PlaceholderTile>());
                Vector3 direction3 = direction.AsVector3();
                // Keeping the target at the object's own height turns the object only around the y
                // axis.
                direction3.y = newInstance.transform.position.y;
                newInstance.transform.LookAt(direction3);
                if (_placeEnemyDoor) {
                    _info.hasEnemyDoor = true;
                } else {
                    _info.hasWindow = true;
                }

                PlaceholderTile tileToReplace = Managers.Level.levelTiles.TileTypesAtPosition(_info.position, TileType.Wall, TileType.LowWall)
                    .FirstOrDefault(_tile => Dev.SameYRotation(_tile, newInstance));
                if (tileToReplace != null) {
                    Managers.Level.levelTiles.Remove(tileToReplace);
                    tileToReplace.gameObject.SetActive(false);
                    UnityEngine.Object.Destroy(tileToReplace.gameObject);
                } else {
                    Dev.LogWarning("LevelGen", "PlaceWallAt found expected to replace wall at", _info.position, "but found no wall.");
                }

                return newInstance;
            }
            return null;
        }



        /// <summary>
        /// Turns the best adjacent tile into a one-step offset, or null when the tile has no open
        /// neighbour.
        /// </summary>
        private GridPosition GetDirectionFacingNearestDoor(GridPosition _pos, bool _canFaceCover) {

            GridPosition gridPos = GetAdjacentPositionFacingNearestDoor(_pos, _canFaceCover);
            if (gridPos != null) {
                return gridPos - _pos;
            }

            return null;
        }

        /// <summary>
        /// Picks the open cardinal neighbour with the shortest nav distance to the nearest door; on
        /// a tie the earlier neighbour wins. With _canFaceCover false, neighbours holding cover are
        /// skipped.
        /// </summary>
        private GridPosition GetAdjacentPositionFacingNearestDoor(GridPosition _pos, bool _canFaceCover) {
            float minDist = float.MaxValue;
            GridPosition bestDir = null;

            foreach (GridPosition dir in Dev.CardinalAdjacentTiles(_pos)) {
                if (positions.ContainsKey(dir) && Dev.NoWallsOrDoorsBetween(_pos, dir)) {
                    if (_canFaceCover || !positions[dir].isCover) {
                        float dist = NavDistToNearestDoor(dir);
                        if (dist < minDist) {
                            bestDir = dir;
                            minDist = dist;
                        }
                    }
                }
            }

            if (bestDir == null) {
                Dev.LogWarning("LevelGen", "Position has no best facing:", _pos);
            }

            return bestDir;
        }

        /// <summary>
        /// Leaves the rotation unchanged when no facing neighbour is found.
        /// </summary>
        private void RotateObjectTowardNearestDoor(MonoBehaviour _obj, bool _canFaceCover = true) {
            GridPosition bestDir = GetAdjacentPositionFacingNearestDoor(_obj.transform.position.AsGridPosition(), _canFaceCover);
            if (bestDir != null) {
                Vector3 target = bestDir.AsVector3();
                target.y = _obj.transform.position.y;
                _obj.transform.LookAt(target);
            }
        }
    }
}
