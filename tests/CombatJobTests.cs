using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Wizards.People;
using Wizards.SaveSystem;
using Xunit;
using Xunit.Abstractions;

public class CombatJobTests
{
    readonly ITestOutputHelper output;
    public CombatJobTests(ITestOutputHelper o) { output = o; }

    void W(string s) { output.WriteLine(s); System.IO.File.AppendAllText("/tmp/ct/log", s + "\n"); }
    void Dump(string tag)
    {
        W("== " + tag + ": " + ExampleGame.Status() + " frame " + Time.frameCount + " mode " + Mode.mode);
        foreach (var p in Lists.People) W(p.name + " " + p.gridPosition + " hp " + p.currentHealth + " ap " + p.actionPointsRemaining + " abilities " + string.Join(",", p.abilityInstanceList.Select(a => a.name)) + " pred " + p.predictedAbility + " target " + (p.predictedAbility as PredictedAbilitySO)?.plannedTarget?.name + " all " + p.allegiance + " conds " + string.Join(",", p.conditions.Select(c => c.SaveName + c.count)) + " sel " + p.SelectedAbility);
        var t = Managers.Turn;
        W("anything " + t.AnythingToForesee() + " canForesee " + t.CanForesee() + " canCommit " + t.CanCommit() + " allow " + Managers.Instructions.AllowCommit() + " complete " + Managers.Instructions.LevelComplete() + " trans " + Managers.UI.turnButtonArea.Transitioning + " turns " + t.turnsCompleted + " count " + t.GetPredictedActionCount() + " gameOver " + t.gameOver + " rewinds " + Managers.Save.RewindCount);
        W("errors " + Game.Errors.Count + "\n" + string.Join("\n", Game.Errors.Select(e => string.Join(" | ", e.Split('\n').Take(3))).Distinct().Take(8)));
    }

    static void Play(string level)
    {
        foreach (var button in new[] { "leftButton", "rightButton" }) Mouse.current.Release(button);
        Game.Boot();
        Managers.Stage.LoadFlashbackLevel(new LevelFile(ExampleCombatJobs.Mission, level));
        Game.Run(() => Managers.Turn != null && Lists.RealWizards.Count > 0 && Managers.Turn.IsWizardTurn() && !Managers.UI.turnButtonArea.Transitioning, 1200);
        Game.Errors.Clear();
    }

    static void Key(Key key)
    {
        Keyboard.current.Press(key);
        Game.Frames(1);
        Keyboard.current.Release(key);
        Game.Frames(1);
    }

    [Fact]
    public void Explore()
    {
        System.IO.File.Delete("/tmp/ct/log");
        Play("01 Standoff");
        Dump("first turn");
        Key(UnityEngine.InputSystem.Key.Enter);
        Dump("after enter");
        Game.Frames(120);
        Dump("later");
        Key(UnityEngine.InputSystem.Key.Enter);
        Key(UnityEngine.InputSystem.Key.Enter);
        Dump("after enter2");
        Game.Frames(300);
        Dump("later2");
    }
}
