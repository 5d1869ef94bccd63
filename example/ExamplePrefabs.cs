// The prefabs Unity would load from assets: "PermanentEssentials" and "Essentials" with Managers and the
// manager components Managers.FindManagers looks up, and the level prefabs SaveManager.saveablesList names.
using System;
using System.Collections.Generic;
using UnityEngine;
using Wizards;
using Wizards.AI;
using Wizards.Analytics;
using Wizards.Controls;
using Wizards.Dialog;
using Wizards.Dialog.Speech;
using Wizards.Dialog.Speed;
using Wizards.Effects;
using Wizards.LevelBuilding;
using Wizards.Music;
using Wizards.People;
using Wizards.Perks;
using Wizards.SaveSystem;
using Wizards.Stages;
using Wizards.Steam;
using Wizards.TileSprite;
using Wizards.UI;
using static Placeholders;

/// <summary>
/// Both manager prefabs are built the same way. Prefab makes a root holding Managers and one child
/// per manager type. FillAll passes every component to Fill. The remaining lines set references and
/// add the sibling components each manager is given here.
/// </summary>
public static class ExamplePrefabs
{
    // Kept across scenes: the managers whose state is read from the options, progress and ratings
    // files once at boot, the save system, the stage sequence, music and the screen fade.
    static readonly Type[] permanent =
    {
        typeof(DebugManager), typeof(SaveManager), typeof(StageManager), typeof(ProgressManager), typeof(PerkManager),
        typeof(SteamManager), typeof(AnalyticsManager), typeof(TotalTimeManager), typeof(OptionsSettings), typeof(RatingsManager),
        typeof(ConfidencePointManager), typeof(CharacterManager), typeof(RegretManager),
        typeof(SoundManager), typeof(MusicManager), typeof(FontManager), typeof(DialogSpeedSettings),
        typeof(InputManager), typeof(VirtualCursor), typeof(CursorManager), typeof(CameraManager), typeof(FadeManager),
        typeof(TimeManager), typeof(StatusItemManager), typeof(FeedbackManager), typeof(ScreenshotManager),
        typeof(ConversationManager), // its saved flags live in the progress loaded at boot
        typeof(TutorialBoxManager), // so do its dismissals; it listens on each scene's MessageManager as the scene loads
    };
    // Made again in each scene: the level, its turns, controls and in-game UI.
    static readonly Type[] perScene =
    {
        typeof(TurnManager), typeof(UIManager), typeof(InGameMenuManager), typeof(TileSpriteManager), typeof(LevelManager),
        typeof(LevelEditor), typeof(PrefabManager), typeof(EffectsManager), typeof(ControlManager), typeof(ArtManager),
        typeof(EventManager), typeof(InstructionManager), typeof(ClickPriorityManager),
        typeof(GameSpeechManager), typeof(CasualSpeechManager), typeof(MissionGenManager), typeof(TurnPhaseGuideManager),
        typeof(TipsManager),
    };

    public static GameObject BuildPermanentEssentials()
    {
        var root = Prefab("PermanentEssentials", permanent);
        var t = root.transform;
        // Each Set is chained on the result of the one before. The perk and perk-unlock scenes
        // both point at the meta menu scene. The title card and chapter screen both point at the
        // title card scene.
        Get<StageManager>(root).Set("stageList", ExampleAssets.StageList).Set("gameplaySceneList", ExampleAssets.GameplayScenes)
            .Set("mainMenuScene", Scene(ExampleGame.MainMenuScene)).Set("metaMenuScene", Scene(ExampleGame.MetaMenuScene))
            .Set("defaultTitleCardScene", Scene(ExampleGame.TitleCardScene)).Set("defaultPerkScene", Scene(ExampleGame.MetaMenuScene))
            .Set("defaultChapterScreenScene", Scene(ExampleGame.TitleCardScene)).Set("defaultPerkUnlockScene", Scene(ExampleGame.MetaMenuScene));
        // This assignment replaces the whole list, so the tactics job prefabs appended on the next
        // line must come after it.
        Get<SaveManager>(root).saveablesList = ExampleLevelPrefabs.Build();
        Get<SaveManager>(root).saveablesList.AddRange(ExampleTacticsJobs.Prefabs());
        // CameraManager.Awake looks for a Camera in its own children before it falls back to
        // Camera.main, so this is the camera it is meant to pick up.
        Get<CameraManager>(root).gameObject.AddComponent<Camera>();
        var sound = new GameObject("Sound Object");
        Host.MakePrefab(sound);
        sound.AddComponent<AudioSource>();
        sound.AddComponent<SoundObjectBehaviour>();
        Get<SoundManager>(root).soundObject = sound;
        Get<StatusItemManager>(root).statusDataList = ExampleAssets.StatusList();
        Get<DebugManager>(root).gameObject.AddComponent<AudioSource>();
        var fade = Get<FadeManager>(root);
        fade.gameObject.AddComponent<Canvas>();
        Add<UnityEngine.UI.Image>(fade.transform, "Fade");
        // Comes after the Camera, AudioSources, Canvas and fade Image are added, so they already
        // exist when each component goes through Fill.
        FillAll(root);
        // Nothing in this file sets StatusItemManager.prefab, and this line reaches through it
        // only after FillAll has run.
        Get<StatusItemManager>(root).prefab.gameObject.AddComponent<TMPro.TextMeshProUGUI>();
        return root;
    }

