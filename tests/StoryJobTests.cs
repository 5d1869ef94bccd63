using System.IO;
using System.Linq;
using UnityEngine;
using Wizards.SaveSystem;
using Xunit;

public class StoryJobTests
{
    static void W(string s) => File.AppendAllText("/tmp/st/out.txt", s + "\n");
    static void Errs() => W("ERRORS:\n" + string.Join("\n", Game.Errors.Select(e => string.Join("\n", e.Split('\n').Take(4))).Distinct()));

    [Fact]
    public void E1Campaign()
    {
        W("=== E1");
        Game.Boot();
        ExampleGame.NewGame();
        Game.Run(ExampleGame.InFirstTurn, 1500);
        Game.Frames(10);
        W(ExampleGame.Status());
        W("files: " + string.Join(", ", Directory.GetFiles(SaveManager.saveDirectory).Select(Path.GetFileName)));
        var t0 = Directory.GetFiles(SaveManager.saveDirectory, "Turn state 0*").FirstOrDefault();
        if (t0 != null) W(string.Join("\n", File.ReadAllLines(t0).Take(14)));
        W("instr: " + string.Join(",", Managers.Instructions.instructionQueue.Select(i => i.GetType().Name)) + " tut=" + Managers.Instructions.currentTutorialName + " allow=" + Managers.Instructions.AllowCommit() + " complete=" + Managers.Instructions.LevelComplete());
        W("tips: " + Managers.Tips.thisLevelTips.Count);
        W("prevsession: " + Managers.Save.GetPreviousSessionLevel() + " should=" + Managers.Save.ShouldLoadPreviousTurnState());
        Errs();
    }

    [Fact]
    public void E2Story()
    {
        W("=== E2");
        Game.Boot();
        Managers.Stage.LoadMissionWithoutStage(new LevelFile("Example Story", ""));
        for (int i = 0; i < 400; i++)
        {
            Game.Frames(i < 100 ? 1 : 20); if (i > 100 && i % 10 != 0 && !Mode.GameSpeech()) continue;
            W(i + ": " + ExampleGame.Status() + " mode=" + Mode.mode + " script=" + Managers.Speech.ScriptName + " stage=" + Managers.Speech.currentScript?.stage + " canvas=" + (Managers.Speech.canvas != null) + " instr=" + string.Join(",", Managers.Instructions.instructionQueue.Select(x => x.GetType().Name)) + " tips=" + Managers.Tips.thisLevelTips.Count);
            if (Mode.GameSpeech()) { UnityEngine.InputSystem.Keyboard.current.Press(UnityEngine.InputSystem.Key.Space); Game.Frames(1); UnityEngine.InputSystem.Keyboard.current.Release(UnityEngine.InputSystem.Key.Space); }
        }
        Errs();
    }

    [Fact]
    public void E3Dialog()
    {
        W("=== E3");
        Game.Boot();
        W("booted");
        Managers.Stage.LoadStage(ExampleGame.StageList.GetStageByID("Dialog_Example"));
        W("loadstage");
        for (int i = 0; i < 60; i++)
        {
            Game.Frames(i < 40 ? 1 : 20);
            W(i + ": " + ExampleGame.Status() + " mode=" + Mode.mode + " canvas=" + (Managers.Conversation.canvas != null) + " completed=" + Managers.Conversation.completed);
        }
        Errs();
    }
}
