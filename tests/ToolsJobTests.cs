using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Wizards.SaveSystem;
using Wizards.Steam;
using Wizards.UI;
using Xunit;

// J37-J47: the level editor, Steam workshop and achievements, analytics, feedback, logs, developer mode and music.
public class ToolsJobTests
{
    static void Boot() => Game.Boot();

    static void OpenEditor()
    {
        UnityEngine.Object.FindObjectOfType<PlayPanel>(true).OnLevelEditorClick();
        Game.Run(() => Managers.LevelEditor.on && Mode.LevelEditor());
        Game.Frames(2);
    }

    /// <summary>Clicks an IMGUI button of the editor.</summary>
    static void Press(string label) { GUI.PressButton(label); Game.Frames(2); }

    static void Type(string control, string text) { GUI.TypeText(control, text); Game.Frames(2); }

    static void FirstTurn()
    {
        ExampleGame.NewGame();
        Game.Run(ExampleGame.InFirstTurn, 1500);
    }

    static string SaveFile(string pattern) => Directory.GetFiles(Game.SaveFolder, pattern, SearchOption.AllDirectories).SingleOrDefault();

    // J37: from a new level, paint a wall, name the level and save: the file is renamed "N name" and reloaded.
    [Fact]
    public void EditorSavesAPaintedLevelUnderItsNumberAndName()
    {
        Boot();
        OpenEditor();
        Press("New");
        Press("Level Settings");
        Type("TextLevelName", "Roof Fight");
        Press("Level");
        Press("Wall");
        Mouse.current.Press("rightButton"); Game.Frames(1); Mouse.current.Release("rightButton"); Game.Frames(1);
        Press("Save");

        var saved = Managers.Level.currentFile;
        Assert.Equal(LevelFile.LevelType.PlayerMade, saved.levelType);
        Assert.Equal("2 Roof Fight", saved.filename);
        var text = File.ReadAllText(saved.FullName);
        Assert.Contains("name = Roof Fight", text);
        Assert.Contains("<prefab:Wall>", text);
        Assert.Single(Directory.GetFiles(saved.FullFolderName, "*.lvl"));
        Assert.False(Managers.LevelEditor.anythingChanged);
    }

    // J38: the editor's Play button plays the level; when it ends the editor comes back.
    [Fact]
    public void EditorPlayButtonPlaysTheLevelAndReturnsToTheEditor()
    {
        Boot();
        OpenEditor();
        var level = Managers.Level.currentFile;
        Press("Play");
        Game.Run(() => Mode.Game() && Lists.RealWizards.Count > 0 && Managers.Turn.IsWizardTurn());
        Assert.Equal(level, Managers.Level.currentFile);
        Assert.Equal(LevelManager.ReturnMode.LevelEditor, Managers.Level.returnMode);
        Assert.Null(Managers.Stage.currentStage);

        Game.Keys(Key.LeftCtrl, Key.G);
        Game.Keys(Key.N);
        Game.Run(() => Mode.LevelEditor() && Managers.LevelEditor.on && Managers.Level.currentFile == level);
    }

    /// <summary>From the editor: a new level in a mission titled "Roof Mission", opened in the workshop popup and sent with the given button.</summary>
    static string Publish(string button, string changeNotes = null)
    {
        Press("Steam Workshop");
        Game.Run(() => !Managers.Screenshot.ScreenshotPending && Mode.LevelEditor());
        if (changeNotes != null) Type("TextChangeNotes", changeNotes);
        Press(button);
        Game.Run(() => !Managers.Steam.WorkshopBusy);
        return Path.Combine(Application.persistentDataPath, "SteamStandIn", "Workshop", Managers.Save.LoadMissionData(Managers.Level.currentFile).workshopID ?? "");
    }

    static void NewTitledMission()
    {
        Boot();
        OpenEditor();
        Press("New");
        Press("Mission Settings");
        Type("TextMissionTitle", "Roof Mission");
        Type("TextMissionDescription", "One room.");
        Press("Save");
    }

