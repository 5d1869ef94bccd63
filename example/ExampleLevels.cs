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
        ("02 Office", "Office", new[] { "#######", "#E...E#", "#.....#", "#..#..#", "#SC..W#", "#######" }),
    };

    /// <summary>After Boot: loads the gameplay scene, lays out each level from the prefabs and saves it into the mission folder.</summary>
    public static void Write()
    {
        ExampleGame.RunFrames(2);
        SceneManager.LoadScene(ExampleGame.OfficeScene);
        ExampleGame.RunFrames(2);
        foreach (var (file, name, map) in levels)
        {
            Lay(map);
            // The campaign's first level recruits the two wizards (their confidence goals, perk points and squad choices).
            Managers.Level.unlockAtStart.Clear();
            if (file == "01 Lobby") foreach (var wizard in new[] { "NavySeer", "WitchCop" }) Managers.Level.unlockAtStart.Add(Managers.Progress.GetUnlockableByName(wizard));
            var level = new LevelFile(ExampleGame.Mission, file);
            Managers.Save.SaveLevelFromEditor(level, name, "An example level.", true);
            Debug.Log("Wrote " + level.FullName);
        }
        ExampleTacticsJobs.WriteLevels();
        ExampleCombatJobs.WriteLevels();
        ExampleStoryJobs.WriteLevels();
    }

    /// <summary>
    /// Clears the level, as the level editor starts a new one (with the "None" tutorial), and lays a map out from the
    /// prefabs. '#' is a wall, facing out of the room (ArtFinisher moves a wall that faces a floor onto that floor,
    /// where this whole-cell wall would stand in the room); any other cell is floor (corridor floor for the cells in
    /// darkFloor) with what its letter names on it: 'S'/'W' the wizards, 'E' a cop, 'G' a gunman, 'O' a watcher,
    /// 'T' a twitcher, 'D' an enemy door, 'P' a starting position, 'I' intel, 'C' a commentary tape (the level then names
    /// its commentary). The first row is the highest z; x0 is the map's left edge.
    /// </summary>
    public static void Lay(string[] map, int x0 = 0, string darkFloor = "")
    {
        Managers.Level.DestroyLevelContents(false);
        Managers.Instructions.LoadTutorialsByName("None");
        Managers.Level.musicTrackName = ExampleCampaign.LevelTrack;
        Managers.Level.commentaryName = string.Concat(map).Contains('C') ? ExampleToolsJobs.Commentary : "";
        ExampleGame.RunFrames(1);
        for (int row = 0; row < map.Length; row++)
            for (int x = 0; x < map[row].Length; x++)
            {
                var at = new Vector3(x0 + x, 0, map.Length - 1 - row);
                char c = map[row][x];
                float facing = row == map.Length - 1 ? 180 : x == 0 ? 270 : x == map[row].Length - 1 ? 90 : 0;
                Place(c == '#' ? "Wall" : darkFloor.IndexOf(c) >= 0 ? "Dark Floor" : "Floor", at, facing);
                var placed = c switch
                {
                    'S' => "Wizard Seer", 'W' => "Wizard Witch", 'E' => "Enemy Cop", 'G' => "Enemy Gunman", 'O' => "Enemy Watcher",
                    'T' => "Enemy Twitcher", 'D' => "Enemy Door", 'P' => "Starting Position", 'I' => "Intel", 'C' => "Commentary Tape", _ => null,
                };
                if (placed != null) Place(placed, at);
            }
        ExampleGame.RunFrames(1);
    }

    static void Place(string prefab, Vector3 at, float facing = 0)
        => Managers.Level.SetObjectsContainer(Object.Instantiate(Managers.Save.saveablesMap[prefab], at, Quaternion.Euler(0, facing, 0)).gameObject);
}
