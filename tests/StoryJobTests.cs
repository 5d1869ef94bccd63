using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Wizards;
using Wizards.Dialog;
using Wizards.LevelBuilding;
using Wizards.People;
using Wizards.SaveSystem;
using Wizards.UI;
using Xunit;

// J21 resume, J22 instructions, J23 tips and popups, J24 confidence goals, J25 ratings, J26 ink dialogue,
// J27 in-level speech: through the example scene, the "Example Story" mission and the Dialog stage.
public class StoryJobTests
{
    const string Story = "Example Story";

    /// <summary>Plays one level of the Example Story mission, reached from New Game through the campaign, up to the wizards' first turn.</summary>
    static void PlayStoryLevel(string file)
    {
        Game.PlayTo("Game_ExampleStory", file);
        Game.Run(() => Managers.Level != null && Managers.Level.currentFile.folder == Story && Lists.RealWizards.Count > 0 && Managers.Turn.IsWizardTurn(), 1500);
        Game.Frames(5);
        Game.Run(() => { if (Mode.GameSpeech()) Click(); return Mode.Game(); }, 900); // the level's opening speech, clicked through
    }

    static void Click()
    {
        Mouse.current.Press("leftButton");
        Game.Frames(1);
        Mouse.current.Release("leftButton");
        Game.Frames(1);
    }

    static string Saved(string file) => File.ReadAllText(Path.Combine(SaveManager.saveDirectory, file));

    [Fact]
    public void J21_QuittingMidLevelAndContinuingResumesTheLatestTurnState()
    {
        // Continue is offered once a stage is done: the second mission.
        Game.PlayTo("Game_MetaUnlocks");
        bool inFirstTurn() => Managers.Level?.currentFile.folder == "Meta Unlocks" && Lists.RealWizards.Count > 0 && Managers.Turn.IsWizardTurn();
        var seer = Lists.RealWizards.First(w => w.classSO.className == "Seer");
        seer.TakeDamage(2, seer.transform.position + Vector3.forward, Lists.Enemies[0]);
        Game.Frames(30);
        Managers.Save.SaveTurnState(); // as the start of the next wizard turn does
        Assert.True(Managers.Save.ShouldLoadPreviousTurnState());

        Game.QuitToTitle(); // mid-level
        Game.Continue();
        Game.Run(inFirstTurn, 1500);
        Assert.Equal(4, Lists.RealWizards.First(w => w.classSO.className == "Seer").currentHealth);
    }

    [Fact]
    public void J22_TheTutorialInstructionBlocksCommitUntilDoneThenTheObjectivesFollow()
    {
        PlayStoryLevel("01 Briefing");
        Assert.Equal("SaveSeer", Managers.Instructions.currentTutorialName);
        Assert.Contains("Save Zan", Managers.Instructions.CurrentInstruction.GetText());
        Assert.False(Managers.Instructions.AllowCommit());
        Assert.False(Managers.Instructions.LevelComplete());

        // One action each: the seer and then the witch punch the cop beside them (2 + 2 of its 3 health).
        var cop = Lists.Enemies.Single();
        foreach (var wizard in new[] { "Seer", "Witch" })
        {
            // Orders are taken once no one acts: the turn's clock, held while the opening speech spoke, runs out first.
            Game.Run(() => !Managers.Turn.GetUnitIsActing() && Managers.Turn.ReadyToReceiveWizardOrders(), 600);
            Game.Run(() => Managers.Control.GetSelectedWizard().classSO.className == wizard || Tab());
            Game.Keys(Key.Digit2);
            Assert.IsType<WitchPunch>(Managers.Control.GetSelectedWizard().SelectedAbility);
            Mouse.current.MoveTo(Managers.Camera.camera.WorldToScreenPoint(cop.gridPosition.AsVector3()));
            Game.Frames(2);
            Mouse.current.Press("rightButton");
            Game.Frames(1);
            Mouse.current.Release("rightButton");
            Game.Frames(2);
            Game.Run(() => !Managers.Turn.GetUnitIsActing() && Managers.Turn.ReadyToReceiveWizardOrders(), 600);
        }
        Assert.Contains(Object.FindObjectsOfType<LogItem>(true), item => item.textComponent.text == "Seer used Punch on Cop");
        // The tutorial step is done; the level's objectives (all enemies dealt with) follow, complete: the level is.
        Game.Run(() => Managers.Instructions.CurrentInstruction is Wizards.Instructions.LevelObjectiveInstruction && Managers.Instructions.LevelComplete(), 600);
        Assert.True(Managers.Instructions.AllowCommit());
        Assert.True(Managers.Turn.LevelIsComplete()); // End Turn now completes the level
        Game.Run(() => Managers.UI.commitButton.IsAvailable());
        Game.Keys(Key.Enter); // Done
        Game.Run(() => Managers.InGameMenu.levelEndPanel.advanceButton.IsAvailable(), 600);
        Assert.Empty(Game.Errors);
    }