    // J39: the generated stage builds its mission from the recipe, writes its levels and plays the first.
    [Fact]
    public void GeneratedStageWritesItsMissionAndPlaysTheFirstLevel()
    {
        Game.PlayTo(ExampleToolsJobs.GeneratedStage);
        Game.Run(() => Managers.Level?.currentFile.levelType == LevelFile.LevelType.Generated && Lists.RealWizards.Count > 0 && Managers.Turn.IsWizardTurn(), 1500);

        var level = Managers.Level.currentFile;
        Assert.Equal("1", level.filename);
        Assert.Equal(new[] { "1.lvl", "2.lvl" }, Directory.GetFiles(level.FullFolderName, "*.lvl").Select(Path.GetFileName).OrderBy(f => f));
        Assert.Contains("generatedStageID = " + ExampleToolsJobs.GeneratedStage, File.ReadAllText(Path.Combine(level.FullFolderName, LevelFile.missionFileName)));
        Assert.All(Lists.RealWizards, w => Assert.Equal(0, w.gridPosition.x)); // in the corridor, at the door they breach
        Assert.Equal(2, Lists.RealWizards.Count);
        Assert.NotEmpty(Lists.Enemies);
        Assert.Single(Lists.SecurityDoors);
    }

    // J40: a player-made mission with a title and description is uploaded; its new workshop ID goes into mission.txt.
    [Fact]
    public void WorkshopUploadCreatesTheItemAndStoresItsIdInTheMission()
    {
        NewTitledMission();
        var item = Publish("Upload to Steam Workshop");
        Assert.Contains("Roof Mission", File.ReadAllText(Path.Combine(item, "item.json")));
        Assert.NotEmpty(Directory.GetFiles(Path.Combine(item, "content"), "*.lvl"));
    }

    /// <summary>The example mission, published to the workshop with the given file version, listed in Workshop Levels and downloaded.</summary>
    static WorkshopPanelEntry DownloadSharedMission(string version)
    {
        Boot();
        var mine = new LevelFile("Shared Mission", "", LevelFile.LevelType.PlayerMade);
        FileTools.CopyFolder(new LevelFile(ExampleGame.Mission, "").FullFolderName, mine.FullFolderName);
        var data = Managers.Save.LoadMissionData(mine);
        data.workshopFileVersion = version;
        Managers.Save.SaveMissionData(mine, data);
        Managers.Steam.UploadNewWorkshopItem(new WorkshopUploadData("Shared Mission", "Two rooms.", mine.FullFolderName, new byte[] { 1 }));
        Game.Run(() => !Managers.Steam.WorkshopBusy);

        Managers.MainMenu.SetMenuMode(MenuMode.workshopLevels, true);
        Game.Run(() => UnityEngine.Object.FindObjectOfType<WorkshopPanelEntry>() != null);
        var entry = UnityEngine.Object.FindObjectOfType<WorkshopPanelEntry>();
        entry.OnDownloadClicked();
        Game.Run(() => Managers.Steam.subscribedItems.Single().state == SubscribedItem.State.Ready);
        Game.Frames(1);
        return entry;
    }

    // J41: a subscribed workshop mission is listed, downloaded and played, set to return to the workshop list.
    [Fact]
    public void SubscribedWorkshopMissionIsDownloadedAndPlayed()
    {
        var entry = DownloadSharedMission(SteamManager.workshopFileVersion);
        Assert.Equal("Shared Mission", entry.title.text);
        entry.OnPlayClicked();
        Game.Run(() => Mode.Game() && Lists.RealWizards.Count > 0 && Managers.Turn.IsWizardTurn());
        Assert.Equal(LevelFile.LevelType.Workshop, Managers.Level.currentFile.levelType);
        Assert.Equal("01 Lobby", Managers.Level.currentFile.filename);
        Assert.Equal(LevelManager.ReturnMode.Workshop, Managers.Level.returnMode);
    }

