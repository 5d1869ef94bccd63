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

    /// <summary>Esc during play: the in-game menu's main panel.</summary>
    static MainMenuPanel PauseMenu()
    {
        Game.Keys(Key.Escape);
        Game.Run(() => Managers.InGameMenu.mainPanel.IsActive);
        return Managers.InGameMenu.mainPanel;
    }

    /// <summary>The level end's Advance, clicked at its place once the summary has shown.</summary>
    static void Advance()
    {
        var end = Managers.InGameMenu.levelEndPanel;
        Game.Run(() => end.IsActive && !end.running);
        Game.ClickAt(end.advanceButton);
    }

    /// <summary>Skips both levels of the example mission from the pause menu: the campaign moves to its dialog stage.</summary>
    static void SkipMission()
    {
        Game.ClickAt(PauseMenu().skipLevelButton);
        Game.Run(() => Level == "02 Office" && ExampleGame.InFirstTurn());
        Game.ClickAt(PauseMenu().skipLevelButton);
        Game.Run(() => Managers.Stage.currentStage?.stageID == "Dialog_Example" && Scene == ExampleGame.DialogScene && Mode.Dialogue());
    }

    /// <summary>Plays the example campaign to its end, skipping from the pause menu: the hub opens on the dreams it unlocked.</summary>
    static void FinishCampaign()
    {
        Game.PlayTo("SdMsn_3ProvingGroundsUnlock");
        Game.Run(() => Managers.MetaMenu != null && Managers.InGameMenu.MenuMode == MenuMode.dreamSelect && Managers.DreamsPanel.IsActive);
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
        Game.ClickAt(PlayPanel().playButton);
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
        Game.Keys(Key.Escape);
        Assert.True(Mode.Game());

        var wizard = Lists.RealWizards[0];
        Game.ClickAt(PauseMenu().restartButton);
        Game.Run(() => wizard == null && ExampleGame.InFirstTurn());
        Assert.Equal("01 Lobby", Level);
        Assert.True(Mode.Game());
    }

    [Fact]
    public void J4_FinishingEachLevelShowsTheLevelEndAndTheLastCompletesTheStage()
    {
        StartCampaign();
        Assert.True(Managers.Save.StageHasMissionCheckpointFile("Game_Example")); // the mission's start is a checkpoint
        Game.WinLevel();
        Advance();
        Game.Run(() => Level == "02 Office" && ExampleGame.InFirstTurn());
        Assert.DoesNotContain("completedStage", Progress);

        Game.WinLevel();
        Advance();
        Game.Run(() => Scene == ExampleGame.DialogScene);
        Assert.Contains("completedStage[] = Game_Example", Progress);
        Assert.Contains("currentStage = Dialog_Example", Progress);
    }

    // J4: from New Game, skipping each level and scene from the pause menu, leaving the hub by Next, playing the map
    // and the credits map and moving on from the credits, a player meets every stage of the list in its order.
    [Fact]
    public void J4_PlayingOnFromNewGameMeetsEveryStageOfTheList()
    {
        var met = Game.PlayTo("SdMsn_3ProvingGroundsUnlock");
        Assert.Equal(ExampleGame.StageList.stageOrder.Select(s => s.stageID), met);
        Assert.Equal(MenuMode.dreamSelect, Managers.InGameMenu.MenuMode);
        Assert.Contains("newSideMission[] = MissionProvingGrounds", Progress); // the end unlocks the dream
        Assert.Empty(Game.Errors);
    }

    static PlayPanel PlayPanel() => Game.PlayPanel();

    static bool SubSceneShown(string scene) => SceneManager.GetSceneByName(scene).GetRootGameObjects().All(r => r.activeSelf);

    // J6: in the hub, each tab and the tips button beside them (the pause menu) clicked with the mouse at its place
    // (Next at its place leaves each hub stage of Game.PlayTo).
    [Fact]
    public void J6_TheHubsTabsShowTheirSubScenesAndTheTipsButtonOpensThePauseMenu()
    {
        FinishCampaign();
        var hub = Managers.MetaMenu;
        Game.ClickAt(hub.perkButton);
        Assert.Equal(MenuMode.perks, Managers.InGameMenu.MenuMode);
        Assert.True(SubSceneShown(ExampleMenuJobs.PerksScene));
        Game.ClickAt(hub.outfitButton);
        Assert.Equal(MenuMode.outfits, Managers.InGameMenu.MenuMode);
        Assert.True(SubSceneShown(ExampleMenuJobs.OutfitScene));
        Assert.False(SubSceneShown(ExampleMenuJobs.PerksScene));
        Game.ClickAt(hub.chapterButton);
        Assert.Equal(MenuMode.chapterSelect, Managers.InGameMenu.MenuMode);

        Game.ClickAt(UnityEngine.Object.FindObjectOfType<ObjectiveHintButton>());
        Game.Run(() => Managers.InGameMenu.mainPanel.IsActive);
        Assert.True(Managers.Tips.panel.HasBorder); // the tips highlighted
        Game.ClickAt(Managers.InGameMenu.mainPanel.menuButton);
        Game.Run(() => Managers.MainMenu != null && Managers.MainMenu.mainMenuLoaded);
        Assert.Empty(Game.Errors);
    }

    [Fact]
    public void J7_AChapterReplaysAsAFlashbackWithoutLosingProgress()
    {
        FinishCampaign();
        Assert.True(Managers.Stage.LastStageCompleted);
        Game.ClickAt(Managers.MetaMenu.chapterButton);
        Game.Run(() => Managers.InGameMenu.chapterSelectPanel.IsActive);

        var chapters = Managers.InGameMenu.chapterSelectPanel;
        Game.ClickPolaroid(chapters.chapterLines[0].polaroids.Single(p => p.myStage?.stageID == "Game_Example"));
        Game.ClickAt(chapters.missionLevelsPopup.playAllButton);
        Game.Run(() => Managers.InGameMenu.MenuMode == MenuMode.missionCharacterSelect && Level == "01 Lobby");
        Game.ClickAt(Managers.InGameMenu.GetComponentInChildren<MissionCharacterSelectPanel>(true).StartButton);
        Game.Run(ExampleGame.InFirstTurn);
        Assert.Equal(LevelManager.ReturnMode.FlashbackMission, Managers.Level.returnMode);
        Assert.Contains("completedStage[] = Game_Example", Progress);
        Assert.Contains("completedStage[] = Dialog_Example", Progress);
    }

    // J7: a single level, picked by its line on the chapter's card, replays alone.
    [Fact]
    public void ALevelLineOnTheChapterCardReplaysThatLevelAlone()
    {
        FinishCampaign();
        Game.ClickAt(Managers.MetaMenu.chapterButton);
        var chapters = Managers.InGameMenu.chapterSelectPanel;
        Game.Run(() => chapters.IsActive);
        Game.ClickPolaroid(chapters.chapterLines[0].polaroids.Single(p => p.myStage?.stageID == "Game_Example"));
        var line = chapters.missionLevelsPopup.GetComponentsInChildren<ChapterSelectLevelLine>()[1]; // 02 Office's, below 01 Lobby's
        Game.ClickAt(line.playLevelButton);
        Game.Run(() => Managers.InGameMenu.MenuMode == MenuMode.missionCharacterSelect);
        Game.ClickAt(Managers.InGameMenu.GetComponentInChildren<MissionCharacterSelectPanel>(true).StartButton);
        Game.Run(() => Managers.Turn.IsWizardTurn() && Lists.RealWizards.Count > 0 && Level == "02 Office");
        Assert.Equal(LevelManager.ReturnMode.FlashbackLevel, Managers.Level.returnMode);
        Assert.Contains("completedStage[] = Game_ExampleStory", Progress); // the campaign stays done
    }

    [Fact]
    public void J8_AnUnlockedDreamPlaysWithTheChosenSquad()
    {
        FinishCampaign();
        Assert.Equal(1, Managers.Progress.GetNewMissionCount());
        var polaroid = Managers.DreamsPanel.provingGroundsLine.polaroids.Single();
        Assert.Equal(ExampleMenuJobs.Dream, polaroid.myDreamMission.folder);
        var close = Managers.DreamsPanel.closeLevelCardButton;
        Game.ClickAt(close.transform.position); // no card open: its close button is not there
        Game.ClickPolaroid(polaroid);
        Game.ClickAt(close);
        Game.Run(() => Managers.DreamsPanel.Interactive); // the card closed
        Game.ClickPolaroid(polaroid);
        Game.ClickAt(Managers.DreamsPanel.missionLevelsPopup.playAllButton);
        Game.Run(() => Managers.InGameMenu.MenuMode == MenuMode.missionCharacterSelect);

        // Slot 1's other character, then Start, each clicked at its place.
        var squad = Managers.InGameMenu.GetComponentInChildren<MissionCharacterSelectPanel>(true);
        Game.Run(() => squad.IsActive);
        var slot = squad.GetComponentsInChildren<MissionCharacterSelectSlot>()[0];
        var characters = Managers.Characters.UnlockedCharacterList.ToList();
        var other = characters.First(c => c != slot.selectedCharacter);
        Game.ClickAt(slot.GetComponentsInChildren<MissionCharacterSelectButton>()[characters.IndexOf(other)]);
        Assert.Equal(other, slot.selectedCharacter);
        Game.ClickAt(squad.StartButton);
        Game.Run(() => Managers.Turn.IsWizardTurn() && Lists.RealWizards.Count > 0);
        Assert.Equal(ExampleMenuJobs.Dream, Managers.Level.currentFile.folder);
        Assert.Equal(LevelManager.ReturnMode.FlashbackMission, Managers.Level.returnMode);
        Assert.Equal(Managers.Level.currentFile.GetSaveDataString(), Managers.Level.replacementLevelName);
        Assert.All(Lists.RealWizards, w => Assert.Equal(other, w.classSO.character));
        Assert.Empty(Game.Errors);
    }

    [Fact]
    public void ContinueIsOfferedOnlyWithProgressAndAfterTheCampaignOpensTheChapters()
    {
        Game.Boot();
        var play = PlayPanel();
        Game.Frames(2);
        Assert.False(play.playButton.gameObject.activeSelf);

        FinishCampaign();
        Reboot();
        Game.ClickAt(PlayPanel().playButton);
        Game.Run(() => Managers.MetaMenu != null && Managers.InGameMenu.MenuMode == MenuMode.chapterSelect);
        Assert.Null(Managers.Stage.currentStage);
    }

    [Fact]
    public void PauseMenuOffersWhatTheStageAllowsAndMenuReturnsToTheTitle()
    {
        StartCampaign();
        var menu = PauseMenu();
        Assert.True(menu.restartButton.gameObject.activeSelf);
        Assert.Equal("Skip Level", menu.skipLevelButton.myText.text);
        Assert.False(menu.missionSelectButton.gameObject.activeSelf);
        Game.Keys(Key.Escape);

        SkipMission();
        menu = PauseMenu();
        Assert.Equal("Restart Scene", menu.restartButton.myText.text);
        Assert.Equal("Skip Scene", menu.skipLevelButton.myText.text);

        Game.ClickAt(menu.menuButton);
        Game.Run(() => Managers.MainMenu != null && Managers.MainMenu.mainMenuLoaded);
        Assert.Equal(ExampleGame.MainMenuScene, Scene);
        Assert.Equal(MenuMode.main, Managers.MainMenu.MenuMode);
    }

    [Fact]
    public void QuitFromTheTitleOrThePauseMenuEndsTheGame()
    {
        Game.Boot();
        if (MenuHelper.GetMode() == MenuMode.privacyFirstLaunch)
            Game.ClickAt(UnityEngine.Object.FindObjectOfType<FirstLaunchMenuPanel>(true).playButton);
        Game.ClickAt(Managers.MainMenu.quitButton);
        Assert.True(Host.QuitRequested);

        StartCampaign();
        Assert.False(Host.QuitRequested);
        Game.ClickAt(PauseMenu().quitButton);
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void ReplayingAChapterFromTheTitleRewindsProgressToItsCheckpoint()
    {
        FinishCampaign();
        Reboot();
        Game.ClickAt(PlayPanel().missionSelectButton);
        Game.Run(() => Managers.InGameMenu.chapterSelectPanel.IsActive && Managers.InGameMenu.chapterSelectPanel.NewGameChapterSelect);
        var chapters = Managers.InGameMenu.chapterSelectPanel;
        var polaroid = chapters.chapterLines[0].polaroids.Single(p => p.myStage?.stageID == "Game_TacticsExamples");
        Assert.True(polaroid.isCompleted); // its mission checkpoint is taken

        Game.ClickPolaroid(polaroid);
        Game.ClickAt(chapters.confirmOverwriteButton);
        Game.Run(() => Managers.Turn != null && Managers.Turn.IsWizardTurn() && Lists.RealWizards.Count > 0);
        Assert.Equal("Game_TacticsExamples", Managers.Stage.currentStage.stageID);
        Assert.Equal(LevelManager.ReturnMode.Campaign, Managers.Level.returnMode);
        Assert.Contains("completedStage[] = Game_MetaUnlocks", Progress);
        Assert.DoesNotContain("completedStage[] = Game_TacticsExamples", Progress);
        Assert.Empty(Game.Errors);
    }
}
