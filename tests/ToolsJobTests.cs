using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Wizards.LevelBuilding;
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
        Game.ClickAt(Game.PlayPanel().levelEditorButton);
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

    /// <summary>Esc during play: the in-game menu's main panel.</summary>
    static MainMenuPanel PauseMenu()
    {
        Game.Keys(Key.Escape);
        Game.Run(() => Managers.InGameMenu.mainPanel.IsActive);
        return Managers.InGameMenu.mainPanel;
    }

    /// <summary>The shown menu button of that name.</summary>
    static MainMenuButton Named(string name)
    {
        MainMenuButton button = null;
        Game.Run(() => (button = UnityEngine.Object.FindObjectsOfType<MainMenuButton>().FirstOrDefault(b => b.name == name && b.IsAvailable())) != null);
        return button;
    }

    static string SaveFile(string pattern) => Directory.GetFiles(Game.SaveFolder, pattern, SearchOption.AllDirectories).SingleOrDefault();

    static PlaceholderTile[] Tiles(TileType type) => Managers.Level.levelContainer.GetComponentsInChildren<PlaceholderTile>().Where(t => t.type == type).ToArray();

    static int Conflicts() => ((System.Collections.Generic.HashSet<GridPosition>)typeof(LevelEditor).GetField("conflictPositions", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Managers.LevelEditor)).Count;

    static void RightClickAt(Vector2 point)
    {
        Mouse.current.MoveTo(point); Game.Frames(1);
        Mouse.current.Press("rightButton"); Game.Frames(1); Mouse.current.Release("rightButton"); Game.Frames(1);
    }

    // J37: from a new level, paint a row of walls (the button held while the pointer moves, a wall a cell), name the
    // level and save: the file is renamed "N name" and reloaded. A Dark Floor clicked onto a floor is a conflict until
    // the Delete tool removes one of them.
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
        Mouse.current.MoveTo(new Vector2(Screen.width / 2, Screen.height / 2));
        Game.Frames(1);
        Mouse.current.Press("rightButton");
        Game.Frames(4);
        Assert.Single(Tiles(TileType.Wall));
        for (int i = 1; i <= 20; i++) { Mouse.current.MoveTo(new Vector2(Screen.width / 2 + 10 * i, Screen.height / 2)); Game.Frames(1); }
        Mouse.current.Release("rightButton"); Game.Frames(1);
        Assert.True(Managers.LevelEditor.anythingChanged);
        Assert.Equal(0, Conflicts());

        var spot = new Vector2(Screen.width / 2, Screen.height / 2 - 120);
        Press("Floor");
        RightClickAt(spot);
        Press("Dark Floor");
        RightClickAt(spot);
        Assert.Equal(1, Conflicts());
        Press("Delete");
        RightClickAt(spot);
        Assert.Single(Tiles(TileType.Floor).Concat(Tiles(TileType.DarkFloor)));
        Assert.Equal(0, Conflicts());
        Press("Save");

        var saved = Managers.Level.currentFile;
        Assert.Equal(LevelFile.LevelType.PlayerMade, saved.levelType);
        Assert.Equal(LevelFile.GetLevelFiles(LevelManager.defaultLevel).Length + 1 + " Roof Fight", saved.filename);
        var text = File.ReadAllText(saved.FullName);
        Assert.Contains("name = Roof Fight", text);
        Assert.True(text.Split("<prefab:Wall>").Length > 3, text); // a wall on each tile the pointer crossed
        Assert.Single(Directory.GetFiles(saved.FullFolderName, "*.lvl"));
        Assert.False(Managers.LevelEditor.anythingChanged);
        Assert.Empty(Game.Errors);
    }

    /// <summary>Every file under the shipped StreamingAssets with its text, to show that the editor wrote none of them.</summary>
    static string Shipped() => string.Join("\n", Directory.GetFiles(Application.streamingAssetsPath, "*", SearchOption.AllDirectories).OrderBy(f => f).Select(f => f + File.ReadAllText(f)));

    /// <summary>In the editor, a developer opens a campaign level: the example mission's 02 Office.</summary>
    static void OpenOffice()
    {
        Game.Keys(Key.LeftCtrl, Key.G);
        Press($"{Managers.Level.currentFile.folder} (Template)");
        Press("Act 1");
        Press(ExampleGame.Mission);
        Press("02 Office.lvl");
    }

    // J37, J38: the editor opens a shipped level (a developer's: 02 Office, whose commentary tape leaves at the level's
    // start with commentary off); renamed, its Save Custom Copy goes to the player's folder and leaves StreamingAssets as
    // it was; Play plays that copy, and when it ends the editor comes back to it.
    [Fact]
    public void EditorPlayButtonPlaysTheLevelAndReturnsToTheEditor()
    {
        Boot();
        var shipped = Shipped();
        OpenEditor();
        Assert.Equal(LevelManager.defaultLevel, Managers.Level.currentFile);
        OpenOffice();
        Assert.Equal("02 Office", Managers.Level.currentFile.filename);
        Press("Level Settings");
        Type("TextLevelName", "Copy");
        Press("Save Custom Copy");
        var level = Managers.Level.currentFile;
        Assert.Equal(LevelFile.LevelType.PlayerMade, level.levelType);
        Assert.StartsWith(Game.SaveFolder, level.FullName);
        Assert.EndsWith(" Copy", level.filename);
        Assert.Equal(shipped, Shipped());
        Press("Play");
        Game.Run(() => Mode.Game() && Lists.RealWizards.Count > 0 && Managers.Turn.IsWizardTurn());
        Assert.Equal(level, Managers.Level.currentFile);
        Assert.Equal(LevelManager.ReturnMode.LevelEditor, Managers.Level.returnMode);
        Assert.Null(Managers.Stage.currentStage);

        Game.Keys(Key.N);
        Game.Run(() => Mode.LevelEditor() && Managers.LevelEditor.on && Managers.Level.currentFile == level);
        Assert.Empty(Game.Errors);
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

    // J40: an upload that Steam turns down (its folder is gone) frees the workshop, so the next upload goes through.
    [Fact]
    public void FailedWorkshopUploadDoesNotBlockTheNextOne()
    {
        NewTitledMission();
        Managers.Steam.UploadNewWorkshopItem(new WorkshopUploadData("Gone", "Moved away.", Path.Combine(Game.SaveFolder, "Gone"), new byte[] { 1 }));
        Game.Run(() => !Managers.Steam.WorkshopBusy);
        var item = Publish("Upload to Steam Workshop");
        Assert.Contains("Roof Mission", File.ReadAllText(Path.Combine(item, "item.json")));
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
        Game.Run(() => !Managers.Steam.WorkshopBusy && Managers.Steam.overlayOpen);
        Steamworks.SteamFriends.TestCloseOverlay(); // the player closes the item's page the upload showed
        Game.Run(() => !Managers.Steam.overlayOpen);

        Game.ClickAt(UnityEngine.Object.FindObjectOfType<FirstLaunchMenuPanel>(true).playButton);
        Game.Run(() => Managers.MainMenu.MenuMode == MenuMode.main);
        Game.ClickAt(UnityEngine.Object.FindObjectsOfType<MainMenuButton>(true).First(b => b.name == "Play"));
        Game.ClickAt(UnityEngine.Object.FindObjectsOfType<MainMenuButton>(true).First(b => b.name == "Workshop Levels"));
        Game.Run(() => UnityEngine.Object.FindObjectOfType<WorkshopPanelEntry>() != null);
        var entry = UnityEngine.Object.FindObjectOfType<WorkshopPanelEntry>();
        Game.Run(() => entry.playButton.myText.text == "Download");
        Game.ClickAt(entry.playButton);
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
        Game.ClickAt(entry.openWorkshopButton);
        Game.Run(() => Managers.Steam.overlayOpen); // the item's page in the Steam overlay
        Game.Run(() => entry.playButton.myText.text == "Play");
        Game.ClickAt(entry.playButton);
        Game.Run(() => Mode.Game() && Lists.RealWizards.Count > 0 && Managers.Turn.IsWizardTurn());
        Assert.Equal(LevelFile.LevelType.Workshop, Managers.Level.currentFile.levelType);
        Assert.Equal("01 Lobby", Managers.Level.currentFile.filename);
        Assert.Equal(LevelManager.ReturnMode.Workshop, Managers.Level.returnMode);
        Assert.Empty(Game.Errors);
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
        Game.ClickAt(Game.PlayPanel().missionSelectButton);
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
        Game.ClickAt(UnityEngine.Object.FindObjectOfType<FirstLaunchMenuPanel>(true).playButton);
        FirstTurn();
        Game.ClickAt(PauseMenu().menuButton);
        Game.Frames(2);
        var events = File.ReadAllText(Unity.Services.Analytics.AnalyticsService.EventsFile);
        Assert.Contains("level_complete", events);
        Assert.Contains("quit", events);
        Assert.Contains("ability_data", events); // coded by the ability encoder
        Assert.Empty(Game.Errors);
    }

    // J44: the pause menu's Bug Report form posts a card with the screenshot and logs (not without a title); the Screenshot key saves a PNG.
    [Fact]
    public void BugReportPostsACardAndTheScreenshotKeySavesAPng()
    {
        Boot();
        FirstTurn();
        Game.Keys(Key.T);
        Game.Frames(2);
        Assert.NotEmpty(Directory.GetFiles(Managers.Save.screenshotDirectory, "*.png"));

        Game.ClickAt(PauseMenu().bugReportButton);
        var form = UnityEngine.Object.FindObjectOfType<FeedbackPanel>(true);
        Game.Run(() => form.IsActive && Managers.Feedback.Ready && !Managers.Screenshot.ScreenshotPending && form.typeButton.IsAvailable());
        Game.ClickAt(form.sendButton.transform.position);
        Assert.True(form.IsActive); // no title yet: nothing sent
        form.titleField.text = "Door stuck";
        form.descriptionField.text = "The door does not open.";
        Game.ClickAt(form.typeButton);
        Game.ClickAt(form.typeButton);
        Game.ClickAt(form.sendButton);
        Game.Run(() => !Managers.Feedback.Busy && Managers.InGameMenu.mainPanel.IsActive);
        var board = System.Text.Json.JsonDocument.Parse(File.ReadAllText(SaveFile("board.json"))).RootElement;
        string Id(string part, string name) => board.GetProperty(part).EnumerateArray().Single(e => e.GetProperty("name").GetString() == name).GetProperty("id").GetString();
        var card = board.GetProperty("cards").EnumerateArray().Single();
        Assert.Equal("Door stuck", card.GetProperty("name").GetString());
        Assert.Equal(Id("lists", "Bug Reports"), card.GetProperty("idList").GetString());
        Assert.Contains(Id("labels", "Serious"), card.GetProperty("idLabels").EnumerateArray().Select(e => e.GetString()));
        var attached = card.GetProperty("attachments").EnumerateArray().Select(e => e.GetString()).ToList();
        Assert.Contains("screenshot.jpg", attached);
        Assert.Contains("Progress.txt", attached);
        Assert.Empty(Game.Errors);
    }

    // J44: Esc while the bug report's screenshot is pending reopens the pause menu; leaving it goes back to play.
    [Fact]
    public void EscWhileTheBugReportScreenshotIsPendingStillLeavesTheMenuToPlay()
    {
        Boot();
        FirstTurn();
        Game.ClickAt(PauseMenu().bugReportButton);
        Game.Run(() => Managers.Screenshot.ScreenshotPending);
        Game.Keys(Key.Escape);
        Game.Run(() => !Managers.Screenshot.ScreenshotPending && Managers.InGameMenu.mainPanel.IsActive);
        Game.Keys(Key.Escape);
        Assert.True(Mode.Game());
        Assert.Empty(Game.Errors);
    }

    // J45: the level's event log is written when it ends; an uncaught exception goes to crash.log.
    [Fact]
    public void LevelEndWritesTheEventLogAndExceptionsGoToTheCrashLog()
    {
        Boot();
        FirstTurn();
        var log = UnityEngine.Object.FindObjectOfType<LogButton>();
        Game.ClickAt(log); // the log opens with its entries
        Game.Frames(2);
        Assert.True(Managers.Events.summoned);
        var lobbyEntries = Managers.Events.logPanel.GetComponentsInChildren<LogItem>();
        Assert.NotEmpty(lobbyEntries);
        Game.ClickAt(log);
        Game.Frames(2);
        Assert.False(Managers.Events.summoned);

        Game.Keys(Key.LeftCtrl, Key.G);
        Game.Keys(Key.N);
        Game.Run(() => Managers.Level.currentFile.filename == "02 Office" && ExampleGame.InFirstTurn());
        Assert.StartsWith("01_examplemission01lobby", File.ReadAllText(SaveFile("*Event Log.txt")));
        Assert.NotNull(SaveFile("EventLog.txt"));
        Assert.All(lobbyEntries, entry => Assert.True(entry == null)); // the next level's log starts empty
        Assert.Empty(Game.Errors);

        Debug.LogException(new InvalidOperationException("door jammed"));
        Assert.Contains("door jammed", File.ReadAllText(Path.Combine(Game.SaveFolder, "crash.log")));
    }

    // J46: the developer key unlocks the pause menu's developer panel: Toggle UI steps the UI's visibility through each
    // state and round, a perk is toggled on, and a stage jumped to rewrites progress and loads it.
    [Fact]
    public void DevModeKeyUnlocksCheatsThatJumpToAStage()
    {
        Boot();
        FirstTurn();
        Game.Keys(Key.N);
        Assert.Equal("01 Lobby", Managers.Level.currentFile.filename);

        Game.Keys(Key.LeftCtrl, Key.G);
        Assert.True(Managers.Debug.DeveloperMode());
        Game.ClickAt(PauseMenu().developerOptionsButton);
        var panel = UnityEngine.Object.FindObjectOfType<DeveloperPanel>(true);
        Game.Run(() => panel.IsActive);
        foreach (var label in new[] { "Hide Objectives", "Hide HUD", "Hide Everything", "Show Everything" })
        {
            Game.ClickAt(panel.toggleUIButton);
            Game.Frames(1);
            Assert.Equal("Toggle UI: " + label, panel.toggleUIButton.myText.text);
        }
        Assert.Equal(UIManager.Visibility.allOn, Managers.UI.visibility);
        Game.ClickAt(panel.togglePerksButton);
        Game.ClickAt(UnityEngine.Object.FindObjectsOfType<DeveloperPerkButton>().Single(b => b.myText.text.EndsWith("Heavy Hands")));
        Assert.True(Managers.Perks.IsAcquired(ExampleMetaJobs.HeavyHands));
        Game.ClickAt(panel.loadStageButton);
        Game.ClickAt(UnityEngine.Object.FindObjectsOfType<DeveloperStageButton>().Single(b => b.myText.text == "Dialog_Example"));
        Game.Run(() => Managers.Stage.currentStage?.stageID == "Dialog_Example");
        Assert.Contains("Game_Example", File.ReadAllText(SaveFile("Progress.txt")));
        Assert.Empty(Game.Errors);
    }

    // J47: the title's music plays; with the commentary DLC and its option on, the Seer picks up the level's commentary
    // tape: the level's commentary plays over the music, the commentary player's button pauses and resumes it, and it
    // stops when the level ends.
    [Fact]
    public void CommentaryTapePlaysTheLevelsCommentaryUntilTheLevelEnds()
    {
        Steamworks.SteamApps.TestOwnedDlc.Add(new Steamworks.AppId_t(4));
        try
        {
            Game.PlayTo("Game_Example", "02 Office", () =>
            {
                Game.Run(() => Managers.Music.PlayingClipName == "Title");
                Managers.Options.developerCommentary = true;
            });
            Game.Run(() => Managers.Turn.ReadyToReceiveWizardOrders());
            Assert.Equal(ExampleToolsJobs.Commentary, Managers.Level.commentaryName);
            var tape = Assert.Single(Lists.Interactibles.OfType<CommentaryTape>());
            Managers.UI.abilityButtons.ActiveItems.First(c => c.button.Ability is UseInteractibleSO).button.ActivateAbilityButton();
            Mouse.current.MoveTo(Managers.Camera.camera.WorldToScreenPoint(tape.gridPosition.AsVector3()));
            Game.Frames(2);
            Mouse.current.Press("rightButton"); Game.Frames(1); Mouse.current.Release("rightButton"); Game.Frames(1);
            Game.Run(() => Managers.Music.CommentaryIsPlaying());
            Assert.True(tape == null); // picked up
            var play = UnityEngine.Object.FindObjectOfType<CommentaryPlayerBox>().playButton;
            Game.Run(() => play.IsAvailable());
            Game.ClickAt(play.transform.position);
            Assert.False(Managers.Music.CommentaryIsPlaying());
            Assert.Equal("Play", play.myText.text);
            Game.ClickAt(play.transform.position);
            Assert.True(Managers.Music.CommentaryIsPlaying());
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
        var roof = Managers.Level.currentFile;
        var original = File.ReadAllText(roof.FullName);
        Type("TextLevelName", "Cellar");
        Press("Save as new");
        Assert.Equal(roof.LevelNumber + 1 + " Cellar", Managers.Level.currentFile.filename);
        Assert.Equal(original, File.ReadAllText(roof.FullName));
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

    // J37: outside the Unity editor a developer's Save Custom Copy of a generator template goes to the player's folder too
    // (the developer key works once a click has left the level name field).
    [Fact]
    public void TemplateCustomCopyGoesToThePlayersFolder()
    {
        Boot();
        var shipped = Shipped();
        OpenEditor();
        Press("Level Settings");
        Type("TextLevelName", "Lobby");
        Press("Revert"); // the click takes the keyboard from the name field
        Game.Keys(Key.LeftCtrl, Key.G);
        Press($"{Managers.Level.currentFile.folder} (Official)");
        Press("Template");
        Press("Example Template");
        Assert.Equal(LevelFile.LevelType.Template, Managers.Level.currentFile.levelType);
        Press("Save Custom Copy");
        Assert.Equal(new LevelFile("Example Template", "1 Room", LevelFile.LevelType.PlayerMade), Managers.Level.currentFile);
        Assert.True(Managers.Level.currentFile.Exists());
        Assert.Equal(shipped, Shipped());
    }

    // J38: in developer mode, testing an official level continues the campaign from that level's stage.
    [Fact]
    public void DevModeTestOfAnOfficialLevelContinuesTheCampaignFromItsStage()
    {
        Boot();
        OpenEditor();
        OpenOffice();
        var level = Managers.Level.currentFile;
        Press("Play");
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

    // J43: after the first launch, withdrawing consent in the options' privacy panel is saved and stops the events.
    [Fact]
    public void WithdrawnConsentIsSavedAndNoEventIsSent()
    {
        Boot();
        Game.Run(() => Managers.MainMenu.MenuMode == MenuMode.privacyFirstLaunch && Managers.Analytics.DataCollectionEnabled);
        Game.ClickAt(UnityEngine.Object.FindObjectOfType<FirstLaunchMenuPanel>(true).playButton);
        Game.ClickAt(Named("Options"));
        Game.ClickAt(UnityEngine.Object.FindObjectOfType<OptionsPanel>(true).privacyOptionsButton);
        var privacy = UnityEngine.Object.FindObjectsOfType<PrivacyMenuPanel>(true).Single(p => !(p is FirstLaunchMenuPanel));
        Game.ClickAt(privacy.dataCollectionToggle);
        Assert.False(Managers.Analytics.DataCollectionEnabled);
        Assert.Contains("dataCollectionStatus = disabled", File.ReadAllText(SaveFile("Options.txt")));
        Game.ClickAt(privacy.dataPrivacyLinkButton);
        FirstTurn();
        Game.ClickAt(PauseMenu().menuButton);
        Game.Frames(2);
        Assert.False(File.Exists(Unity.Services.Analytics.AnalyticsService.EventsFile));
        Assert.Empty(Game.Errors);
    }
}
