// The example's Unity side: the scenes the game loads by name, the two Essentials prefabs with the
// managers, and the assets (stage list, scene list, characters) built in code. Tests call the same code.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Wizards.Stages;
using Wizards.UI;
using static Placeholders;

public static class ExampleGame
{
    public const string MainMenuScene = "Scene-MainMenu", MetaMenuScene = "Scene-MetaMenu", TitleCardScene = "Scene-TitleCard",
        OfficeScene = "Scene-Office", DialogScene = "Scene-Dialog";
    public const string Mission = "Example Mission";

    public static GameObject PermanentEssentials { get; private set; }
    public static GameObject Essentials { get; private set; }
    public static StageListSO StageList { get; private set; }

    /// <summary>The shipped data (example/StreamingAssets, copied next to the program and to what references it).</summary>
    public static string ShippedData => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

    /// <summary>Boot on the shipped data with the save folder at persistent.</summary>
    public static void Boot(string persistent) => Boot(ShippedData, persistent);

    /// <summary>Points the game at its data and save folders, builds prefabs and assets, registers the scenes and loads the title menu.</summary>
    public static void Boot(string streamingAssets, string persistent)
    {
        Application.SetPaths(streamingAssets, persistent);
        Application.version = Wizards.SaveSystem.ProgressManager.newFormatVersion; // the build's version: saves from it are current
        Directory.CreateDirectory(persistent);
        ExampleAssets.Build();
        StageList = ExampleAssets.StageList;
        PermanentEssentials = ExamplePrefabs.BuildPermanentEssentials();
        Essentials = ExamplePrefabs.BuildEssentials();
        ExampleMetaJobs.Build(PermanentEssentials, Essentials);
        ExampleCombatJobs.Build();
        ExampleLevelHud.Build(Essentials);
        ExampleToolsJobs.Build(PermanentEssentials);
        ExampleStoryJobs.Build(Essentials);
        ExampleMapJobs.Build(Essentials);
        ExampleCampaign.Build(PermanentEssentials);
        RegisterScenes();
        // The pointer rests mid-screen, as a desktop cursor would, not on the menus' corner.
        UnityEngine.InputSystem.Mouse.current?.MoveTo(new Vector2(Screen.width / 2, Screen.height / 2));
        SceneManager.LoadScene(MainMenuScene);
    }

    /// <summary>Steps n frames (stops early once the game quits); returns the frames run.</summary>
    public static int RunFrames(int n, float dt = 1f / 60f)
    {
        int i = 0;
        for (; i < n && !Host.QuitRequested; i++) Host.Frame(dt);
        return i;
    }

    /// <summary>One line on where the game is: scene, stage, menu mode or turn state.</summary>
    public static string Status()
    {
        var s = "scene " + SceneManager.GetActiveScene().name + ", stage " + (Managers.Stage?.currentStage?.stageID ?? "none");
        if (Managers.MainMenu != null && Managers.MainMenu.mainMenuLoaded) s += ", title menu mode " + Managers.MainMenu.MenuMode;
        if (Managers.Turn != null && Managers.Level != null && Managers.Level.currentFile != Wizards.SaveSystem.LevelFile.none) s += ", level " + Managers.Level.currentFile + ", turn " + Managers.Turn.state;
        return s;
    }

    /// <summary>
    /// A new game from the title menu, as its buttons do: Play's "New Game" (PlayPanel.OnNewGameClick), then a difficulty
    /// (NewGameDifficultyPanel.OnStartButtonAnimate: the camera zoom, then OnStartButtonClick). Step frames afterwards.
    /// </summary>
    public static void NewGame(Difficulty.Mode mode = Difficulty.Mode.normal)
    {
        UnityEngine.Object.FindObjectOfType<PlayPanel>(true).OnNewGameClick();
        Host.Frame();
        UnityEngine.Object.FindObjectOfType<NewGameDifficultyPanel>(true).OnStartButtonAnimate(mode);
    }

    /// <summary>True once the loaded level's wizards have their first turn.</summary>
    public static bool InFirstTurn() => Managers.Turn != null && Managers.Level != null && Managers.Level.currentFile.folder == Mission
        && Lists.RealWizards.Count > 0 && Managers.Turn.IsWizardTurn();

    static void RegisterScenes()
    {
        SceneManager.RegisterScene(MainMenuScene, () => { TitleMusic(); Creator(StageType.MainMenu); ExampleMetaJobs.BuildTitleOptions(ExampleToolsJobs.BuildTitlePanels(ExampleMenus.BuildTitleMenu())); });
        SceneManager.RegisterScene(MetaMenuScene, () => { ExampleCampaign.Music("Hub"); Creator(StageType.MetaMenu); ExampleMenuJobs.BuildMetaMenu(); });
        SceneManager.RegisterScene(TitleCardScene, () => { ExampleCampaign.Music("Title Card"); Creator(StageType.TitleCard); });
        SceneManager.RegisterScene(OfficeScene, () => Creator(StageType.Gameplay));
        SceneManager.RegisterScene(DialogScene, () => { ExampleStoryJobs.BuildDialogScene(); ExampleCampaign.Music("Dialog"); Creator(StageType.Dialog); });
    }

    /// <summary>The title's music: no stage load starts it, so a MusicStarter plays the title's track as the scene starts.</summary>
    static void TitleMusic()
    {
        var music = ExampleCampaign.Music("Title");
        music.gameObject.AddComponent<Wizards.Music.MusicStarter>().track = music.track;
    }

    /// <summary>The EssentialsCreator every scene holds.</summary>
    public static void Creator(StageType type)
    {
        var creator = new GameObject("EssentialsCreator").AddComponent<EssentialsCreator>();
        creator.essentialsPrefab = Essentials;
        creator.permanentEssentialsPrefab = PermanentEssentials;
        creator.stageType = type;
    }
}
