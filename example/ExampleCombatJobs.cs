// What the fights of the "Combat Drills" mission need: a gunman who plans a tracking shot and fires it when the
// wizards foresee, the turn buttons (Foresee, End Turn) the player presses, the objectives and confidence goal
// panels, a watcher on overwatch, a twitcher whose planned shot goes off as soon as its target acts, a reinforcement
// door (its level in a mission of its own, "Reinforcement Drills"), the scene's nav mesh surface and the main
// camera's rewind smear. The levels are in StreamingAssets/Levels, written with the game's own writer:
// `dotnet run --project example -- --write-levels`.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using Wizards.Effects;
using Wizards.Interactive;
using Wizards.LevelBuilding;
using Wizards.People;
using Wizards.SaveSystem;
using static Placeholders;

public static class ExampleCombatJobs
{
    public const string Mission = "Combat Drills", DoorMission = "Reinforcement Drills";
    public static ClassData Gunman, Watcher, Twitcher;

    /// <summary>After the assets and both Essentials prefabs are built, before any scene loads.</summary>
    public static void Build()
    {
        Gunman = Character("Gunman", 3, 1, ExampleAssets.Asset<PredictedShootWizard>("Tracking Shot",
            a => { a.displayName = "Tracking Shot"; a.standardDamage = 1; a.range = 6; a.adaptive = true; }), ExampleAssets.Cop.abilityList[0]);
        ((PredictedShootWizard)Gunman.abilityList[0]).beamObject = null; // a shot without a drawn beam
        // A watcher keeps overwatch on the line it faces and shoots the first wizard to step onto it.
        Watcher = Character("Watcher", 3, 1, ExampleAssets.Asset<Overwatch>("Overwatch", a => { a.displayName = "Overwatch"; a.standardDamage = 1; }));
        ((Overwatch)Watcher.abilityList[0]).beamObject = null;
        // A twitcher plans a tracking shot too, but fires it in the wizard turn as soon as its target uses an ability.
        Twitcher = Character("Twitcher", 3, 1, ExampleAssets.Asset<TwitchShootWizard>("Twitch Tracking Shot",
            a => { a.displayName = "Twitch Tracking Shot"; a.standardDamage = 1; a.range = 6; a.adaptive = true; }));
        var saveables = ExampleGame.PermanentEssentials.GetComponentInChildren<SaveManager>(true).saveablesList;
        saveables.AddRange(new[] { ExampleLevelPrefabs.Person<Enemy>("Enemy Gunman", Gunman, "Enemies"), ExampleLevelPrefabs.Person<Enemy>("Enemy Watcher", Watcher, "Enemies"),
            ExampleLevelPrefabs.Person<Enemy>("Enemy Twitcher", Twitcher, "Enemies"),
            EnemyDoor(saveables.Find(p => p.prefabName == "Enemy Cop")) });

        // The scene's nav mesh is baked from the level's tiles, not from the people standing on them.
        var navMesh = Child(ExampleGame.Essentials.transform, "NavMesh").AddComponent<UnityEngine.AI.NavMeshSurface>();
        navMesh.layerMask = ~Layers.Targets;
        // The main camera's post-processing volume holds the smear EffectsManager.PlayRewindEffect plays on a rewind.
        var volume = ExampleGame.PermanentEssentials.GetComponentInChildren<CameraManager>(true).gameObject.AddComponent<PostProcessVolume>();
        volume.sharedProfile = ExampleAssets.Asset<PostProcessProfile>("Post Processing");
        volume.sharedProfile.settings.Add(ExampleAssets.Asset<RewindSmear>("Rewind Smear"));
        var effects = ExampleGame.Essentials.GetComponentInChildren<EffectsManager>(true);
        effects.rewindTime = 0.5f;
        effects.rewindCurve = AnimationCurve.Linear(0, 1, 1, 0);

        // The turn buttons sit in the sliding turn button area.
        var ui = ExampleGame.Essentials.GetComponentInChildren<UIManager>(true);
        var area = ui.turnButtonArea;
        for (var t = area.transform; t != null; t = t.parent) t.gameObject.SetActive(true);
        area.curve = AnimationCurve.Linear(0, 0, 1, 1);
        area.actionsWarningText = Add<TMPro.TextMeshProUGUI>(area.actionsWarning.transform, "Text");
        area.wizardsOutsideRoomNoticeText = Add<TMPro.TextMeshProUGUI>(area.wizardsOutsideRoomNotice.transform, "Text");
        // The confidence goals have a panel of their own beside the objectives panel (which the placeholders shared).
        var goals = Child(ui.instructionPanel.transform.parent, "confidenceGoalPanel", true);
        goals.SetActive(false);
        ((RectTransform)goals.transform).anchoredPosition = new Vector2(500, 1000); // on the screen, with room below for the tip box on the goals
        goals.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
        goals.AddComponent<UnityEngine.UI.LayoutElement>();
        ui.confidenceGoalPanel = goals.AddComponent<InstructionPanel>();
        Fill(ui.confidenceGoalPanel, goals.transform, goals.transform, 2);
        // The goals count sits in a panel of its own, which ShowEntries hides.
        ui.confidenceGoalPanel.goalsCount.transform.SetParent(Child(goals.transform, "Goals Count Panel", true).transform, false);
        // Each panel's entries show an icon beside their text.
        foreach (var panel in ExampleGame.Essentials.GetComponentsInChildren<InstructionPanel>(true))
        {
            Add<UnityEngine.UI.Image>(panel.entryPrefab.transform, "Icon");
            panel.entryPrefab.text ??= Add<TMPro.TextMeshProUGUI>(panel.entryPrefab.transform, "Text");
            panel.entryPrefab.backgroundPanel ??= Add<RoundedPanel>(panel.entryPrefab.transform, "Background");
            if (panel.entryPrefab.GetComponent<CanvasGroup>() == null) panel.entryPrefab.gameObject.AddComponent<CanvasGroup>();
        }
        var foresee = TurnButton<PreviewButton>(area.transform);
        foresee.buttonArea = area;
        ui.forseeButton = foresee;
        for (var t = ui.commitButton.transform; t != null; t = t.parent) t.gameObject.SetActive(true);
        ui.commitButton.gameObject.AddComponent<RoundedPanel>();
        ui.commitButton.buttonArea = area;
        ui.commitButton.notDoneText = "End Turn";
        ui.commitButton.doneText = "Done";
    }

