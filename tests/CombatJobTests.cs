using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Wizards.People;
using Wizards.SaveSystem;
using Xunit;

// J12 foresee and end turn, J16 finish a level (won in the campaign's first level, lost in the Standoff), J18 enemy
// plans, J19 enemy turn with reinforcements, and an overwatch shot and a reaction shot in the wizard turn, J20 rewind:
// in the "Combat Drills" levels, driven by the stand-in keyboard and mouse.
public class CombatJobTests
{
    static Wizard witch, seer;
    static Enemy gunman;

    /// <summary>Plays a Combat Drills level, reached from New Game through the campaign, up to its first wizard turn.</summary>
    static void Play(string level, string mission = ExampleCombatJobs.Mission)
    {
        foreach (var button in new[] { "leftButton", "rightButton" }) Mouse.current.Release(button);
        Game.PlayTo("Game_" + mission.Replace(" ", ""), level); // the mission's stage
        Mouse.current.MoveTo(Vector2.zero); // off the level: no move preview under the pointer
        Game.Run(() => Managers.Turn != null && Lists.RealWizards.Count > 0 && WizardsReady(), 1200);
        witch = Lists.RealWizards.FirstOrDefault(w => w.classSO.className == "Witch");
        seer = Lists.RealWizards.FirstOrDefault(w => w.classSO.className == "Seer");
        gunman = Lists.Enemies.First();
    }

    static bool WizardsReady() => Managers.Turn.IsWizardTurn() && Managers.Turn.ReadyToReceiveWizardOrders() && !Managers.UI.turnButtonArea.Transitioning;

    /// <summary>Enter twice: End Turn, then its confirmation.</summary>
    static void EndTurn()
    {
        Game.Run(() => Managers.UI.commitButton.IsAvailable());
        Game.Keys(UnityEngine.InputSystem.Key.Enter);
        Game.Keys(UnityEngine.InputSystem.Key.Enter);
    }

    /// <summary>Right-click on a tile: the selected wizard uses its chosen ability (Move at first) there.</summary>
    static void RightClick(GridPosition at)
    {
        Mouse.current.MoveTo(Managers.Camera.camera.WorldToScreenPoint(at.AsVector3()));
        Game.Frames(2);
        Mouse.current.Press("rightButton");
        Game.Frames(1);
        Mouse.current.Release("rightButton");
    }

    static void MoveSeer(GridPosition to)
    {
        RightClick(to);
        Game.Run(() => seer.gridPosition == to && WizardsReady());
    }

    /// <summary>A left click on a wizard selects it.</summary>
    static void Select(Wizard wizard)
    {
        Game.ClickAt(Managers.Camera.camera.WorldToScreenPoint(wizard.gridPosition.AsVector3()));
        Game.Frames(1);
    }

    /// <summary>Holds the cursor over a tile (the selected wizard's Move previews there), then takes it off the level.</summary>
    static void Hover(GridPosition at, System.Action held = null)
    {
        Mouse.current.MoveTo(Managers.Camera.camera.WorldToScreenPoint(at.AsVector3()));
        Game.Frames(30);
        held?.Invoke();
        Mouse.current.MoveTo(Vector2.zero);
        Game.Frames(30);
    }

    [Fact]
    public void J12_ForeseeFiresThePlannedShotAndConfirmingEndsTheTurnThroughTheEnemyTurn()
    {
        Play("01 Standoff");
        Assert.True(Managers.Turn.CanForesee());
        Assert.Equal("End Turn", Managers.UI.commitButton.myText.text);

        Game.Keys(UnityEngine.InputSystem.Key.Enter);
        Assert.Equal(TurnManager.States.predictedActions, Managers.Turn.state);
        Game.Run(() => Managers.Turn.ActionsForeseen());
        Assert.Equal(5, witch.currentHealth); // the gunman's tracking shot
        Assert.Equal(5f / 6, witch.myHealthUI.healthFill.fillAmount, 3); // its bar shows the shot dealt, not once more to come
        Assert.True(File.Exists(SaveManager.saveDirectory + "Move state 0.gsf"));

        EndTurn();
        Assert.Equal(TurnManager.States.unpredictedEnemyTurn, Managers.Turn.state);
        Game.Run(() => Managers.Turn.turnsCompleted == 1 && WizardsReady());
        Assert.True(File.Exists(SaveManager.saveDirectory + "Turn state 1.gsf"));

        // The second turn: the same one action to foresee, then End Turn again.
        Assert.Equal(1, Managers.Turn.GetPredictedActionCount());
        Game.Keys(UnityEngine.InputSystem.Key.Enter);
        Game.Run(() => Managers.Turn.ActionsForeseen());
        EndTurn();
        Game.Run(() => Managers.Turn.turnsCompleted == 2 && WizardsReady());
        Assert.Empty(Game.Errors);
    }