    static bool Tab() { Game.Keys(Key.Tab); return false; }

    [Fact]
    public void J23_LevelTipsShowAndADismissedPopupIsRememberedInUnlockProgress()
    {
        PlayStoryLevel("01 Briefing");
        Assert.Equal(3, Managers.Tips.thisLevelTips.Count); // the default tip and the level's two
        Game.ClickAt(Managers.Tips.prevButton.transform.position); // refused at the first tip
        Assert.Equal(0, Managers.Tips.tipIndex);
        Game.ClickAt(Managers.Tips.nextButton);
        Assert.Equal("Punch the cop before he shoots.", Managers.Tips.text.text);

        // On to 02 Goals: its goals panel brings the tip box on the goals; a click closes it into its minimized button.
        Game.Skip();
        TutorialBox box = null;
        Game.Run(() => { if (Mode.GameSpeech()) Click(); return Mode.Game() && (box = Object.FindObjectsOfType<TutorialBox>().SingleOrDefault(b => b.tutorialID == "ConfidenceGoals")) != null; }, 1500);
        var at = new Vector3(-1, -1, -1);
        Game.Run(() => { bool still = box.transform.position == at; at = box.transform.position; return still; }); // slid in
        Game.ClickAt(box);
        Game.Run(() => !box.gameObject.activeSelf && box.minimizedBox.gameObject.activeSelf);
        Assert.Contains("tutorialID[] = ConfidenceGoals", Saved("UnlockProgress.txt"));

        // Dismissed for good: not shown again in the next scene, and kept by the saves that follow.
        Game.QuitToTitle();
        Game.Continue();
        Game.Run(() => { if (Mode.GameSpeech()) Click(); return Mode.Game() && Managers.Level?.currentFile.filename == "02 Goals" && Managers.UI.confidenceGoalPanel.gameObject.activeInHierarchy; }, 1500);
        Game.Frames(10);
        Assert.DoesNotContain(Object.FindObjectsOfType<TutorialBox>(), b => b.tutorialID == "ConfidenceGoals");
        Assert.Contains("tutorialID[] = ConfidenceGoals", Saved("UnlockProgress.txt"));
        Assert.Empty(Game.Errors);
    }

    [Fact]
    public void J24_CompletedGoalsGiveConfidencePointsOnceAndAreSaved()
    {
        PlayStoryLevel("02 Goals");
        var goals = Managers.Level.confidenceGoals.ToList();
        Assert.Equal(2, goals.Count);
        Game.WinLevel(); // the level end's results take the goals done
        var end = Managers.InGameMenu.levelEndPanel;
        Game.Run(() => end.IsActive && !end.running);
        Assert.Equal(2, Managers.ConfidencePoints.GetPoints(CharacterNames.NavySeer)); // both goals are the Seer's: clear by turn 3, finish at full health
        Assert.Throws<System.ArgumentOutOfRangeException>(() => Managers.ConfidencePoints.ProcessGoal(new AllWizardsFullHealthGoal())); // not this level's
        var saved = Saved("UnlockProgress.txt"); // recorded as done, so a replay gives no point again
        Assert.Contains("02 Goals|Official|ZanClearEnemiesByTurnGoal", saved);
        Assert.Contains("02 Goals|Official|AllWizardsFullHealthGoal", saved);
        Assert.Empty(Game.Errors);
    }

    /// <summary>Wins the loaded level and advances from its level end once shown: with consent given, the rating panel opens.</summary>
    static LevelRatingPanel RateLevel()
    {
        Game.WinLevel();
        var end = Managers.InGameMenu.levelEndPanel;
        Game.Run(() => end.IsActive && !end.running);
        Game.ClickAt(end.advanceButton);
        Game.Run(() => Object.FindObjectOfType<LevelRatingPanel>() != null);
        return Object.FindObjectOfType<LevelRatingPanel>();
    }

    /// <summary>The music rating that follows the level rating (the level names a track): skipped.</summary>
    static void SkipMusicRating() => Game.ClickAt(Object.FindObjectOfType<MusicRatingPanel>(true).skipRatingButton);

