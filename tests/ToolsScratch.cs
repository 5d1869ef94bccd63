using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Wizards.SaveSystem;
using Wizards.UI;
using Wizards.People;
using Wizards.LevelBuilding;
using Xunit;
using Xunit.Abstractions;

public class ToolsScratch
{
    readonly ITestOutputHelper o;
    public ToolsScratch(ITestOutputHelper o) { this.o = o; }

    void Dump() { o.WriteLine(ExampleGame.Status()); foreach (var e in Game.Errors) o.WriteLine(e.Substring(0, Math.Min(e.Length, 1200))); }
    static void Boot()
    {
        typeof(Wizards.Steam.SteamManager).GetField("everInitialized", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
        Game.Boot();
    }
    static void Press(string label) { Console.WriteLine("PRESS " + label); GUI.PressButton(label); Game.Frames(2); Console.WriteLine("PRESSED " + label); }
    void Files() { foreach (var f in Directory.GetFiles(Game.SaveFolder, "*", SearchOption.AllDirectories)) o.WriteLine("  " + f.Substring(Game.SaveFolder.Length)); }

    [Fact]
    public void Editor()
    {
        Boot();
        try {
            UnityEngine.Object.FindObjectOfType<PlayPanel>(true).OnLevelEditorClick();
            Console.WriteLine("STEP click"); Game.Run(() => Managers.LevelEditor.on && Mode.LevelEditor());
            Console.WriteLine("STEP on"); Game.Frames(5);
            Console.WriteLine("STEP 5");o.WriteLine("file " + Managers.Level.currentFile + " valid " + Managers.Level.CurrentLevelIsValid());
            Press("New");
            o.WriteLine("after new file " + Managers.Level.currentFile.FullName);
            Press("Level Settings");
            GUI.TypeText("TextLevelName", "Roof Fight"); Game.Frames(2);
            Press("Level"); Press("Wall");
            Mouse.current.MoveTo(new Vector2(Screen.width / 2, Screen.height / 2)); Game.Frames(2);
            Mouse.current.Press("rightButton"); Game.Frames(1); Mouse.current.Release("rightButton"); Game.Frames(2);
            o.WriteLine("walls " + UnityEngine.Object.FindObjectsOfType<PlaceholderTile>().Length + " changed " + Managers.LevelEditor.anythingChanged);
            Press("Save");
            o.WriteLine("after save file " + Managers.Level.currentFile.FullName);
            Files();
        } finally { Dump(); }
    }

    [Fact]
    public void PlayFromEditor()
    {
        Boot();
        try {
            UnityEngine.Object.FindObjectOfType<PlayPanel>(true).OnLevelEditorClick();
            Game.Run(() => Managers.LevelEditor.on && Mode.LevelEditor());
            Game.Frames(5);
            Press("Play");
            Game.Run(() => Managers.Turn != null && Lists.RealWizards.Count > 0 && Managers.Turn.IsWizardTurn() && Mode.Game());
            o.WriteLine("return " + Managers.Level.returnMode + " file " + Managers.Level.currentFile);
        } finally { Dump(); }
    }

    [Fact]
    public void DevSkip()
    {
        Boot();
        try {
            ExampleGame.NewGame();
            Game.Run(ExampleGame.InFirstTurn, 1500);
            Keyboard.current.Press(Key.LeftCtrl); Keyboard.current.Press(Key.G); Game.Frames(2);
            Keyboard.current.Release(Key.G); Keyboard.current.Release(Key.LeftCtrl); Game.Frames(2);
            o.WriteLine("dev " + Managers.Debug.DeveloperMode());
            Keyboard.current.Press(Key.N); Game.Frames(2); Keyboard.current.Release(Key.N);
            Game.Frames(300);
            o.WriteLine("file " + Managers.Level.currentFile);
            Files();
        } finally { Dump(); }
    }

    [Fact]
    public void Consent()
    {
        Boot();
        try {
            o.WriteLine("mode " + Managers.MainMenu.MenuMode + " consent " + Managers.Analytics.DataCollectionEnabled);
            UnityEngine.Object.FindObjectOfType<FirstLaunchMenuPanel>(true).OnResumeClick();
            Game.Frames(30);
            o.WriteLine("mode " + Managers.MainMenu.MenuMode + " collecting " + Unity.Services.Analytics.AnalyticsService.Instance.collecting);
            Files();
            o.WriteLine(File.ReadAllText(Directory.GetFiles(Game.SaveFolder, "*ption*", SearchOption.AllDirectories).First()));
        } finally { Dump(); }
    }
}