    [Fact]
    public void J18_TheEnemyPlansItsShotAtAWizardAndCountsAsAnActionToForesee()
    {
        Play("01 Standoff");
        var shot = Assert.IsType<PredictedShootWizard>(gunman.predictedAbility);
        Assert.Same(witch, shot.plannedTarget);
        Assert.Equal(5f / 6, witch.myHealthUI.healthFill.fillAmount, 3); // the witch's bar shows the planned shot's damage
        Assert.True(gunman.WillDoSomethingOnPredictedTurn());
        Assert.Contains(gunman, Managers.Turn.predictedActorsList);
        Assert.Equal(1, Managers.Turn.GetPredictedActionCount());
    }

    [Fact]
    public void J18_AfterAMoveHoverTheGunmansPlanIsBackAndForeseeFiresIt()
    {
        Play("01 Standoff");
        Select(witch); // the witch the gunman aims at steps back in its line
        RightClick(new GridPosition(3, 1));
        Game.Run(() => witch.gridPosition == new GridPosition(3, 1) && WizardsReady());
        Select(seer);
        Person Aimed() => Assert.IsType<PredictedShootWizard>(gunman.predictedAbility).plannedTarget;
        Hover(new GridPosition(3, 2), () => Assert.Same(seer, Aimed())); // the seer's Move previewed between them re-aims it at her
        Assert.Same(witch, Aimed()); // the hover over, it aims where the wizards stand
        Assert.True(Managers.Turn.CanForesee());
        Game.Keys(UnityEngine.InputSystem.Key.Enter);
        Game.Run(() => Managers.Turn.ActionsForeseen());
        Assert.Equal(5, witch.currentHealth);
        Assert.Equal(6, seer.currentHealth);
        Assert.Empty(Game.Errors);
    }

    [Fact]
    public void J20_RewindPutsTheWizardBackWhereItWasBeforeItsMove()
    {
        Play("01 Standoff");
        var from = seer.gridPosition;
        MoveSeer(new GridPosition(1, 3));
        Assert.Equal(1, Managers.Save.RewindCount);

        var rewind = Object.FindObjectOfType<RewindButton>();
        Game.Run(() => rewind.IsAvailable());
        Mouse.current.MoveTo(rewind.transform.position); // a click on the button in its place at the right
        Game.Frames(2);
        Mouse.current.Press("leftButton");
        Game.Frames(1);
        Mouse.current.Release("leftButton");
        Game.Run(() => Managers.Save.RewindCount == 0 && WizardsReady());
        seer = Lists.RealWizards.First(w => w.classSO.className == "Seer");
        Assert.Equal(from, seer.gridPosition);
        Assert.Equal(0, Managers.Save.RewindCount);
        Assert.False(File.Exists(SaveManager.saveDirectory + "Move state 0.gsf"));
        Assert.Empty(Game.Errors); // the rewind played its smear effect, which the game reports missing
    }

    [Fact]
    public void J16_CommittingWithTheObjectivesCompleteShowsTheLevelEndAndTheNextLevelLoads()
    {
        Game.Boot();
        ExampleGame.NewGame();
        Game.Run(ExampleGame.InFirstTurn, 1200);
        Assert.False(Managers.Turn.LevelIsComplete()); // its objective: knock out all enemies
        foreach (var enemy in Lists.Enemies.ToList()) enemy.TakeDamage(99, enemy.transform.position, Lists.RealWizards[0]);
        Game.Run(() => Managers.Turn.LevelIsComplete() && Managers.UI.commitButton.IsAvailable());
        Game.Frames(1);
        Assert.Equal("Done", Managers.UI.commitButton.myText.text);

        Game.Keys(UnityEngine.InputSystem.Key.Enter); // Done: no confirmation on a completed level
        var advance = Managers.InGameMenu.levelEndPanel.advanceButton;
        Game.Run(() => advance.IsAvailable() && !Managers.InGameMenu.levelEndPanel.running);
        Assert.True(File.Exists(SaveManager.saveDirectory + "EventLog.txt"));
        Game.ClickAt(advance);
        Game.Run(() => Managers.Level.currentFile.FileName.StartsWith("02 Office") && ExampleGame.InFirstTurn(), 1200);
        Assert.Contains("currentLevel = Example Mission|02 Office", File.ReadAllText(SaveManager.progressFile));
    }

