// What the editor tools, Steam, feedback, logging and music jobs need from the scene: the feedback
// board's name, the crash logger, the music manager's sources and commentary tapes, and the mission generator's
// recipe, level prefabs and progress panel.
using System.Collections.Generic;
using UnityEngine;
using Wizards.Interactive;
using Wizards.LevelBuilding;
using Wizards.Music;
using Wizards.People;
using Wizards.SaveSystem;
using Wizards.UI;
using static Placeholders;

public static class ExampleToolsJobs
{
    public const string Commentary = "Lobby Commentary";
    /// <summary>The recipe, its stage and the template rooms (StreamingAssets/Templates, out of the editor's template list).</summary>
    public const string Recipe = "Example Recipe", GeneratedStage = "Gen_ExampleRecipe", GeneratorTemplate = "Example Template/Rooms";

    public static void Build(GameObject permanentEssentials)
    {
        var t = permanentEssentials.transform;
        t.GetComponentInChildren<FeedbackManager>(true).Set("trelloBoard", "Example Feedback");
        Child(t, "UncaughtExceptionLogger").AddComponent<UncaughtExceptionLogger>();
        var music = t.GetComponentInChildren<MusicManager>(true);
        music.musicSourcePrefab = ExamplePrefabs.UIPrefab<MusicAudioSource>(typeof(AudioSource)).gameObject;
        music.musicData.commentaryTracks = new List<AudioClip> { AudioClip.Create(Commentary, 44100 * 60, 1, 44100, false) };
        var saveables = permanentEssentials.GetComponentInChildren<SaveManager>(true).saveablesList;
        // The editor paints the floor and the wall while its button is held.
        ExampleGame.Essentials.GetComponentInChildren<LevelEditor>(true).prefabsThatUsePaintMode.AddRange(saveables.FindAll(s => s.prefabName == "Floor" || s.prefabName == "Wall"));
        saveables.Add(CommentaryTape());
        BuildGenerator(saveables);
        BuildMenuPanels(ExampleGame.Essentials.GetComponentInChildren<InGameMenuManager>(true).transform);
    }

    /// <summary>
    /// The in-game menu's feedback / bug report form and its developer panel (the pause menu's developer
    /// button opens it in developer mode), with the list prefabs the panel fills with stages and perks.
    /// </summary>
    static void BuildMenuPanels(Transform host)
    {
        var developerButton = host.GetComponentInChildren<MainMenuPanel>(true).developerOptionsButton;
        developerButton.actionType = MainMenuButton.ButtonAction.MenuMode;
        developerButton.menuMode = MenuMode.developer;
        var developer = MenuPanel<DeveloperPanel>(host, p =>
        {
            p.listSectionHeaderPrefab = ExamplePrefabs.UIPrefab<TMPro.TextMeshProUGUI>().gameObject;
            p.stageButtonPrefab = ExamplePrefabs.UIPrefab<DeveloperStageButton>().gameObject;
            p.perkButtonPrefab = ExamplePrefabs.UIPrefab<DeveloperPerkButton>().gameObject;
        });
        developer.buttonList.SetParent(developer.listPanel, false);
        // The list of stages or perks in a row along the top of the screen, right of the panel's column, above the pause menu.
        developer.listPanel.gameObject.AddComponent<UnityEngine.UI.LayoutElement>().ignoreLayout = true;
        developer.listPanel.anchoredPosition = new Vector2(250, 30);
        developer.buttonList.gameObject.AddComponent<UnityEngine.UI.HorizontalLayoutGroup>();
        MenuPanel<FeedbackPanel>(host, null);
    }

    /// <summary>
    /// A panel of the in-game menu with its buttons shown (the panel's code hides the ones it does not offer), in a
    /// column at the screen's left, low enough to fit it, each in its own place.
    /// </summary>
    static T MenuPanel<T>(Transform host, System.Action<T> set) where T : AbstractMenuPanel
    {
        var go = Child(host, typeof(T).Name, true);
        go.SetActive(false);
        ((RectTransform)go.transform).anchoredPosition = new Vector2(50, 1000);
        go.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
        var panel = go.AddComponent<T>();
        set?.Invoke(panel);
        Fill(panel, go.transform, null);
        foreach (var button in go.GetComponentsInChildren<Button>(true)) button.gameObject.SetActive(true);
        Child(go.transform, "Back", true).AddComponent<MainMenuButton>().actionType = MainMenuButton.ButtonAction.Back;
        foreach (RectTransform child in go.transform) child.sizeDelta = new Vector2(200, 60);
        return panel;
    }

