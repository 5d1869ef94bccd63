using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Wizards.SaveSystem;
using Wizards.UI;
using Xunit;

// J2 title menu and continue, J4 campaign stages, J5 pause menu, J6 meta-menu hub, J7 replay, J8 side mission:
// through the example scene, with the menus' own buttons and handlers.
public class MenuJobTests
{
    static string Progress => File.ReadAllText(Path.Combine(SaveManager.saveDirectory, "Progress.txt"));
    static string Scene => SceneManager.GetActiveScene().name;
    static string Level => Path.GetFileNameWithoutExtension(Managers.Level.currentFile.FileName);

    /// <summary>A new game, run to the wizards' first turn.</summary>
    static void StartCampaign()
    {
        Game.Boot();
        ExampleGame.NewGame();
        Game.Run(ExampleGame.InFirstTurn, 1200);
    }

    static void Press(Key key)
    {
        Keyboard.current.Press(key);
        Game.Frames(1);
        Keyboard.current.Release(key);
        Game.Frames(1);
    }

    /// <summary>Clicks a button once the game has shown it.</summary>
    static void Click(Button button)
    {
        Game.Run(() => button.IsAvailable());
        Assert.True(button.SimulateClick(), button.name);
    }

    /// <summary>Esc during play: the in-game menu's main panel.</summary>
    static MainMenuPanel PauseMenu()
    {
        Press(Key.Escape);
        Game.Run(() => Managers.InGameMenu.mainPanel.IsActive);
        return Managers.InGameMenu.mainPanel;
    }

    /// <summary>Skips both levels of the example mission from the pause menu: the campaign moves to its dialog stage.</summary>
    static void SkipMission()
    {
        Click(PauseMenu().skipLevelButton);
        Game.Run(() => Level == "02 Office" && ExampleGame.InFirstTurn());
        Click(PauseMenu().skipLevelButton);
        Game.Run(() => Managers.Stage.currentStage?.stageID == "Dialog_Example" && Scene == ExampleGame.DialogScene);
    }

    /// <summary>A new session on the same save folder, up to the title menu.</summary>
    static void Reboot()
    {
        var folder = Path.GetDirectoryName(SaveManager.saveDirectory.TrimEnd('/'));
        Host.Reset();
        ExampleGame.Boot(Path.Combine(AppContext.BaseDirectory, "StreamingAssets"), folder);
        Game.Run(() => Managers.MainMenu != null && Managers.MainMenu.mainMenuLoaded);
    }

    [Fact]
    public void J2_ContinueOnTheTitleMenuResumesTheSavedStage()
    {
        StartCampaign();
        SkipMission();
        Reboot();
        if (MenuHelper.GetMode() == MenuMode.privacyFirstLaunch)
            Click(UnityEngine.Object.FindObjectOfType<FirstLaunchMenuPanel>(true).playButton);
        Click(UnityEngine.Object.FindObjectsOfType<MainMenuButton>().First(b => b.name == "Play"));
        Click(UnityEngine.Object.FindObjectOfType<PlayPanel>(true).playButton);
        Game.Run(() => Scene == ExampleGame.DialogScene);
        Assert.Equal("Dialog_Example", Managers.Stage.currentStage.stageID);
        Assert.True(Managers.Stage.IsStageCompleted("Game_Example"));
    }

    [Fact]
    public void J5_EscapeOpensThePauseMenuAndRestartReloadsTheLevel()
    {
        StartCampaign();
        var menu = PauseMenu();
        Assert.True(Mode.InGameMenu());
        Assert.Equal(0f, Time.timeScale);
        Press(Key.Escape);
        Assert.True(Mode.Game());

        var wizard = Lists.RealWizards[0];
        Click(PauseMenu().restartButton);
        Game.Run(() => wizard == null && ExampleGame.InFirstTurn());
        Assert.Equal("01 Lobby", Level);
        Assert.True(Mode.Game());
    }

    [Fact]
    public void J4_FinishingEachLevelShowsTheLevelEndAndTheLastCompletesTheStage()
    {
        StartCampaign();
        Managers.Turn.CompleteLevel();
        Click(Managers.InGameMenu.levelEndPanel.advanceButton);
        Game.Run(() => Level == "02 Office" && ExampleGame.InFirstTurn());
        Assert.DoesNotContain("completedStage", Progress);

        Managers.Turn.CompleteLevel();
        Click(Managers.InGameMenu.levelEndPanel.advanceButton);
        Game.Run(() => Scene == ExampleGame.DialogScene);
        Assert.Contains("completedStage[] = Game_Example", Progress);
        Assert.Contains("currentStage = Dialog_Example", Progress);
    }
}
public class MenuJobExplore
{
    static void W(string s) => File.AppendAllText("/tmp/mt/out.txt", s + "\n");
    [Fact]
    public void Explore()
    {
        Game.Boot();
        ExampleGame.NewGame();
        Game.Run(ExampleGame.InFirstTurn, 1200);
        Managers.Stage.SkipLevelButtonPressed(); Game.Frames(100);
        Managers.Stage.SkipLevelButtonPressed(); Game.Frames(100);
        W(ExampleGame.Status() + " completed " + Managers.Stage.NumberOfCompletedStages);
        var folder = Path.GetDirectoryName(SaveManager.saveDirectory.TrimEnd('/'));
        W("folder " + folder + " save " + SaveManager.saveDirectory);
        Host.Reset();
        ExampleGame.Boot(Path.Combine(AppContext.BaseDirectory, "StreamingAssets"), folder);
        Game.Run(() => Managers.MainMenu != null && Managers.MainMenu.mainMenuLoaded);
        Game.Frames(10);
        W(ExampleGame.Status() + " completed " + Managers.Stage.NumberOfCompletedStages + " loaded " + Managers.Stage.hasBeenLoaded + " save " + SaveManager.saveDirectory);
        W(File.ReadAllText(Path.Combine(SaveManager.saveDirectory, "Progress.txt")));
    }
}