    // J42: DLC stays unowned until bought; achievements set while playing are stored with Steam.
    [Fact]
    public void AchievementsAreStoredAndDlcIsOwnedOnlyOnceBought()
    {
        Boot();
        Assert.True(Managers.Steam.initialized);
        Assert.False(Managers.Steam.CommentaryDlcAvailable());
        Assert.False(Managers.Steam.CostumeDlcAvailable());
        Game.Run(() => Managers.Steam.statsInitialized);
        UnityEngine.Object.FindObjectOfType<PlayPanel>(true).OnMissionSelectClick();
        Game.Run(() => SaveFile("achievements.json") != null);
        Assert.Contains("ACH_ALL_DREAMS", File.ReadAllText(SaveFile("achievements.json")));

        Steamworks.SteamApps.TestOwnedDlc.Add(new Steamworks.AppId_t(4));
        try
        {
            Boot();
            Assert.True(Managers.Steam.CommentaryDlcAvailable());
            Assert.False(Managers.Steam.CostumeDlcAvailable());
        }
        finally { Steamworks.SteamApps.TestOwnedDlc.Clear(); }
    }

    // J43: the first launch asks for consent and saves it; a level quit is then sent as an event.
    [Fact]
    public void FirstLaunchConsentIsSavedAndLevelEventsAreSent()
    {
        Boot();
        Game.Run(() => Managers.MainMenu.MenuMode == MenuMode.privacyFirstLaunch && Managers.Analytics.DataCollectionEnabled);
        Assert.Contains("dataCollectionStatus = enabled", File.ReadAllText(SaveFile("Options.txt")));
        UnityEngine.Object.FindObjectOfType<FirstLaunchMenuPanel>(true).OnResumeClick();
        FirstTurn();
        Game.Keys(Key.Escape);
        Game.Run(() => Managers.InGameMenu.restoreMode == Mode.Modes.game);
        UnityEngine.Object.FindObjectOfType<MainMenuPanel>(true).OnMenuClick();
        Game.Frames(2);
        var events = File.ReadAllText(Unity.Services.Analytics.AnalyticsService.EventsFile);
        Assert.Contains("level_complete", events);
        Assert.Contains("quit", events);
    }

    // J44: a bug report with a screenshot becomes a card on the board; the Screenshot key saves a PNG.
    [Fact]
    public void BugReportPostsACardAndTheScreenshotKeySavesAPng()
    {
        Boot();
        FirstTurn();
        Game.Keys(Key.T);
        Game.Frames(2);
        Assert.NotEmpty(Directory.GetFiles(Managers.Save.screenshotDirectory, "*.png"));

        Managers.Feedback.InitializeTrello();
        Game.Run(() => Managers.Feedback.Ready && !Managers.Feedback.Busy);
        Managers.Screenshot.TakeScreenshot();
        Game.Run(() => !Managers.Screenshot.ScreenshotPending);
        Assert.True(Managers.Feedback.SendBugReport("Door stuck", "The door does not open.", true, true, TrelloService.BugSeverity.Serious, true));
        Game.Run(() => !Managers.Feedback.Busy);
        var board = System.Text.Json.JsonDocument.Parse(File.ReadAllText(SaveFile("board.json"))).RootElement;
        string Id(string part, string name) => board.GetProperty(part).EnumerateArray().Single(e => e.GetProperty("name").GetString() == name).GetProperty("id").GetString();
        var card = board.GetProperty("cards").EnumerateArray().Single();
        Assert.Equal("Door stuck", card.GetProperty("name").GetString());
        Assert.Equal(Id("lists", "Bug Reports"), card.GetProperty("idList").GetString());
        Assert.Contains(Id("labels", "Serious"), card.GetProperty("idLabels").EnumerateArray().Select(e => e.GetString()));
        var attached = card.GetProperty("attachments").EnumerateArray().Select(e => e.GetString()).ToList();
        Assert.Contains("screenshot.jpg", attached);
        Assert.Contains("Progress.txt", attached);
    }

