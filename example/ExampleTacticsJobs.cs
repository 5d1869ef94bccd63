// The level prefabs (corridor floor, starting position, intel) of the "Tactics Examples" mission, where
// wizards deploy from a corridor and collect intel, with the intel art's model and the class panels' mana
// pips. Its level is written with the game's own writer: `dotnet run --project example -- --write-levels`.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Wizards.Interactive;
using Wizards.LevelBuilding;
using Wizards.SaveSystem;

public static class ExampleTacticsJobs
{
    public const string Mission = "Tactics Examples";

    /// <summary>The level prefabs SaveManager.saveablesList adds for this mission.</summary>
    public static IEnumerable<PrefabSaveBehaviour> Prefabs()
    {
        yield return ExampleLevelPrefabs.Tile("Dark Floor", TileType.DarkFloor, "Dark Ground", new Vector3(0, -0.05f, 0), new Vector3(1, 0.1f, 1));
        var start = new GameObject("Starting Position");
        Host.MakePrefab(start);
        start.AddComponent<StartingPosition>();
        var save = start.AddComponent<PrefabSaveBehaviour>();
        save.prefabName = start.name;
        yield return save;

        var intel = new GameObject("Intel");
        Host.MakePrefab(intel);
        var tile = intel.AddComponent<PlaceholderTile>();
        tile.type = TileType.Intel;
        tile.prefabName = intel.name;
        var item = intel.AddComponent<Intel>();
        item.abilityMaster = ExampleAssets.Asset<UseIntel>("Use Intel", a => { a.displayName = "Use Intel"; a.isContextAbility = true; a.range = 1; });
        item.displayName = "Intel";
        item.saveName = "intel";
        item.alwaysGrantsMana = true;
        yield return tile;
    }

    /// <summary>The intel art tiles' model, which Intel hides once used.</summary>
    public static void AddIntelModels(ArtManager art)
    {
        foreach (var set in new List<Tileset>(art.levelTilesets) { art.buildingTileset })
            foreach (var tile in set.tiles)
                if (tile.type == TileType.Intel) Placeholders.Child(tile.transform, "IntelPlaceholder");
    }

    /// <summary>The class panel's mana pips: one a mana point the wizard holds.</summary>
    public static void AddManaPips(GameObject classPanel)
    {
        for (int i = 0; i < 4; i++)
        {
            var pip = Placeholders.Add<ManaPip>(classPanel.transform);
            Placeholders.Fill(pip, pip.transform, classPanel.transform, 1);
            classPanel.GetComponent<ClassPanel>().manaPips.Add(pip);
        }
    }

    /// <summary>
    /// '#' wall, '.' floor, ',' corridor floor, 'P' starting position (on corridor floor), 'S'/'W' wizards in the
    /// corridor, 'I' intel, 'E' enemy; the first row is the highest z.
    /// </summary>
    static readonly string[] corridor = { "#########", "#...E...#", "#.......#", "#..I....#", "#P,S,W,P#", "#########" };

    /// <summary>After ExampleLevels.Write: lays the mission's level out from the prefabs and saves it.</summary>
    public static void WriteLevels()
    {
        SceneManager.LoadScene(ExampleGame.OfficeScene);
        ExampleGame.RunFrames(2);
        Managers.Level.DestroyLevelContents(false);
        ExampleGame.RunFrames(1);
        for (int row = 0; row < corridor.Length; row++)
            for (int x = 0; x < corridor[row].Length; x++)
            {
                var at = new Vector3(x, 0, corridor.Length - 1 - row);
                char c = corridor[row][x];
                Place(c == '#' ? "Wall" : "PSW,".IndexOf(c) >= 0 ? "Dark Floor" : "Floor", at);
                if (c == 'P') Place("Starting Position", at);
                if (c == 'S') Place("Wizard Seer", at);
                if (c == 'W') Place("Wizard Witch", at);
                if (c == 'E') Place("Enemy Cop", at);
                if (c == 'I') Place("Intel", at);
            }
        ExampleGame.RunFrames(1);
        Managers.Save.SaveLevelFromEditor(new LevelFile(Mission, "01 Corridor"), "Corridor", "Deploy from the corridor and collect the intel.", true);
    }

    static void Place(string prefab, Vector3 at)
        => Managers.Level.SetObjectsContainer(Object.Instantiate(Managers.Save.saveablesMap[prefab], at, Quaternion.identity).gameObject);
}
