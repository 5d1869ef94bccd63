// Starts the example: `dotnet run --project example -- [frames] [--trace] [--data <folder>] [--write-levels]`.
// Outside Steam (the Steam stand-in refuses the launch and licence checks unless a test says otherwise) the game
// itself asks to be restarted through Steam and quits, as a copy started outside the Steam client does.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        int frames = 600;
        bool trace = false, writeLevels = false;
        string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".wizards-example");
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--trace") trace = true;
            else if (args[i] == "--write-levels") writeLevels = true;
            else if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
            else if (int.TryParse(args[i], out var n)) frames = n;
            else { Console.Error.WriteLine("usage: Example [frames] [--trace] [--data <folder>] [--write-levels]"); return 2; }
        }
        // The shipped data is copied next to the program; --write-levels writes into the project's own copy.
        string streaming = writeLevels ? Path.Combine(FindProject(), "StreamingAssets") : Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        // A built game runs in its own folder, where SteamManager reads appver.txt.
        data = Path.GetFullPath(data);
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        Console.WriteLine("Example: data " + streaming + ", save folder " + data);
        if (trace) Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Exception) Console.Error.WriteLine(stack); };
        ExampleGame.Boot(streaming, data);
        if (writeLevels) { ExampleLevels.Write(); return 0; }
        int run = ExampleGame.RunFrames(frames);
        Console.WriteLine("Example: " + ExampleGame.Status());
        Console.WriteLine("Example: ran " + run + " frames" + (Host.QuitRequested ? ", quit requested" : ""));
        return Host.ExitCode;
    }

    static string FindProject()
    {
        for (var dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
        {
            if (File.Exists(Path.Combine(dir.FullName, "Example.csproj"))) return dir.FullName;
            if (File.Exists(Path.Combine(dir.FullName, "example", "Example.csproj"))) return Path.Combine(dir.FullName, "example");
        }
        throw new DirectoryNotFoundException("run --write-levels from the repository or example/ folder");
    }
}
