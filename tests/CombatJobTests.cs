using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Wizards.People;
using Wizards.SaveSystem;
using Xunit;

// J12 foresee and end turn, J15 conditions, J16 win/lose/restart, J17 wizard ability, J18 enemy plans,
// J19 enemy turn, J20 rewind: in the "Combat Drills" levels, driven by the stand-in keyboard and mouse.
public class CombatJobTests
{
    static Wizard witch, seer;
    static Enemy gunman;

    /// <summary>Plays a Combat Drills level from the title menu, as a flashback, up to its first wizard turn.</summary>
    static void Play(string level)
    {
        foreach (var button in new[] { "leftButton", "rightButton" }) Mouse.current.Release(button);
        Game.Boot();
        Managers.Stage.LoadFlashbackLevel(new LevelFile(ExampleCombatJobs.Mission, level));
        Game.Run(() => Managers.Turn != null && Lists.RealWizards.Count > 0 && WizardsReady(), 1200);
        witch = Lists.RealWizards.FirstOrDefault(w => w.classSO.className == "Witch");
        seer = Lists.RealWizards.FirstOrDefault(w => w.classSO.className == "Seer");
        gunman = Lists.Enemies.First();
    }

    static bool WizardsReady() => Managers.Turn.IsWizardTurn() && Managers.Turn.ReadyToReceiveWizardOrders() && !Managers.UI.turnButtonArea.Transitioning;

    static void Key(Key key)
    {
        Keyboard.current.Press(key);
        Game.Frames(1);
        Keyboard.current.Release(key);
        Game.Frames(1);
    }

    /// <summary>Enter twice: End Turn, then its confirmation.</summary>
    static void EndTurn()
    {
        Game.Run(() => Managers.UI.commitButton.IsAvailable());
        Key(UnityEngine.InputSystem.Key.Enter);
        Key(UnityEngine.InputSystem.Key.Enter);
    }

    /// <summary>The witch (Tab from the seer) aims her punch (key 2) at the tile and the order button is released there.</summary>
    static void WitchPunches(GridPosition at)
    {
        Key(UnityEngine.InputSystem.Key.Tab);
        Key(UnityEngine.InputSystem.Key.Digit2);
        Mouse.current.MoveTo(Managers.Camera.camera.WorldToScreenPoint(at.AsVector3()));
        Game.Frames(2);
        Mouse.current.Press("rightButton");
        Game.Frames(1);
        Mouse.current.Release("rightButton");
        Game.Run(() => WizardsReady(), 600);
    }

    [Fact]
    public void J12_ForeseeRunsThePlannedShotAndConfirmingEndsTheTurnThroughTheEnemyTurn()
    {
        Play("01 Standoff");
        Assert.True(Managers.Turn.CanForesee());

        Key(UnityEngine.InputSystem.Key.Enter);
        Assert.Equal(TurnManager.States.predictedActions, Managers.Turn.state);
        Game.Run(() => Managers.Turn.ActionsForeseen());
        Assert.Equal(5, witch.currentHealth);

        EndTurn();
        Assert.Equal(TurnManager.States.unpredictedEnemyTurn, Managers.Turn.state);
        Game.Run(() => Managers.Turn.turnsCompleted == 1 && WizardsReady());
        Assert.True(File.Exists(SaveManager.saveDirectory + "Turn state 1.gsf"));
    }

    [Fact]
    public void J18_TheEnemyPlansItsShotAtAWizardAndShowsItsLaserSight()
    {
        Play("01 Standoff");
        var shot = Assert.IsType<PredictedShootWizard>(gunman.predictedAbility);
        Assert.Same(witch, shot.plannedTarget);
        Assert.True(gunman.WillDoSomethingOnPredictedTurn());
        Assert.Contains(gunman, Managers.Turn.predictedActorsList);
        Assert.True(gunman.myArtPrefab.laserSight.enabled);
    }