    [Fact]
    public void J25_ALevelRatingIsStoredInRatingsAndShownNextTime()
    {
        Game.Boot();
        Game.ClickAt(Object.FindObjectOfType<FirstLaunchMenuPanel>(true).playButton); // consent, on the first launch
        ExampleGame.NewGame();
        Game.Run(ExampleGame.InFirstTurn, 1500);
        var level = Managers.Level.currentFile.MetricName;
        var panel = RateLevel();
        Assert.False(panel.ratingNegativeButton.isSelected);
        Game.ClickAt(panel.ratingNegativeButton);
        Game.ClickAt(panel.GetComponentsInChildren<NamedCheckboxButton>().Single(c => c.fieldName == "long"));
        Game.ClickAt(panel.problemSubmitButton);
        Assert.Contains(level + " = -1|long", Saved("Ratings.txt"));
        SkipMusicRating();
        Game.Run(() => Managers.Level.currentFile.filename == "02 Office" && ExampleGame.InFirstTurn(), 1500);

        Game.Keys(Key.Escape); // to the title menu, and a new game: the same level again shows the stored rating
        Game.ClickAt(Managers.InGameMenu.mainPanel.menuButton);
        Game.Run(() => Managers.MainMenu != null && Managers.MainMenu.mainMenuLoaded);
        ExampleGame.NewGame();
        Game.Run(ExampleGame.InFirstTurn, 1500);
        panel = RateLevel();
        Assert.True(panel.ratingNegativeButton.isSelected);
        Game.ClickAt(panel.ratingNegativeButton);
        Assert.True(panel.GetComponentsInChildren<NamedCheckboxButton>().Single(c => c.fieldName == "long").isChecked);
        Game.ClickAt(panel.problemCancelButton);
        Game.ClickAt(panel.skipRatingButton);
        SkipMusicRating();
        Game.Run(() => Managers.Level.currentFile.filename == "02 Office" && ExampleGame.InFirstTurn(), 1500);
        Assert.Contains(level + " = -1|long", Saved("Ratings.txt"));
        Assert.Empty(Game.Errors);
    }

    [Fact]
    public void J26_TheDialogStagePlaysItsLinesAndTheChosenBranchAndSavesItsFlag()
    {
        Game.PlayTo("Dialog_Example");
        Game.Run(() => { Click(); return Object.FindObjectOfType<DialogChoiceButton>() != null; }, 600);
        Assert.Equal("Example Dialog", Managers.Conversation.lastDialogFile);
        var choice = Object.FindObjectsOfType<DialogChoiceButton>().Single(b => b.myText.text == "Let him go");
        Game.Run(() => choice.CanvasIsInteractible); // faded in
        Game.ClickAt(choice);
        Game.Run(() => { Click(); return Managers.Stage.IsStageCompleted("Dialog_Example"); }, 600);
        // The chosen branch's #livlives tag is kept as the sparedliv flag: in the next mission's checkpoint, and in the
        // progress saved once the next stage has been played and read back after a relaunch.
        Assert.Contains("savedFlag[] = sparedliv", File.ReadAllText(Directory.GetFiles(Game.SaveFolder, "*Game_MetaUnlocks*", SearchOption.AllDirectories).Single()));
        Game.Run(() => Managers.Level?.currentFile.folder == "Meta Unlocks" && Lists.RealWizards.Count > 0 && Managers.Turn.IsWizardTurn(), 1500);
        Game.Skip();
        Game.Run(() => Managers.Stage.IsStageCompleted("Game_MetaUnlocks"), 1500);
        Assert.Contains("savedFlag[] = sparedliv", Saved("Progress.txt"));
        Assert.True(Managers.Conversation.ProgressFlagSet("sparedliv"));
        Assert.DoesNotContain(Game.Errors, e => e.Contains("Conversation"));
        Host.Reset();
        ExampleGame.Boot(Path.Combine(System.AppContext.BaseDirectory, "StreamingAssets"), Game.SaveFolder);
        Game.Run(() => Managers.MainMenu != null && Managers.MainMenu.mainMenuLoaded);
        Assert.True(Managers.Conversation.ProgressFlagSet("sparedliv"));
    }

    [Fact]
    public void J27_TheLevelScriptMakesTheWizardsSpeakAndPlayResumesAfterTheLastLine()
    {
        Game.PlayTo("Game_ExampleStory");
        Game.Run(() => Mode.GameSpeech(), 900);
        Assert.Equal("TrainDoorSpeech", Managers.Speech.ScriptName);
        Game.Run(() => Managers.Speech.canvas != null && Managers.Speech.canvas.GetComponentsInChildren<GameSpeechBubble>().Any(b => b.HasText), 300);
        Game.Run(() => { Click(); return !Mode.GameSpeech(); }, 900);
        Assert.True(Mode.Game());
        Assert.Equal(1, Managers.Speech.currentScript.stage);
    }

    [Fact]
    public void StoredRatingsReadBackTheirProblemsTrimmedWithoutBlanks()
    {
        var rating = new LevelRatingData("-1| too long , ,confusing");
        Assert.Equal(-1, rating.rating);
        Assert.Equal(new[] { "confusing", "too long" }, rating.problems.OrderBy(p => p));
        Assert.Equal(rating.ToString(), new LevelRatingData(rating.ToString()).ToString());
    }
}