    /// <summary>
    /// The level prefabs of the generator's template rooms (walls on a floor tile's edge, the door the wizards
    /// breach) and those it places (the security door to the next level, the laptop that opens it, cover, space fill,
    /// corners), the recipe of the generated stage and the in-game menu's progress panel.
    /// </summary>
    static void BuildGenerator(List<PrefabSaveBehaviour> saveables)
    {
        // The first wall tile of the list, so that LevelManager.AddMissingWalls closes the rooms with it.
        saveables.Insert(0, Edge("Edge Wall", TileType.Wall, "Walls"));
        // People walk through a closed door to breach it: its collider stops sight, not paths.
        var breach = Edge("Door", TileType.Door, "Doors");
        breach.GetComponent<BoxCollider>().isTrigger = true;
        var doorway = breach.gameObject.AddComponent<Door>();
        // Like every interactible's use, a context ability (given where it can be used; analytics leaves it out).
        doorway.abilityMaster = ExampleAssets.Asset<UseInteractibleSO>("Breach", a => { a.displayName = "Breach"; a.isContextAbility = true; });
        Fill(doorway, breach.transform, breach.transform, 1);
        var door = Edge("Security Door", TileType.SecurityDoor, "Doors");
        var security = door.gameObject.AddComponent<SecurityDoor>();
        security.myCollider = door.GetComponent<BoxCollider>();
        Fill(security, door.transform, door.transform, 1);
        var laptop = Low("Laptop", TileType.Objective, 0.8f);
        var terminal = laptop.gameObject.AddComponent<DoorControlsTerminal>();
        terminal.abilityMaster = ExampleAssets.Asset<UseObjective>("Use Laptop", a => { a.displayName = "Use Laptop"; a.isContextAbility = true; a.range = 1; });
        terminal.abilityMaster.myInteractible = null; // the master asset has none: each use gets its interactible (Interactible)
        terminal.displayName = "Laptop";
        terminal.saveName = "laptop";
        Fill(terminal, laptop.transform, laptop.transform, 1);
        var fill = new GameObject("Space Fill"); // no floor, nothing standing
        Host.MakePrefab(fill);
        var space = fill.AddComponent<PlaceholderTile>();
        space.type = TileType.SpaceFill;
        space.prefabName = fill.name;
        space.isStatic = true;
        // The posts the art finisher stands where walls meet: a low one where no full wall does.
        var editor = ExampleGame.Essentials.GetComponentInChildren<LevelEditor>(true);
        editor.cornerSaveable = ExampleLevelPrefabs.Tile("Corner", TileType.Corner, "Walls", new Vector3(0, 1, 0), new Vector3(0.1f, 2, 0.1f));
        editor.lowCornerSaveable = Low("Low Corner", TileType.LowCorner, 0.1f);
        saveables.AddRange(new[] { breach, door, laptop, Low("Cover", TileType.Cover, 0.8f), space, editor.cornerSaveable, editor.lowCornerSaveable });

        var recipe = ExampleAssets.StageList.GetStageByID(GeneratedStage).StageRecipe;
        recipe.levelCount = 2;
        recipe.templateName = GeneratorTemplate;
        recipe.background = ExamplePrefabs.Scene(ExampleGame.OfficeScene);
        recipe.tilesets = new List<Tileset>(ExampleGame.Essentials.GetComponentInChildren<ArtManager>(true).levelTilesets);
        recipe.singleCover = 0.1f;
        recipe.doubleCover = 0.05f;
        recipe.enemyPrefabsAllowed = new List<Enemy> { saveables.Find(s => s.prefabName == "Enemy Cop").GetComponent<Enemy>() };
        recipe.enemyBudgetPerFloorTile = 0.1f;

        var panel = Child(ExampleGame.Essentials.GetComponentInChildren<InGameMenuManager>(true).transform, "GeneratorProgressPanel", true);
        panel.SetActive(false);
        Fill(panel.AddComponent<GeneratorProgressPanel>(), panel.transform, null);
    }

    /// <summary>The commentary tape a level holds (Meta Unlocks' first level): a wizard beside it picks it up and its commentary plays.</summary>
    static PrefabSaveBehaviour CommentaryTape()
    {
        var go = new GameObject("Commentary Tape");
        Host.MakePrefab(go);
        var tile = go.AddComponent<PlaceholderTile>();
        tile.type = TileType.Intel; // it lies where intel would, on the intel art's placeholder
        tile.prefabName = go.name;
        var tape = go.AddComponent<CommentaryTape>();
        tape.abilityMaster = ExampleAssets.Asset<UseInteractibleSO>("Pick Up Tape", a => { a.displayName = "Pick Up Tape"; a.isContextAbility = true; a.range = 1; });
        tape.displayName = "Commentary Tape";
        tape.saveName = "tape";
        return tile;
    }

    /// <summary>A wall-like tile on the edge between its floor tile and the one it faces (forward).</summary>
    static PrefabSaveBehaviour Edge(string name, TileType type, string layer)
        => ExampleLevelPrefabs.Tile(name, type, layer, new Vector3(0, 1, 0.5f), new Vector3(1, 2, 0.1f));

    /// <summary>A low tile standing on its floor tile, width wide, that people take cover behind.</summary>
    static PrefabSaveBehaviour Low(string name, TileType type, float width)
        => ExampleLevelPrefabs.Tile(name, type, "Low Cover", new Vector3(0, 0.4f, 0), new Vector3(width, 0.8f, width));

    /// <summary>The title menu's Workshop Levels panel, with the entry it lists each subscribed item by (its Play/Download and Open buttons).</summary>
    public static Wizards.UI.MainMenuScene BuildTitlePanels(Wizards.UI.MainMenuScene scene)
    {
        var go = Child(scene.transform, "WorkshopPanel", true);
        go.SetActive(false);
        var panel = go.AddComponent<Wizards.UI.WorkshopPanel>();
        var entry = ExamplePrefabs.UIPrefab<WorkshopPanelEntry>();
        foreach (var button in new[] { entry.playButton, entry.openWorkshopButton }) button.gameObject.SetActive(true);
        ((RectTransform)entry.openWorkshopButton.transform).anchoredPosition = new Vector2(100, 0); // beside Play
        panel.customLevelEntryPrefab = entry.gameObject;
        Fill(panel, panel.transform, null);
        ((RectTransform)panel.workshopItemPanel).anchoredPosition = new Vector2(300, 300); // the list apart from the panel's Open Workshop button
        return scene;
    }
}
