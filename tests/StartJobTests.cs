/*
 * Starts the game from its boot entry point and checks what startup and a new game leave behind:
 * the manager singletons, the save folder and files, stored options and the current stage. Every
 * test calls Game.Boot itself, so none relies on another's state. The store-launch test boots with
 * the launch check failing and then runs frames so the game can react.
 */
using System.IO;
using Wizards.SaveSystem;
using Wizards.UI;
using Xunit;

// J1 boot, J3 new game: through the example scene the start builds.
public class StartJobTests
{
    [Fact]
    public void BootBringsUpTheManagersTheSaveFolderAndTheTitleMenu()
    {
        Game.Boot();
        Assert.NotNull(Managers.instance);
        Assert.NotNull(Managers.Save);
        Assert.NotNull(Managers.Level);
        Assert.NotNull(Managers.Camera);
        Assert.NotNull(Managers.DangerGrid);
        Assert.True(Directory.Exists(SaveManager.saveDirectory));
        // The save directory lies under the game's save folder.
        Assert.StartsWith(Game.SaveFolder, SaveManager.saveDirectory);
        Assert.True(Managers.MainMenu.mainMenuLoaded);
    }

    [Fact]
    public void OutsideSteamTheGameAsksToRestartThroughSteamAndQuits()
    {
        Game.Boot(launchedThroughSteamByOwner: false);
        // Frames are run so the launch check that follows boot has time to warn and ask to quit.
        ExampleGame.RunFrames(120);
        Assert.True(UnityEngine.Host.QuitRequested);
        Assert.Contains(Game.Warnings, w => w.Contains("Not started through Steam, needs to restart"));
        Assert.False(Managers.Steam.initialized);
    }

    [Fact]
    public void NewGameWipesProgressAndPlaysTheFirstStageUntilTheWizardsTurn()
    {
        Game.Boot();
        ExampleGame.NewGame(Difficulty.Mode.hard);
        // Runs frames until the example reports its first turn, with 600 frames as the budget.
        Game.Run(ExampleGame.InFirstTurn, 600);
        Assert.Equal("Example Mission", Managers.Level.currentFile.folder);
        Assert.True(File.Exists(SaveManager.progressFile));
        Assert.True(File.Exists(SaveManager.optionsFile));
        // The chosen mode has to reach both the local options file on disk and the live options
        // object.
        Assert.Contains("difficultyMode = hard", File.ReadAllText(SaveManager.localOptionsFile));
        Assert.Equal(Difficulty.Mode.hard, Managers.Options.difficultyMode);
        // The stage that starts is the first entry of the stage order.
        Assert.Equal(System.Linq.Enumerable.First(ExampleGame.StageList.stageOrder).stageID, Managers.Stage.currentStage.stageID);
    }

    [Fact]
    public void TheNextStageOfATypeIsOneNotYetCompleted()
    {
        // As a gameplay scene started on its own asks (StageManager's developer start): the first mission done, the dialog after it not.
        Game.Boot();
        // With Game_Example listed as completed, the next gameplay stage is Game_MetaUnlocks.
        Assert.Equal("Game_MetaUnlocks", ExampleGame.StageList.GetNextStage(new[] { "Game_Example" }, Wizards.Stages.StageType.Gameplay).stageID);
    }
}