    public static GameObject BuildEssentials()
    {
        // FillAll runs first here, so the canvasPrefab, tile, panel and button prefab references
        // read below are read only after every component under the root has been through Fill.
        var root = Prefab("Essentials", perScene);
        FillAll(root);
        ExampleMenuJobs.BuildInGameMenu(root);
        // The in-game UI the level start and the first turns drive every frame.
        var instructions = Show<InstructionPanel>(root);
        instructions.gameObject.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
        instructions.gameObject.AddComponent<UnityEngine.UI.LayoutElement>();
        // The callback gives each config that ExampleAssets.All makes its type and a white colour.
        Get<TileSpriteManager>(root).tileConfigs = ExampleAssets.All<TileSpriteConfig, TileSpriteType>((c, t) => { c.type = t; c.color = Color.white; });
        var art = Get<ArtManager>(root);
        art.buildingTileset = ExampleLevelPrefabs.Tileset("Building");
        art.levelTilesets = new[] { ExampleLevelPrefabs.Tileset("Office") };
        ExampleTacticsJobs.AddIntelModels(art);
        var prefabs = Get<PrefabManager>(root);
        // Only Move gets a display name and is marked as not a spell. The other three ability
        // masters get only their asset names.
        prefabs.moveAbilityMaster = ExampleAssets.Asset<Move>("Move", m => { m.displayName = "Move"; m.isSpell = false; });
        prefabs.repositionAbilityMaster = ExampleAssets.Asset<Reposition>("Reposition");
        prefabs.leaveCoverAbilityMaster = ExampleAssets.Asset<LeaveCover>("Leave Cover");
        prefabs.throwTapePlayerMaster = ExampleAssets.Asset<ThrowTapePlayer>("Throw Tape Player");
        Get<GameSpeechManager>(root).canvasPrefab.gameObject.AddComponent<Canvas>();
        Get<CasualSpeechManager>(root).canvasPrefab.gameObject.AddComponent<Canvas>();
        Get<EventManager>(root).logItemPrefab = UIPrefab<LogItem>(typeof(UnityEngine.UI.Image), typeof(CanvasGroup)).gameObject;
        var tiles = Get<TileSpriteManager>(root);
        tiles.uiSpritePrefab.iconPrefab.AddComponent<UnityEngine.UI.Image>();
        tiles.linePrefab.gameObject.AddComponent<LineRenderer>();
        // These sprite prefabs get a SpriteRenderer. The two text prefabs below get the
        // world-space TextMeshPro, not the UI TextMeshProUGUI used elsewhere in this file.
        foreach (var sprite in new[] { tiles.tilePrefab, tiles.verticalPrefab, tiles.vertical2Prefab, tiles.vertical3Prefab, tiles.vertical4Prefab })
            sprite.gameObject.AddComponent<SpriteRenderer>();
        foreach (var text in new[] { tiles.verticalTextPrefab, tiles.verticalTextSpritePrefab })
            text.gameObject.AddComponent<TMPro.TextMeshPro>();
        var effects = Get<EffectsManager>(root);
        // Each of the ten EffectsManager fields gets its own PathPreview prefab named after the
        // field. Set assigns it by that name, so each string must match a field of EffectsManager
        // exactly.
        foreach (var field in new[] { "meleePathPreview", "shotgunPathPreview", "medicPathPreview", "movePreview", "enemyMovePreview",
            "chaserForeseeMove", "chaserForeseeAttack", "chaserForeseeAttackOverlap", "chaserReactiveMove", "chaserReactiveAttack" })
            effects.Set(field, PathPreview(field));
        var ui = Get<UIManager>(root);
        // Live switches on each panel and every parent above it. For the turn number panel it
        // first adds a CanvasGroup if one is missing.
        Live(ui.infoPanel);
        Live(ui.enemyAbilityPanel);
        ExampleTacticsJobs.BuildInfoPanels(ui);
        Live(ui.turnNumberPanel, typeof(CanvasGroup));
        Add<TMPro.TextMeshProUGUI>(ui.turnNumberPanel.transform, "Text");
        // The ability button sits on a new child of abilityButtonPrefab rather than on the
        // prefab's root, with a RoundedPanel beside it.
        var buttonObject = Child(ui.abilityButtonPrefab.transform, "AbilityButton", true);
        buttonObject.AddComponent<RoundedPanel>();
        var abilityButton = buttonObject.AddComponent<AbilityButton>();
        // Four affixes and four tints, one pair per level index from 0 to 3. The two lists keep
        // the same length.
        abilityButton.levelAffixes = new List<string> { "", "+", "++", "+++" };
        abilityButton.tintColours = new List<Color> { Color.white, Color.white, Color.white, Color.white };
        Fill(abilityButton, abilityButton.transform, ui.abilityButtonPrefab.transform, 1);
        ui.healthUIPrefab = UIPrefab<HealthUI>(typeof(CanvasGroup)).gameObject;
        ui.annotationPanelPrefab = UIPrefab<AnnotationPanel>(typeof(CanvasGroup)).gameObject;
        ui.annotationPrefab = UIPrefab<Annotation>().gameObject;
        // These are two separate UIPrefab roots, so the loop below adds mana pips to each one
        // independently.
        ui.classPanelPrefab = UIPrefab<ClassPanel>(typeof(CanvasGroup)).gameObject;
        ui.smallClassPanelPrefab = UIPrefab<ClassPanel>(typeof(CanvasGroup)).gameObject;
        foreach (var panel in new[] { ui.classPanelPrefab, ui.smallClassPanelPrefab }) ExampleTacticsJobs.AddManaPips(panel);
        return root;
    }