    // J45: the level's event log is written when it ends; an uncaught exception goes to crash.log.
    [Fact]
    public void LevelEndWritesTheEventLogAndExceptionsGoToTheCrashLog()
    {
        Boot();
        FirstTurn();
        Game.Keys(Key.LeftCtrl, Key.G);
        Game.Keys(Key.N);
        Game.Run(() => Managers.Level.currentFile.filename == "02 Office" && ExampleGame.InFirstTurn());
        Assert.StartsWith("01_examplemission01lobby", File.ReadAllText(SaveFile("*Event Log.txt")));
        Assert.NotNull(SaveFile("EventLog.txt"));

        Debug.LogException(new InvalidOperationException("door jammed"));
        Assert.Contains("door jammed", File.ReadAllText(Path.Combine(Game.SaveFolder, "crash.log")));
    }

    // J46: the developer key unlocks the cheats: jumping to a stage rewrites progress and loads it.
    [Fact]
    public void DevModeKeyUnlocksCheatsThatJumpToAStage()
    {
        Boot();
        FirstTurn();
        Game.Keys(Key.N);
        Assert.Equal("01 Lobby", Managers.Level.currentFile.filename);

        Game.Keys(Key.LeftCtrl, Key.G);
        Assert.True(Managers.Debug.DeveloperMode());
        Managers.Stage.OverwriteProgressAndJumpToStage("Dialog_Example");
        Game.Run(() => Managers.Stage.currentStage?.stageID == "Dialog_Example");
        Assert.Contains("Game_Example", File.ReadAllText(SaveFile("Progress.txt")));
    }

    // J47: with the commentary DLC and its option on, the Seer picks up the level's commentary tape: the level's
    // commentary plays over the music, and it stops when the level ends.
    [Fact]
    public void CommentaryTapePlaysTheLevelsCommentaryUntilTheLevelEnds()
    {
        Steamworks.SteamApps.TestOwnedDlc.Add(new Steamworks.AppId_t(4));
        try
        {
            Game.PlayTo("Game_Example", "02 Office", () => Managers.Options.developerCommentary = true);
            Game.Run(() => Managers.Turn.ReadyToReceiveWizardOrders());
            Assert.Equal(ExampleToolsJobs.Commentary, Managers.Level.commentaryName);
            var tape = Assert.Single(Lists.Interactibles.OfType<CommentaryTape>());
            Managers.UI.abilityButtons.ActiveItems.First(c => c.button.Ability is UseInteractibleSO).button.ActivateAbilityButton();
            Mouse.current.MoveTo(Managers.Camera.camera.WorldToScreenPoint(tape.gridPosition.AsVector3()));
            Game.Frames(2);
            Mouse.current.Press("rightButton"); Game.Frames(1); Mouse.current.Release("rightButton"); Game.Frames(1);
            Game.Run(() => Managers.Music.CommentaryIsPlaying());
            Assert.True(tape == null); // picked up
            Game.Skip();
            Game.Run(() => Managers.Level.currentFile.filename != "02 Office");
            Assert.False(Managers.Music.CommentaryIsPlaying());
            Assert.Empty(Game.Errors);
        }
        finally { Steamworks.SteamApps.TestOwnedDlc.Clear(); }
    }

    // ---- The rules and branches the jobs rest on ----