    /// <summary>A reinforcement door whose queue sends a cop through it at the end of each wizard turn.</summary>
    static PrefabSaveBehaviour EnemyDoor(PrefabSaveBehaviour cop)
    {
        var go = new GameObject("Enemy Door");
        Host.MakePrefab(go);
        var tile = go.AddComponent<PlaceholderTile>();
        tile.type = TileType.ReinforcementDoor;
        tile.prefabName = go.name;
        var door = go.AddComponent<EnemyDoor>();
        door.displayName = "Reinforcement Door";
        door.saveName = "enemyDoor";
        door.spawnQueue = new List<PrefabSaveBehaviour> { cop };
        return tile;
    }

    /// <summary>
    /// Each level: its mission, file, name, description, map ('#' wall, '.' floor, 'S'/'W' wizards, 'G' gunman, 'E'
    /// cop, 'O' watcher facing up, 'T' twitcher, 'D' enemy door on floor in the top wall, facing out; the first row is
    /// the highest z) and x of its left edge. A mission's other levels stand around a level as its building, so they stand side by
    /// side; the door's level is a mission of its own, as a door in the building would be live.
    /// </summary>
    static readonly (string mission, string file, string name, string description, string[] map, int x0)[] levels =
    {
        (Mission, "01 Standoff", "Standoff", "A gunman faces the witch across one tile.", new[] { "#######", "#..G..#", "#..W..#", "#S....#", "#######" }, 0),
        (Mission, "02 Overwatch", "Overwatch", "A watcher guards the line ahead of it.", new[] { "#######", "#.....#", "#.S...#", "#...O.#", "#######" }, 10),
        (Mission, "03 Twitch", "Twitch", "A twitcher aims at the seer beside it and shoots when she acts.", new[] { "#######", "#.....#", "#..T..#", "#..S..#", "#######" }, 20),
        (DoorMission, "01 Reinforcements", "Reinforcements", "A cop watches the wizards while a door behind them lets more in.", new[] { "###D###", "#.....#", "#E....#", "#...SW#", "#######" }, 0),
    };

    /// <summary>After ExampleLevels.Write: lays the missions' levels out from the prefabs and saves them.</summary>
    public static void WriteLevels()
    {
        SceneManager.LoadScene(ExampleGame.OfficeScene);
        ExampleGame.RunFrames(2);
        Managers.Save.SaveMissionData(new LevelFile(DoorMission, ""), new MissionData { backgroundScene = "Office", title = DoorMission, description = "A reinforcement door for the enemy turn." });
        foreach (var (mission, file, name, description, map, x0) in levels)
        {
            ExampleLevels.Lay(map, x0);
            Managers.Save.SaveLevelFromEditor(new LevelFile(mission, file), name, description, true);
        }
    }

    static ClassData Character(string name, int health, int actionPoints, params AbilitySO[] abilities)
    {
        var data = ExampleAssets.Asset<ClassData>(name, d => { d.className = d.personalName = name; d.character = CharacterNames.None; d.health = health; d.actionPointsPerTurn = actionPoints; d.mana = 2; d.moveRange = 4; });
        data.abilityList = new List<AbilitySO>(abilities);
        return data;
    }

    static T TurnButton<T>(Transform area) where T : Button
    {
        var go = Child(area, typeof(T).Name, true);
        go.AddComponent<RoundedPanel>();
        var button = go.AddComponent<T>();
        Fill(button, button.transform, ExampleGame.Essentials.transform, 2);
        return button;
    }
}