    [Fact]
    public void J17_TheWitchPunchesTheGunmanPayingAnActionPoint()
    {
        Play("01 Standoff");
        int actionPoints = witch.actionPointsRemaining;
        WitchPunches(gunman.gridPosition);
        Assert.Equal(1, gunman.currentHealth);
        Assert.Equal(actionPoints - 1, witch.actionPointsRemaining);
    }

    [Fact]
    public void J15_AStunnedGunmanLosesItsPlanSkipsTheEnemyTurnAndRecoversAtItsEnd()
    {
        Play("01 Standoff");
        WitchPunches(gunman.gridPosition);
        Assert.True(gunman.conditions.HasCondition("Stunned"));
        Assert.False(gunman.IsAbleToAct());
        Assert.False(gunman.WillDoSomethingOnPredictedTurn());

        EndTurn();
        Game.Run(() => Managers.Turn.turnsCompleted == 1 && WizardsReady());
        Assert.Equal(6, witch.currentHealth);
        Assert.False(gunman.conditions.HasCondition("Stunned"));
    }

    [Fact]
    public void J19_InTheEnemyTurnTheCopShootsTheRecruitAndTheGameIsOver()
    {
        Play("02 Ambush");
        var recruit = Lists.RealWizards.Single();
        EndTurn();
        Game.Run(() => Managers.Turn.gameOver);
        Assert.False(recruit.Alive());
        Assert.True(Managers.Turn.AllWizardsAreDown());
    }

    [Fact]
    public void J16_RestartAfterAGameOverPlaysTheLevelAgain()
    {
        Play("02 Ambush");
        EndTurn();
        Game.Run(() => Managers.Turn.gameOver);
        var restart = Object.FindObjectOfType<RestartButton>();
        Game.Run(() => restart.IsAvailable());
        Assert.True(restart.SimulateClick());
        Game.Run(() => !Managers.Turn.gameOver && Lists.RealWizards.Count == 1 && Lists.RealWizards[0].Alive() && WizardsReady());
        Assert.Equal(0, Managers.Turn.turnsCompleted);
    }

    [Fact]
    public void J16_KnockingOutTheLastEnemyAndCommittingCompletesTheLevel()
    {
        Play("01 Standoff");
        WitchPunches(gunman.gridPosition);
        EndTurn();
        Game.Run(() => Managers.Turn.turnsCompleted == 1 && WizardsReady());
        WitchPunches(gunman.gridPosition);
        Assert.False(gunman.Alive());
        Assert.True(Managers.Turn.LevelIsComplete());

        Key(UnityEngine.InputSystem.Key.Enter);
        Game.Run(() => Mode.InGameMenu() || Mode.LevelTransition());
        Assert.True(File.Exists(SaveManager.saveDirectory + "EventLog.txt"));
        Assert.False(File.Exists(SaveManager.saveDirectory + "Turn state 0.gsf"));
    }

    [Fact]
    public void J20_RewindUndoesThePunch()
    {
        Play("01 Standoff");
        WitchPunches(gunman.gridPosition);
        Assert.Equal(1, Managers.Save.RewindCount);

        Key(UnityEngine.InputSystem.Key.Backspace);
        Game.Run(() => WizardsReady());
        gunman = Lists.Enemies.First();
        Assert.Equal(3, gunman.currentHealth);
        Assert.False(gunman.conditions.HasCondition("Stunned"));
        Assert.Equal(0, Managers.Save.RewindCount);
        Assert.False(File.Exists(SaveManager.saveDirectory + "Move state 0.gsf"));
    }

    [Fact]
    public void J20_AfterAGameOverRewindGoesBackToTheStartOfTheLastWizardTurn()
    {
        Play("02 Ambush");
        EndTurn();
        Game.Run(() => Managers.Turn.gameOver);

        Key(UnityEngine.InputSystem.Key.Backspace);
        Game.Run(() => !Managers.Turn.gameOver && WizardsReady());
        Assert.True(Lists.RealWizards.Single().Alive());
        Assert.Equal(TurnManager.States.wizardTurn, Managers.Turn.state);
    }
}