    // J37: "Save as new" writes the next number and leaves the saved level as it was.
    [Fact]
    public void SaveAsNewWritesTheNextNumberAndKeepsTheOriginal()
    {
        Boot();
        OpenEditor();
        Press("New");
        Press("Level Settings");
        Type("TextLevelName", "Roof");
        Press("Save");
        var original = File.ReadAllText(Managers.Level.currentFile.FullName);
        Type("TextLevelName", "Cellar");
        Press("Save as new");
        Assert.Equal("3 Cellar", Managers.Level.currentFile.filename);
        Assert.Equal(original, File.ReadAllText(Path.Combine(Managers.Level.currentFile.FullFolderName, "2 Roof.lvl")));
    }

    // J37: outside developer mode the editor never opens an unfinished campaign level; it opens a template instead.
    [Fact]
    public void EditorOpensAnUnfinishedCampaignLevelOnlyInDeveloperMode()
    {
        Boot();
        FirstTurn();
        var campaignLevel = Managers.Level.currentFile;
        Assert.Equal(LevelManager.defaultLevel, Managers.LevelEditor.SelectLevelToLoad());
        Game.Keys(Key.LeftCtrl, Key.G);
        Assert.Equal(campaignLevel, Managers.LevelEditor.SelectLevelToLoad());
    }

    // J38: in developer mode, testing an official level continues the campaign from that level's stage.
    [Fact]
    public void DevModeTestOfAnOfficialLevelContinuesTheCampaignFromItsStage()
    {
        Boot();
        Game.Keys(Key.LeftCtrl, Key.G);
        var level = new LevelFile(ExampleGame.Mission, "02 Office");
        Managers.Stage.EnterPlayModeFromLevelEditor(level);
        Game.Run(() => Mode.Game() && Lists.RealWizards.Count > 0 && Managers.Turn.IsWizardTurn());
        Assert.Equal(level, Managers.Level.currentFile);
        Assert.Equal(LevelManager.ReturnMode.Campaign, Managers.Level.returnMode);
        Assert.Equal("Game_Example", Managers.Stage.currentStage?.stageID);
    }

    // J40: once uploaded, the popup updates that same item with the change notes instead of making another.
    [Fact]
    public void AnUploadedMissionIsUpdatedInPlaceWithItsChangeNotes()
    {
        NewTitledMission();
        var first = Publish("Upload to Steam Workshop");
        var updated = Publish("Update Workshop Item", "Moved the wall.");
        Assert.Equal(first, updated);
        Assert.Single(Directory.GetDirectories(Path.GetDirectoryName(first)));
        Assert.Contains("Moved the wall.", File.ReadAllText(Path.Combine(updated, "item.json")));
    }

    // J41: a mission made for another workshop file version is listed but cannot be played.
    [Fact]
    public void WorkshopMissionOfAnotherVersionIsNotPlayable()
    {
        var entry = DownloadSharedMission("v20.01.01");
        Assert.Contains("different version", entry.description.text);
        Assert.False((bool)typeof(MainMenuButton).GetField("buttonEnabled", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(entry.playButton));
    }

    // J43: withdrawing consent in the privacy panel is saved and stops the events.
    [Fact]
    public void WithdrawnConsentIsSavedAndNoEventIsSent()
    {
        Boot();
        Game.Run(() => Managers.MainMenu.MenuMode == MenuMode.privacyFirstLaunch && Managers.Analytics.DataCollectionEnabled);
        UnityEngine.Object.FindObjectOfType<FirstLaunchMenuPanel>(true).OnDataCollectionToggleClicked();
        Assert.Contains("dataCollectionStatus = disabled", File.ReadAllText(SaveFile("Options.txt")));
        UnityEngine.Object.FindObjectOfType<FirstLaunchMenuPanel>(true).OnResumeClick();
        FirstTurn();
        Game.Keys(Key.Escape);
        Game.Run(() => Managers.InGameMenu.restoreMode == Mode.Modes.game);
        UnityEngine.Object.FindObjectOfType<MainMenuPanel>(true).OnMenuClick();
        Game.Frames(2);
        Assert.False(File.Exists(Unity.Services.Analytics.AnalyticsService.EventsFile));
    }
}