    /// <summary>The Standoff's first turn foreseen and ended; every wizard downed in the enemy turn.</summary>
    static void DownAllWizardsInTheEnemyTurn()
    {
        Play("01 Standoff");
        Game.Keys(UnityEngine.InputSystem.Key.Enter);
        Game.Run(() => Managers.Turn.ActionsForeseen());
        EndTurn();
        foreach (var wizard in Lists.RealWizards) wizard.TakeDamage(99, gunman.transform.position, gunman);
    }

    [Fact]
    public void J16_AllWizardsDownInTheEnemyTurnIsGameOverAndRewindGoesBackToTheTurnStart()
    {
        DownAllWizardsInTheEnemyTurn();
        Game.Run(() => Managers.Turn.gameOver);
        Assert.Equal(0, Managers.Turn.turnsCompleted);

        Game.Keys(UnityEngine.InputSystem.Key.Backspace);
        Game.Run(() => !Managers.Turn.gameOver && WizardsReady());
        Assert.Equal(new[] { 6, 6 }, Lists.RealWizards.Select(w => w.currentHealth)); // the turn's start, before the shot
    }

    [Fact]
    public void J16_AfterAGameOverTheRestartButtonStartsTheLevelAgain()
    {
        DownAllWizardsInTheEnemyTurn();
        var restart = Object.FindObjectOfType<RestartButton>();
        Game.Run(() => Managers.Turn.gameOver && restart.IsAvailable());

        Game.ClickAt(restart);
        Game.Run(() => !Managers.Turn.gameOver && Lists.RealWizards.Count == 2 && WizardsReady(), 1200);
        Assert.Equal(new[] { 6, 6 }, Lists.RealWizards.Select(w => w.currentHealth));
        Assert.Equal(0, Managers.Turn.turnsCompleted);
        Assert.Empty(Game.Errors);
    }

    [Fact]
    public void J19_AfterCommitTheDoorSendsAReinforcementAndTheCopsShootInTheirTurn()
    {
        Play("01 Reinforcements", ExampleCombatJobs.DoorMission);
        var cop = gunman; // the level's one enemy
        EndTurn();
        Game.Run(() => Managers.Turn.turnsCompleted == 1 && WizardsReady());
        Assert.Equal(2, Lists.Enemies.Count);
        var reinforcement = Lists.Enemies.Single(e => e != cop);
        Assert.True(reinforcement.isReinforcement);
        Assert.True(Managers.Level.PositionIsInLevelBounds(reinforcement.gridPosition)); // in through the door
        Assert.Equal(10, seer.currentHealth + witch.currentHealth); // each cop shot a wizard in its sight
    }

    [Fact]
    public void J19_TheWatcherShootsTheWizardWhoCrossesItsLineInTheWizardTurn()
    {
        Play("02 Overwatch");
        MoveSeer(new GridPosition(15, 2)); // through (14,2), ahead of the watcher at (14,1)
        Assert.Equal(5, seer.currentHealth);
        Assert.Equal(TurnManager.States.wizardTurn, Managers.Turn.state);
    }

    [Fact]
    public void J19_HoveringAMoveOnTheWatchersLineShootsNobody()
    {
        Play("02 Overwatch");
        Hover(new GridPosition(14, 2));
        Assert.Equal(6, seer.currentHealth);
        Assert.True(WizardsReady());
        Assert.Empty(Game.Errors);
    }

    [Fact]
    public void J19_TheTwitcherShootsBackInTheWizardTurnWhenTheSeerItAimsAtPunchesIt()
    {
        Play("03 Twitch");
        var twitcher = gunman;
        Game.Keys(UnityEngine.InputSystem.Key.Digit2); // the punch
        Assert.IsType<WitchPunch>(seer.SelectedAbility);
        RightClick(twitcher.gridPosition);
        Game.Run(() => seer.currentHealth < 6 && WizardsReady());
        Assert.Equal(1, twitcher.currentHealth); // punched
        Assert.Equal(5, seer.currentHealth); // its reaction shot
        Assert.Equal(TurnManager.States.wizardTurn, Managers.Turn.state);
        Assert.Empty(Game.Errors);
    }

    [Fact]
    public void J19_TheTwitcherShootsTheSeerItAimsAtWhenSheMovesInItsAim()
    {
        Play("03 Twitch");
        MoveSeer(new GridPosition(21, 2));
        Game.Run(() => seer.currentHealth < 6 && WizardsReady());
        Assert.Equal(5, seer.currentHealth);
        Assert.Equal(TurnManager.States.wizardTurn, Managers.Turn.state);
        Assert.Empty(Game.Errors);
    }
}
