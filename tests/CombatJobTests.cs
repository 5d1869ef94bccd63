using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Wizards.People;
using Xunit;
using Xunit.Abstractions;

public class CombatJobTests
{
    readonly ITestOutputHelper output;
    public CombatJobTests(ITestOutputHelper o) { output = o; }

    void W(string s) { output.WriteLine(s); System.IO.File.AppendAllText("/tmp/ct/log", s + "\n"); }
    void Dump(string tag)
    {
        W("== " + tag + ": " + ExampleGame.Status() + " frame " + Time.frameCount);
        foreach (var p in Lists.People) W(p.name + " " + p.gridPosition + " hp " + p.currentHealth + " ap " + p.actionPointsRemaining + " abilities " + string.Join(",", p.abilityInstanceList.Select(a => a.name)) + " pred " + p.predictedAbility + " target " + (p.predictedAbility as PredictedAbilitySO)?.plannedTarget);
        var t = Managers.Turn;
        W("anything " + t.AnythingToForesee() + " canForesee " + t.CanForesee() + " canCommit " + t.CanCommit() + " allow " + Managers.Instructions.AllowCommit() + " trans " + Managers.UI.turnButtonArea.Transitioning + " entered " + t.WizardsEnteredLevel() + " deployed " + t.AllWizardsAreDeployed() + " turns " + t.turnsCompleted + " count " + t.GetPredictedActionCount() + " gameOver " + t.gameOver);
        W("errors " + Game.Errors.Count + "\n" + string.Join("\n", Game.Errors.Distinct().Take(3)));
    }

    [Fact]
    public void Explore()
    {
        W("boot");
        Game.Boot();
        W("booted");
        ExampleGame.NewGame();
        W("new game");
        for (int i = 0; i < 1200 && !ExampleGame.InFirstTurn(); i++) { Game.Frames(1); if (i % 50 == 0) W(i + " " + ExampleGame.Status()); }
        Game.Frames(30);
        Dump("first turn");
        Keyboard.current.Press(Key.Enter); Game.Frames(1); Keyboard.current.Release(Key.Enter);
        Game.Frames(2);
        Dump("after enter");
        Game.Frames(120);
        Dump("later");
        Keyboard.current.Press(Key.Enter); Game.Frames(1); Keyboard.current.Release(Key.Enter);
        Game.Frames(2);
        Dump("after enter2");
        Game.Frames(300);
        Dump("later2");
    }
}
