/*
 * Builds a mission from a template folder in two passes. GenerateLevel loads a randomly picked
 * template level, shifts it along x so it starts just past the previous level, picks its
 * objectives and saves it into the generated folder. PopulateLevel then reloads each saved level,
 * joins it to the next one with a corridor column and a security door, may add green zones, fills
 * walls and windows, and runs LevelGenerator. generatedLevels carries each level's bounds and
 * flags from the first pass to the second.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Wizards.People;
using Wizards.SaveSystem;
using Wizards.Stages;

namespace Wizards.LevelBuilding
{
    public class MissionGenerator
    {
        const string outputFolderName = "Generated";
        /// <summary>
        /// These names are keys into Managers.Save.saveablesMap, used to instantiate the prefabs
        /// placed between levels.
        /// </summary>
        const string corridor = "Dark Floor";
        const string securityDoor = "Security Door";
        const string greenZone = "GreenZone";
        static readonly string[] explosives = new[] { "Air Barrel", "Explosive Barrel" };

        readonly LevelFile template;
        List<LevelFile> levels;
        List<LevelFile> finaleLevels;
        readonly MissionRecipe recipe;
        readonly LevelGenerator levelGenerator;
        readonly LevelFile outputDirectory;

        List<LevelInfo> generatedLevels;
        /// <summary>
        /// Counts finished steps. Each level adds one when generated and one when populated, so the
        /// total reaches levelCount * 2.
        /// </summary>
        int progress;

        public float Progress
        {
            get
            {
                // With levelCount 4, progress is 4 once all levels are generated, giving 4 / 8 =
                // 0.5.
                return progress / (recipe.levelCount * 2f);
            }
        }

        public MissionGenerator(MissionRecipe _recipe)
        {
            template = LevelFile.Directory(_recipe.templateName, LevelFile.LevelType.Template);
            GetLevelLists(template);

            recipe = _recipe;
            levelGenerator = new LevelGenerator(_recipe);
            outputDirectory = LevelFile.Directory(outputFolderName, LevelFile.LevelType.Generated);
            generatedLevels = new List<LevelInfo>();
        }

        /// <summary>
        /// Reads each template file's header once and sorts the file by its isFinaleTemplate flag.
        /// </summary>
        void GetLevelLists(LevelFile _template)
        {
            var allLevelFiles = LevelFile.GetLevelFiles(_template);
            levels = new List<LevelFile>();
            finaleLevels = new List<LevelFile>();
            foreach (var file in allLevelFiles)
            {
                var header = Managers.Save.ReadLevelHeader(file.FullName);
                if (header.isFinaleTemplate)
                {
                    finaleLevels.Add(file);
                }
                else
                {
                    levels.Add(file);
                }
            }
        }

        /// <summary>
        /// The order matters: the old folder is cleared first, then mission data is saved from the
        /// template with this run's background, stage ID and recipe name, and only after that are
        /// levels written.
        /// </summary>
        public IEnumerator GenerateMission(CoroutineTimer _timer, string _stageID = null)
        {
            progress = 0;
            ClearPreviousMission();

            // Prepare metadata
            var missionData = Managers.Save.LoadMissionData(template);
            missionData.backgroundScene = SceneListSO.GetSceneName(recipe.background);
            missionData.generatedStageID = _stageID;
            missionData.generatedRecipeName = recipe.name;

            Managers.Save.SaveMissionData(outputDirectory, missionData);

            //Generate Levels
            for (int i = 0; i < recipe.levelCount; i++)
            {
                yield return _timer;
                // Only the last level draws from the finale list, and only when the template has
                // finale levels; otherwise every level draws from the regular list.
                var levelFile = Dev.GetRandomElementFromList(i == recipe.levelCount - 1 && finaleLevels.Count > 0 ? finaleLevels : levels);
                GenerateLevel(levelFile);
                progress++;
            }

            //Populate the generated levels
            for (int i = 0; i < generatedLevels.Count; i++)
            {
                yield return PopulateLevel(i, _timer);
                progress++;
            }
        }

        public LevelFile GetFirstLevel()
        {
            return LevelFile.FirstLevelInDirectory(outputFolderName, LevelFile.LevelType.Generated);
        }

        void ClearPreviousMission()
        {
            // The delete is recursive, so levels and mission data from an earlier run are gone
            // before new ones are written.
            if (Directory.Exists(outputDirectory.FullFolderName))
            {
                Directory.Delete(outputDirectory.FullFolderName, true);
            }
            Directory.CreateDirectory(outputDirectory.FullFolderName);
        }

        void GenerateLevel(LevelFile _source)
        {
            // CalculateLevelInfo has to run before the shift below, because it reads the
            // template's own coordinates, such as the tiles at x == 0.
            Managers.Level.LoadLevelForEditor(_source);

            var levelInfo = CalculateLevelInfo();
            levelInfo.hasEnemyDoors = Dev.RandomChance(recipe.enemyDoorsChance);
            levelInfo.hasExplosives = Dev.RandomChance(recipe.explosivesChance);
            levelInfo.greenZoneObjective = Dev.RandomChance(recipe.greenZoneObjective);

            // With a first level whose xEnd is 9, its xTotal is 9, so the second level is shifted
            // by 10. If that level's xEnd is 12, its xTotal becomes 22.
            int x = 0;
            if (generatedLevels.Count > 0)
            {
                x = generatedLevels[generatedLevels.Count - 1].xTotal + 1;
                Dev.Log("MissionGen", "Loaded xEnd:", x);
            }

            foreach (var saveable in Managers.Level.GetSaveables())
            {
                saveable.transform.localPosition += new Vector3(x, 0, 0);
            }

            // xTotal is the level's last column after the shift. The next level's shifted x = 0
            // column sits at xTotal + 1, which is where PopulateLevel puts the corridor.
            levelInfo.xTotal = x + levelInfo.xEnd;

            generatedLevels.Add(levelInfo);

            // A green zone objective replaces clearing enemies. Sealing doors is added only on top
            // of clearing enemies.
            Managers.Level.objectives.Clear();
            if(levelInfo.greenZoneObjective)
            {
                Managers.Level.objectives.Add(new AllReachGreenZoneObjective());
            }
            else
            {
                Managers.Level.objectives.Add(new ClearEnemiesObjective());
                if (levelInfo.hasEnemyDoors)
                {
                    Managers.Level.objectives.Add(new SealAllDoorsObjective());
                }
            }

            // Names start at 1: the first level is saved as "1" and titled "Generated Level 1".
            string filename = (generatedLevels.Count).ToString();
            var newFile = new LevelFile(outputFolderName, filename, LevelFile.LevelType.Generated);
            var description = $"Generated from template: \"{_source.folder}/{_source.filename}.lvl\" and recipe: \"{recipe.name}\"";
            Managers.Save.SaveLevelFromEditor(newFile, $"Generated Level {generatedLevels.Count}", description, false, recipe.name);
            levelInfo.file = newFile;
            // LevelInfo is a struct, so the copy already in the list does not see the file set
            // just above; it is written back here.
            generatedLevels[generatedLevels.Count - 1] = levelInfo;
        }

        IEnumerator PopulateLevel(int _index, CoroutineTimer _timer)
        {
            var levelInfo = generatedLevels[_index];
            // The header that was loaded is kept so the final save keeps the level's name,
            // description and replay flag.
            var levelHeader = Managers.Level.LoadLevelForEditor(levelInfo.file);
            yield return _timer;

            // Example: this level ends at z 2..6 and the next level starts at z 3..8. The door
            // range becomes 3..6 and the corridor spans 2..8. The last level has no next level and
            // uses its own end range for both.
            int endZMin = levelInfo.endZMin;
            int endZMax = levelInfo.endZMax;
            int minZ = endZMin;
            int maxZ = endZMax;
            if (_index < generatedLevels.Count - 1)
            {
                var next = generatedLevels[_index + 1];
                endZMin = Mathf.Max(endZMin, next.startZMin); // Kill off any excess height between levels
                endZMax = Mathf.Min(endZMax, next.startZMax);
                minZ = Mathf.Min(minZ, next.startZMin);
                maxZ = Mathf.Max(maxZ, next.startZMax);
            }

            // PlaceCorridor skips any z that already has a floor.
            for (int w = minZ; w <= maxZ; w++)
            {
                PlaceCorridor(new GridPosition(levelInfo.xTotal + 1, w));
            }
            yield return _timer;

            // From 3..6 the range shrinks to 4..5. Unity's integer Random.Range excludes the
            // maximum, so in that case doorZ is 4.
            if ((endZMax - endZMin) >= 2) // Shrink to prevent penned-in doors
            {
                endZMax--;
                endZMin++;
            }

            int doorZ = Random.Range(endZMin, endZMax);
            PlaceSecurityDoor(new GridPosition(levelInfo.xTotal, doorZ));

            // Holds every z of the corridor column, ordered with the distance from doorZ as the
            // key. Green zones are taken from the front of this list.
            List<int> wallZs = Enumerable.Range(minZ, maxZ - minZ + 1).ToList();
            Dev.ShuffleAndPrioritize(wallZs, Dev.Ascending(z => Mathf.Abs(z - doorZ)));

            if (levelInfo.greenZoneObjective)
            {
                // The count of unlocked characters is rounded up to an odd number (4 becomes 5, 3
                // stays 3) and is capped at the corridor's length. The zones go on the corridor
                // column, which now has floor there.
                int greenZones = Managers.Characters.UnlockedCharacterList.Count();
                if (greenZones % 2 == 0)
                {
                    greenZones++;
                }
                greenZones = Mathf.Min(greenZones, wallZs.Count);
                for (int i = 0; i < greenZones; i++)
                {
                    PlaceGreenZone(new GridPosition(levelInfo.xTotal + 1, wallZs[0]));
                    wallZs.RemoveAt(0);
                }
            }
            yield return _timer;

            // Space fill, walls and windows are added only after the corridor, door and green
            // zones have been placed. The explosive type is picked at random once for each level
            // that has explosives.
            Managers.Level.AddSpaceFill();
            Managers.Level.AddMissingWalls(false);
            Managers.Level.FixWindows();
            if (levelInfo.hasExplosives)
            {
                yield return levelGenerator.GenerateLevel(_timer, levelInfo.hasEnemyDoors, Dev.GetRandomElementFromArray(explosives));
            }
            else
            {
                yield return levelGenerator.GenerateLevel(_timer, levelInfo.hasEnemyDoors);
            }

            Managers.Save.SaveLevelFromEditor(levelInfo.file, levelHeader.name, levelHeader.description, levelHeader.isReplayable, levelHeader.recipeName);
        }

        /// <summary>
        /// xEnd is the template's last floor column before the shift. xTotal is that column after
        /// the shift. The start range is taken from the x = 0 dark floor tiles, and the end range
        /// from the floor tiles in the last column.
        /// </summary>
        struct LevelInfo
        {
            public LevelFile file;
            public int xTotal;
            public int xEnd;
            public int startZMin;
            public int startZMax;
            public int endZMin;
            public int endZMax;
            public bool hasEnemyDoors;
            public bool hasExplosives;
            public bool greenZoneObjective;
        }

        /// <summary>
        /// The template needs dark floor tiles at x = 0 and floor tiles in its last column.
        /// Otherwise LINQ Min/Max runs on an empty sequence and throws.
        /// </summary>
        LevelInfo CalculateLevelInfo()
        {
            //get my grid bounds by taking the max and min values of my tiles lists
            LevelInfo info = default(LevelInfo);
            info.xEnd = Managers.Level.levelTiles.TilesOfType(TileType.Floor, TileType.DarkFloor).Select(_tile => _tile.gridPosition.x).Max();

            var leftFloorZs = Managers.Level.levelTiles.TilesOfType(TileType.DarkFloor).Where(_tile => _tile.gridPosition.x == 0).Select(_tile => _tile.gridPosition.z);
            info.startZMin = leftFloorZs.Min();
            info.startZMax = leftFloorZs.Max();

            var floorZs = Managers.Level.levelTiles.TilesOfType(TileType.Floor).Where(_tile => _tile.gridPosition.x == info.xEnd).Select(_tile => _tile.gridPosition.z);
            info.endZMin = floorZs.Min();
            info.endZMax = floorZs.Max();

            return info;
        }

        /// <summary>
        /// Copies a fixed official folder into a generated "GenTest" folder, sets this recipe's
        /// background on its first level, and loads that level as a mission with no stage. No
        /// template levels are generated here.
        /// </summary>
        public void GenerateAndLoadMission()
        {
            LevelFile source = new LevelFile("Level Gen Test", "", LevelFile.LevelType.Official);
            LevelFile destination = new LevelFile("GenTest", "", LevelFile.LevelType.Generated);
            FileTools.CopyFolder(source.FullFolderName, destination.FullFolderName);

            var misson = LevelFile.FirstLevelInDirectory(destination.folder, destination.levelType);
            var missionData = Managers.Save.LoadMissionData(misson);
            missionData.backgroundScene = SceneListSO.GetSceneName(recipe.background);
            Managers.Save.SaveMissionData(misson, missionData);
            Managers.Stage.LoadMissionWithoutStage(misson);
        }

        /// <summary>
        /// Places a corridor tile only where there is no floor yet; otherwise it logs and returns.
        /// </summary>
        static void PlaceCorridor(GridPosition _position)
        {
            if (Managers.Level.levelTiles.FloorsAtPosition(_position).Any())
            {
                Dev.LogError("MissionGen", "Tried to add corridor to location with existing floor:", _position);
                return;
            }
            var asset = Object.Instantiate(Managers.Save.saveablesMap[corridor], Managers.Level.levelContainer);
            asset.transform.position = _position.AsVector3();
            Managers.Level.levelTiles.AddTile(asset.GetComponent<PlaceholderTile>());
        }
        /// <summary>
        /// Places a zone only where a floor already exists; otherwise it logs and returns.
        /// </summary>
        static void PlaceGreenZone(GridPosition _position)
        {
            if (!Managers.Level.levelTiles.FloorsAtPosition(_position).Any())
            {
                Dev.LogError("MissionGen", "Tried to add Green Zone to location with existing floor:", _position);
                return;
            }
            var asset = Object.Instantiate(Managers.Save.saveablesMap[greenZone], Managers.Level.levelContainer);
            asset.transform.position = _position.AsVector3();
            Managers.Level.levelTiles.AddTile(asset.GetComponent<PlaceholderTile>());
        }
        /// <summary>
        /// Places the door without checking what is already there, turned 90 degrees about the y
        /// axis.
        /// </summary>
        static void PlaceSecurityDoor(GridPosition _position)
        {
            var asset = Object.Instantiate(Managers.Save.saveablesMap[securityDoor], Managers.Level.levelContainer);
            asset.transform.position = _position.AsVector3();
            asset.transform.rotation = Quaternion.Euler(0, 90, 0);
            Managers.Level.levelTiles.AddTile(asset.GetComponent<PlaceholderTile>());
        }
    }
}
