// Writes the shipped example levels with the game's own writer (SaveManager.SaveLevelFromEditor), so the
// .lvl files are in exactly the format the game reads. Run once: `dotnet run --project example -- --write-levels`.
using UnityEngine;
using UnityEngine.SceneManagement;
using Wizards.SaveSystem;

public static class ExampleLevels
{
    /// <summary>Each level: its file, name, and a map ('.' floor, '#' wall, 'S'/'W' wizards, 'E' enemy; first row is the highest z).</summary>
    static readonly (string file, string name, string[] map)[] levels =
    {
        ("01 Lobby", "Lobby", new[] { "#######", "#...E.#", "#.....#", "#S.W..#", "#######" }),
        ("02 Office", "Office", new[] { "#######", "#E...E#", "#.....#", "#..#..#", "#S...W#", "#######" }),
    };

    /// <summary>After Boot: loads the gameplay scene, lays out each level from the prefabs and saves it into the mission folder.</summary>
    public static void Write()
    {
        ExampleGame.RunFrames(2);
        SceneManager.LoadScene(ExampleGame.OfficeScene);
        ExampleGame.RunFrames(2);
        foreach (var (file, name, map) in levels)
        {
            Managers.Level.DestroyLevelContents(false);
            Managers.Instructions.LoadTutorialsByName("None"); // as the level editor starts a new level
            ExampleGame.RunFrames(1);
            for (int row = 0; row < map.Length; row++)
                for (int x = 0; x < map[row].Length; x++)
                {
                    var at = new Vector3(x, 0, map.Length - 1 - row);
                    char c = map[row][x];
                    // Walls face out of the room, as in ExampleTacticsJobs: ArtFinisher moves a wall that faces a floor onto it.
                    float facing = row == map.Length - 1 ? 180 : x == 0 ? 270 : x == map[row].Length - 1 ? 90 : 0;
                    Place(c == '#' ? "Wall" : "Floor", at, facing);
                    if (c == 'S') Place("Wizard Seer", at);
                    if (c == 'W') Place("Wizard Witch", at);
                    if (c == 'E') Place("Enemy Cop", at);
                }
            ExampleGame.RunFrames(1);
            var level = new LevelFile(ExampleGame.Mission, file);
            Managers.Save.SaveLevelFromEditor(level, name, "An example level.", true);
            Debug.Log("Wrote " + level.FullName);
        }
        ExampleTacticsJobs.WriteLevels();
        ExampleCombatJobs.WriteLevels();
    }

    static void Place(string prefab, Vector3 at, float facing = 0)
    {
        var saveable = Object.Instantiate(Managers.Save.saveablesMap[prefab], at, Quaternion.Euler(0, facing, 0));
        Managers.Level.SetObjectsContainer(saveable.gameObject);
    }
}