    /// <summary>Turns a placeholder of the game's own UI on, with the sibling components its Awake looks for.</summary>
    static void Live(Component c, params Type[] with)
    {
        // A type is added only where the object lacks one, so listing a type twice still gives one
        // component. The loop then activates the object and each ancestor up to the very top of
        // its hierarchy.
        foreach (var type in with) if (c.GetComponent(type) == null) c.gameObject.AddComponent(type);
        for (var t = c.transform; t != null; t = t.parent) t.gameObject.SetActive(true);
    }

    /// <summary>Turns a placeholder of the game's own UI on, as the scene would hold it.</summary>
    static T Show<T>(GameObject root) where T : Component
    {
        // Takes the first T found, inactive objects included. The loop activates it and its
        // ancestors but stops before root, whose own active state is left alone. With no T under
        // root, c is null and reading its transform throws.
        var c = root.GetComponentInChildren<T>(true);
        for (var t = c.transform; t != root.transform; t = t.parent) t.gameObject.SetActive(true);
        return c;
    }

    /// <summary>A UI prefab the game instantiates (a panel, a health bar): T on a root out of the scene, its references filled.</summary>
    public static T UIPrefab<T>(params Type[] with) where T : Component
    {
        // Created with a RectTransform from the start. The extra types are added before T, so they
        // already sit beside it when T is added. Fill gets this new object as both the component's
        // transform and the root.
        var go = new GameObject(typeof(T).Name, typeof(RectTransform));
        Host.MakePrefab(go);
        foreach (var type in with) go.AddComponent(type);
        var c = go.AddComponent<T>();
        Fill(c, go.transform, go.transform);
        return c;
    }

    /// <summary>A path preview prefab: the line it draws and the marker sprite at its end.</summary>
    static GameObject PathPreview(string name)
    {
        // The marker is its own UIPrefab root and so carries a RectTransform. The preview holds it
        // as spritePrefab and draws with a LineRenderer on the preview's own object.
        var marker = UIPrefab<SpriteRenderer>();
        var go = new GameObject(name);
        Host.MakePrefab(go);
        var preview = go.AddComponent<PathPreview>();
        preview.line = go.AddComponent<LineRenderer>();
        preview.spritePrefab = marker.gameObject;
        return go;
    }

    static GameObject Prefab(string name, Type[] managers)
    {
        var root = new GameObject(name);
        Host.MakePrefab(root);
        root.AddComponent<Managers>();
        // Each manager goes on its own child named after its type, in array order. A type listed
        // twice gives two children.
        foreach (var type in managers) Child(root.transform, type.Name, true).AddComponent(type);
        return root;
    }

    /// <summary>
    /// Inactive children are included. Returns the first match in the hierarchy, or null when there
    /// is none.
    /// </summary>
    static T Get<T>(GameObject root) where T : Component => root.GetComponentInChildren<T>(true);

    static void FillAll(GameObject root)
    {
        // Every MonoBehaviour under root, inactive ones included, is filled with root.transform as
        // the root. ExampleMenus passes null there instead.
        foreach (var mb in root.GetComponentsInChildren<MonoBehaviour>(true)) Fill(mb, mb.transform, root.transform);
    }

    /// <summary>
    /// A new SceneReference whose sceneName field is set by name.
    /// </summary>
    public static SceneReference Scene(string name) => new SceneReference().Set("sceneName", name);
}
