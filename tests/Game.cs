using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Wizards.Stages;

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

    /// <summary>Moves the mouse onto a point of the screen and clicks there.</summary>
    public static void ClickAt(Vector3 at)
    {
        Mouse.current.MoveTo(at);
        Frames(2);
        Mouse.current.Press("leftButton");
        Frames(1);
        Mouse.current.Release("leftButton");
        Frames(1);
    }

    /// <summary>Clicks a button with the mouse at its place once the game shows it.</summary>
    public static void ClickAt(Button button)
    {
        Run(() => button.IsAvailable());
        ClickAt(button.transform.position);
    }

    /// <summary>Clicks a mission polaroid of the chapter select or the dreams once it is shown and takes clicks.</summary>
    public static void ClickPolaroid(MissionPolaroid polaroid)
    {
        Run(() => polaroid.Interactive && polaroid.myChapter.finishedDisplaying && !Managers.Fade.FadeIsInProgress());
        ClickAt(polaroid.transform.position);
    }

    /// <summary>
    /// A new game played on as a player does, up to the stage with this ID (and this level of it) once it is ready to
    /// play: each level and dialog scene skipped from the pause menu, the hub left by its Next tab, the map's clues
    /// connected, the credits map's first choice made and the credits moved on from. atTitle runs on the title menu
    /// first. Returns the stages met.
    /// </summary>
    public static List<string> PlayTo(string stageID, string level = null, Action atTitle = null)
    {
        Boot();
        atTitle?.Invoke();
        ExampleGame.NewGame();
        var met = new List<string>();
        while (true)
        {
            Run(StageReady, 3000);
            var stage = Managers.Stage.currentStage;
            if (met.LastOrDefault() != stage.stageID) met.Add(stage.stageID);
            if (stage.stageID == stageID && (level == null || Managers.Level.currentFile.filename == level)) return met;
            PlayOn(stage);
        }
    }

    /// <summary>The level won as a player finishes it: its enemies knocked out (the objective of the example's levels), then Done (Enter).</summary>
    public static void WinLevel()
    {
        foreach (var enemy in Lists.Enemies.ToList()) enemy.TakeDamage(99, enemy.transform.position, Lists.RealWizards[0]);
        Run(() => Managers.Turn.LevelIsComplete() && Managers.UI.commitButton.IsAvailable());
        Keys(Key.Enter);
    }

    /// <summary>The pause menu, then its Skip button (a level or a dialog scene).</summary>
    public static void Skip()
    {
        Keys(Key.Escape);
        Run(() => Managers.InGameMenu.mainPanel.IsActive);
        ClickAt(Managers.InGameMenu.mainPanel.skipLevelButton);
    }

    /// <summary>The pause menu's Menu button: back to the title menu.</summary>
    public static void QuitToTitle()
    {
        Keys(Key.Escape);
        Run(() => Managers.InGameMenu.mainPanel.IsActive);
        ClickAt(Managers.InGameMenu.mainPanel.menuButton);
        Run(() => Managers.MainMenu != null && Managers.MainMenu.mainMenuLoaded);
    }

    /// <summary>The title menu's Play panel (past the first-launch privacy screen).</summary>
    public static Wizards.UI.PlayPanel PlayPanel()
    {
        if (Wizards.UI.MenuHelper.GetMode() == Wizards.UI.MenuMode.privacyFirstLaunch)
            ClickAt(UnityEngine.Object.FindObjectOfType<Wizards.UI.FirstLaunchMenuPanel>(true).playButton);
        ClickAt(UnityEngine.Object.FindObjectsOfType<Wizards.UI.MainMenuButton>().First(b => b.name == "Play"));
        return UnityEngine.Object.FindObjectOfType<Wizards.UI.PlayPanel>(true);
    }

    /// <summary>The title menu's Continue (past the first-launch privacy screen, then Play).</summary>
    public static void Continue() => ClickAt(PlayPanel().playButton);

    /// <summary>True once the current stage has loaded and waits for the player.</summary>
    static bool StageReady()
    {
        var stage = Managers.Stage?.currentStage;
        if (stage == null || Managers.Fade == null) return false;
        switch (stage.Type)
        {
            case StageType.Gameplay:
            case StageType.Generated:
                return Managers.Turn != null && Managers.Level != null && Lists.RealWizards.Count > 0 && Managers.Turn.IsWizardTurn()
                    && Managers.Stage.loadedStageType == StageType.Gameplay
                    && (stage.Type == StageType.Generated || Managers.Level.currentFile.folder == stage.StageData);
            case StageType.Dialog: return SceneManager.GetActiveScene().name == ExampleGame.DialogScene && Mode.Dialogue();
            case StageType.MapCredits: return Managers.Map?.stageScript != null && SceneManager.GetActiveScene().name == ExampleCampaign.CreditsMapScene;
            case StageType.Scene: return UnityEngine.Object.FindObjectOfType<CreditsScroller>() != null;
            case StageType.Map: return Managers.MetaMenu != null && Managers.Map?.stageScript != null && Managers.Stage.loadedStageType == StageType.Map;
            default: return Managers.MetaMenu != null && Managers.Stage.loadedStageType == stage.Type;
        }
    }

    /// <summary>What a player does to finish the stage: skip it, leave the hub, play the map or the credits map, move on from the credits.</summary>
    static void PlayOn(LoadableStage stage)
    {
        var level = Managers.Level?.currentFile;
        switch (stage.Type)
        {
            case StageType.Gameplay:
            case StageType.Generated:
            case StageType.Dialog:
                Skip();
                Run(() => Managers.Stage.currentStage != stage || Managers.Level?.currentFile != level && Managers.Level?.currentFile.filename != null, 1500);
                return;
            case StageType.Perks:
                SpendPerkPoints();
                break;
            case StageType.Map:
                PlayMap();
                break;
            case StageType.MapCredits:
                PlayCreditsMap("AdviseInKalan");
                Run(() => Managers.Stage.currentStage != stage, 1500);
                return;
            case StageType.Scene:
                ClickAt(UnityEngine.Object.FindObjectOfType<CreditsScroller>().moveOnButton);
                Run(() => Managers.Stage.currentStage != stage, 1500);
                return;
        }
        ClickAt(Managers.MetaMenu.nextStageButton);
        Run(() => Managers.Stage.currentStage != stage, 1500);
    }

    /// <summary>
    /// The Perks stage's points spent by the perks panel's buttons: each character with points picked by her button,
    /// the first open perk of her ability rows bought until none is left, then Commit (the hub's Next unlocks once no
    /// point is left).
    /// </summary>
    public static void SpendPerkPoints()
    {
        var perks = Managers.Perks;
        var panel = Managers.InGameMenu.perksPanel;
        Run(() => panel.IsActive && panel.selectedCharacter != Wizards.People.CharacterNames.None);
        foreach (var character in panel.characterButtonPanel.GetComponentsInChildren<IPerkCharacterButton>().Select(b => b.character).ToList())
        {
            if (perks.GetPerkPoints(character) <= 0) continue;
            PointAndClick((Component)panel.characterButtonPanel.GetComponentsInChildren<IPerkCharacterButton>().Single(b => b.character == character));
            Frames(1); // the rows shown before go at the frame's end
            while (perks.GetPerkPoints(character) > 0)
                PointAndClick(panel.perksByAbilityList.GetComponentsInChildren<PerkPurchaseButton>()
                    .First(b => b.perk != null && !perks.IsAcquired(b.perk) && Wizards.Perks.PurchasablePerkTools.PrereqsFulfilled(b.perk, false)));
        }
        ClickAt(panel.perkCommitButton);
    }

    /// <summary>The button of a perk in an open perks panel.</summary>
    public static PerkPurchaseButton PerkButton(Wizards.UI.AbstractPerksPanel panel, Wizards.Perks.CharacterPerk perk)
        => panel.perksByAbilityList.GetComponentsInChildren<PerkPurchaseButton>().Single(b => b.perk == perk);

    /// <summary>Points the mouse at a button, clicks it with the mouse button given, and moves the pointer off the menus.</summary>
    public static void PointAndClick(Component button, string mouseButton = "leftButton")
    {
        Frames(1); // laid out
        Mouse.current.MoveTo(button.transform.position);
        Frames(2);
        Mouse.current.Press(mouseButton);
        Frames(1);
        Mouse.current.Release(mouseButton);
        Mouse.current.MoveTo(new Vector2(Screen.width / 2, Screen.height / 2));
        Frames(2);
    }

    static MapItem Card(string name) => Managers.Map.FindMapItemByName(name);
    public static bool Shown(params string[] cards) => !Managers.Map.zoomRunning && cards.All(c => Card(c).gameObject.activeInHierarchy);

    /// <summary>The example's map (MapStageWitch1): each card's string dragged onto its card, until the stage completes.</summary>
    public static void PlayMap()
    {
        Run(() => Shown("Witch", "Seer"));
        Connect("Witch", "Seer");
        Run(() => Shown("Liv", "Rushwater"));
        Connect("Seer", "Liv");
        Connect("Liv", "Rushwater");
        Run(() => Shown("Necro", "Reactor"));
        Connect("Liv", "Necro");
        Connect("Reactor", "Liv");
        Run(() => Managers.Stage.IsStageCompleted(Managers.Stage.currentStage));
    }

    /// <summary>The credits map (MapCredits3): each new card read (clicked, then zoomed out), the Seer's string dragged to choice, then Done.</summary>
    public static void PlayCreditsMap(string choice)
    {
        foreach (var card in new[] { "RetireToLiboli", "AdviseInKalan" })
        {
            Run(() => Shown(card), 900);
            Mouse.current.MoveTo(Card(card).transform.position);
            Frames(2);
            Mouse.current.Press("leftButton");
            Frames(2);
            Mouse.current.Release("leftButton");
            Run(() => Card(card).detailsRead && !Managers.Map.zoomRunning);
            ClickAt(Managers.Map.zoomOutButton.GetComponent<Button>());
            Run(() => !Managers.Map.zoomRunning && !Managers.Map.detailsView);
        }
        Run(() => Card("Seer").currentConnections.Any(c => c.correctDestinationName == choice) && !Managers.Map.zoomRunning);
        Connect("Seer", choice);
        // The seer's answer and the closing words: each bubble's OK once it shows.
        Run(() =>
        {
            foreach (var bubble in new[] { Managers.Map.seerBubble, Managers.Map.customBubble })
                if (!bubble.IsHidden() && bubble.okButton.activeInHierarchy && !Managers.Map.doneButton.activeInHierarchy) ClickAt(bubble.okButton.transform.position);
            return Managers.Map.doneButton.activeInHierarchy;
        }, 1200);
        // Done by the mouse: the click lands in a frame, as the game saves the choices before the next stage's scene comes.
        ClickAt(Managers.Map.doneButton.transform.position);
    }

    /// <summary>Drags the label of from's string meant for to with the mouse, and drops it on a card (to's by default).</summary>
    public static MapConnection Connect(string from, string to, string onto = null)
    {
        var connection = Card(from).currentConnections.First(c => c.correctDestinationName == to);
        Vector3 start = connection.label.transform.position, end = Card(onto ?? to).transform.position;
        Mouse.current.MoveTo(start);
        Frames(2);
        Mouse.current.Press("leftButton");
        for (int i = 1; i <= 4; i++) { Frames(1); Mouse.current.MoveTo(Vector3.Lerp(start, end, i / 4f)); }
        Frames(2);
        Mouse.current.Release("leftButton");
        Frames(2);
        return connection;
    }
}
