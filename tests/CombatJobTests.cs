using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Wizards.People;
using Wizards.SaveSystem;
using Xunit;

// J12 foresee and end turn (through the enemy turn, J19), J18 enemy plans, J20 rewind: in the "Combat Drills"
// level, driven by the stand-in keyboard and mouse.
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

    [Fact]
    public void J12_ForeseeFiresThePlannedShotAndConfirmingEndsTheTurnThroughTheEnemyTurn()
    {
        Play("01 Standoff");
        Assert.True(Managers.Turn.CanForesee());

        Key(UnityEngine.InputSystem.Key.Enter);
        Assert.Equal(TurnManager.States.predictedActions, Managers.Turn.state);
        Game.Run(() => Managers.Turn.ActionsForeseen());
        Assert.Equal(5, witch.currentHealth); // the gunman's tracking shot
        Assert.True(File.Exists(SaveManager.saveDirectory + "Move state 0.gsf"));

        EndTurn();
        Assert.Equal(TurnManager.States.unpredictedEnemyTurn, Managers.Turn.state);
        Game.Run(() => Managers.Turn.turnsCompleted == 1 && WizardsReady());
        Assert.True(File.Exists(SaveManager.saveDirectory + "Turn state 1.gsf"));
    }

    [Fact]
    public void J18_TheEnemyPlansItsShotAtAWizardAndCountsAsAnActionToForesee()
    {
        Play("01 Standoff");
        var shot = Assert.IsType<PredictedShootWizard>(gunman.predictedAbility);
        Assert.Same(witch, shot.plannedTarget);
        Assert.True(gunman.WillDoSomethingOnPredictedTurn());
        Assert.Contains(gunman, Managers.Turn.predictedActorsList);
        Assert.Equal(1, Managers.Turn.GetPredictedActionCount());
    }

    [Fact]
    public void J20_RewindPutsTheWizardBackWhereItWasBeforeItsMove()
    {
        Play("01 Standoff");
        var from = seer.gridPosition;
        var to = new GridPosition(1, 3);
        Mouse.current.MoveTo(Managers.Camera.camera.WorldToScreenPoint(to.AsVector3()));
        Game.Frames(2);
        Mouse.current.Press("rightButton");
        Game.Frames(1);
        Mouse.current.Release("rightButton");
        Game.Run(() => seer.gridPosition == to && WizardsReady());
        Assert.Equal(1, Managers.Save.RewindCount);

        Key(UnityEngine.InputSystem.Key.Backspace);
        Game.Run(() => WizardsReady());
        seer = Lists.RealWizards.First(w => w.classSO.className == "Seer");
        Assert.Equal(from, seer.gridPosition);
        Assert.Equal(0, Managers.Save.RewindCount);
        Assert.False(File.Exists(SaveManager.saveDirectory + "Move state 0.gsf"));
    }
}
