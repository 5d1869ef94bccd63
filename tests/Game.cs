using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Boots the example scene (the same code the start runs) in a fresh save folder, and records
/// the errors and exceptions the game logs.
/// </summary>
public static class Game
{
    public static string SaveFolder { get; private set; }
    public static readonly List<string> Errors = new List<string>(), Warnings = new List<string>();

    /// <summary>Boots as a copy launched through Steam by its owner (the stand-in's test switch), unless told otherwise.</summary>
    public static void Boot(bool launchedThroughSteamByOwner = true)
    {
        // Each boot is a new session of the game, which may initialise Steam once.
        typeof(Wizards.Steam.SteamManager).GetField("everInitialized", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
        Host.Reset();
        Steamworks.SteamApps.TestLaunchedByOwner = launchedThroughSteamByOwner;
        Errors.Clear();
        Warnings.Clear();
        Application.logMessageReceived += (message, stack, type) =>
        {
            if (type == LogType.Warning) Warnings.Add(message);
            if (type == LogType.Exception || type == LogType.Error) Errors.Add(type + ": " + message + "\n" + stack);
        };
        SaveFolder = Path.Combine(Path.GetTempPath(), "wizards-test-" + Guid.NewGuid().ToString("N"));
        ExampleGame.Boot(Path.Combine(AppContext.BaseDirectory, "StreamingAssets"), SaveFolder);
        if (launchedThroughSteamByOwner) Run(() => Managers.MainMenu != null && Managers.MainMenu.mainMenuLoaded);
    }

    /// <summary>Steps frames until the condition holds; fails the test if it never does.</summary>
    public static void Run(Func<bool> done, int maxFrames = 900)
    {
        if (!RunUntil(done, maxFrames))
            throw new Xunit.Sdk.XunitException("Not reached within " + maxFrames + " frames: " + ExampleGame.Status() + "\n" + string.Join("\n", Errors));
    }

    /// <summary>Steps frames until the condition holds or max frames pass; true if it holds.</summary>
    static bool RunUntil(Func<bool> done, int max)
    {
        for (int i = 0; i < max && !Host.QuitRequested; i++) { if (done()) return true; Host.Frame(); }
        return done();
    }

    public static void Frames(int n) => ExampleGame.RunFrames(n);

    /// <summary>Presses the keys together for a frame, then releases them.</summary>
    public static void Keys(params Key[] keys)
    {
        foreach (var k in keys) Keyboard.current.Press(k);
        Frames(1);
        foreach (var k in keys) Keyboard.current.Release(k);
        Frames(1);
    }
}
