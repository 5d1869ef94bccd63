using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using Wizards.Controls;
using Wizards.People;
using Wizards.Perks;
using Wizards.SaveSystem;
using Wizards.Stages;
using Wizards.Steam;
using Wizards.UI;
using Xunit;

// J28–J36 (perks, outfits, unlocks, credits, save/load, options, rebinding) through the example scene.
public class MetaJobTests
{
    const CharacterNames Seer = CharacterNames.NavySeer;

    /// <summary>A new game, whose first level recruits the Seer (its level file's unlock), then back to the title menu.</summary>
    static void BootWithSeer()
    {
        Game.PlayTo("Game_Example");
        Game.QuitToTitle();
    }

    /// <summary>The campaign played to its second mission, back at the title (Continue is offered once a stage is done).</summary>
    static void BootPastFirstMission()
    {
        Game.PlayTo("Game_MetaUnlocks");
        Game.QuitToTitle();
    }

    static bool InSecondMission() => Managers.Level?.currentFile.folder == "Meta Unlocks" && Lists.RealWizards.Count > 0 && Managers.Turn.IsWizardTurn();

    static void StartSteam() => Assert.True(Managers.Steam.initialized);

    static string Text(string file) => File.ReadAllText(file);

    /// <summary>The shown menu button of that name.</summary>
    static MainMenuButton Named(string name)
    {
        MainMenuButton button = null;
        Game.Run(() => (button = Object.FindObjectsOfType<MainMenuButton>().FirstOrDefault(b => b.name == name && b.IsAvailable())) != null);
        return button;
    }

    /// <summary>Past the first launch's consent, the title menu's Options, then one of its panels.</summary>
    static void TitleOptions(string panel)
    {
        var firstLaunch = Object.FindObjectOfType<FirstLaunchMenuPanel>(true);
        Game.Run(() => firstLaunch.IsActive);
        Game.ClickAt(firstLaunch.playButton);
        Game.ClickAt(Named("Options"));
        Game.ClickAt(Named(panel));
    }

    /// <summary>The live Seers in the loaded level.</summary>
    static Wizard[] Seers() => Lists.RealWizards.Where(w => w != null && w.classSO.character == Seer).Distinct().ToArray();

    static bool InFlashbackTurn() => Managers.Level.InFlashback && Managers.Turn.IsWizardTurn() && Seers().Length > 0;

    /// <summary>The hub, reached by Continue while the Seer has a perk point to spend (it opens the perks tab first).</summary>
    static MetaMenu Hub()
    {
        Managers.Perks.AddPerkPoints(Seer, 1);
        Game.Continue();
        Game.Run(() => Managers.MetaMenu != null && Managers.MetaMenu.currentScene == MetaMenu.MetaMenuScene.Perks);
        return Managers.MetaMenu;
    }

    static int PunchDamage(Wizard seer) => seer.abilityInstanceList.Single(a => a is WitchPunch).damage;

    // J28: in the hub's perks tab, a perk is bought by click (not before its prerequisite), refunded, bought again and
    // committed; it is saved and raises the Seer's punch in the next level.
    [Fact]
    public void SpentPerkPointsBuyAPerkThatIsSavedAndAppliedInTheLevel()
    {
        BootPastFirstMission();
        var perks = Managers.Perks;
        var hub = Hub();
        var panel = Managers.InGameMenu.perksPanel;
        Game.Run(() => panel.IsActive && panel.selectedCharacter != CharacterNames.None);
        Game.PointAndClick((Component)panel.characterButtonPanel.GetComponentsInChildren<IPerkCharacterButton>().Single(b => b.character == Seer)); // the Witch is shown first
        Assert.Equal(Seer, panel.selectedCharacter);
        Game.Frames(1); // the row shown before goes at the frame's end
        Game.PointAndClick(Game.PerkButton(panel, ExampleMetaJobs.IronFists)); // its prerequisite first
        Assert.False(perks.IsAcquired(ExampleMetaJobs.IronFists));
        Assert.Equal(1, perks.GetPerkPoints(Seer));
        Game.PointAndClick(Game.PerkButton(panel, ExampleMetaJobs.HeavyHands));
        Assert.True(perks.IsAcquired(ExampleMetaJobs.HeavyHands));
        Assert.Equal(0, perks.GetPerkPoints(Seer));
        Game.PointAndClick(Game.PerkButton(panel, ExampleMetaJobs.HeavyHands), "rightButton"); // refunded: the pick undone
        Assert.False(perks.IsAcquired(ExampleMetaJobs.HeavyHands));
        Assert.Equal(1, perks.GetPerkPoints(Seer));
        Game.PointAndClick(Game.PerkButton(panel, ExampleMetaJobs.HeavyHands));
        Game.ClickAt(panel.perkCommitButton);
        Assert.Contains("acquiredPerk[] = SeerHeavyHands", Text(SaveManager.progressFile));

        Game.ClickAt(hub.nextStageButton);
        Game.Run(InSecondMission, 1500);
        Assert.NotEmpty(Seers());
        Assert.All(Seers(), seer => Assert.Equal(3, PunchDamage(seer)));
        Assert.Empty(Game.Errors);
    }

    // Unspent points are capped by what is left to buy; a lost spend is restored from the lifetime total.
    [Fact]
    public void PerkPointsAreCappedByOpenPerksAndRestoredFromTheLifetimeTotal()
    {
        BootWithSeer();
        var perks = Managers.Perks;
        perks.AddPerkPoints(Seer, 5);
        // Only "Heavy Hands" is open: "Iron Fists" needs it first.
        Assert.Equal(1, perks.GetPerkPoints(Seer));
        perks.AddPerkPoints(Seer, -5);
        perks.AcquirePerk(ExampleMetaJobs.HeavyHands);
        // Lifetime 5, one perk bought: 4 are owed, not the 0 stored.
        perks.ValidatePerkCounts();
        Assert.Equal(1, perks.GetPerkPoints(Seer));
        perks.AcquirePerk(ExampleMetaJobs.IronFists);
        Assert.Equal(0, perks.GetPerkPoints(Seer));
        Assert.Equal(5, perks.GetTotalPerkPoints(Seer));
    }

    // J29: the campaign played through (its Perks stage buys the Seer's Heavy Hands) and a point more, Meta Unlocks' level
    // replayed from the hub's chapter select; in that flashback the level's Quick Perks button opens the panel, a perk
    // taken by click, taken off and taken again, and confirmed applies to that level and leaves the player's perks alone.
    [Fact]
    public void TemporaryPerksApplyInTheFlashbackLevelOnly()
    {
        Game.PlayTo("SdMsn_3ProvingGroundsUnlock");
        var perks = Managers.Perks;
        perks.AddPerkPoints(Seer, 1);
        Game.ClickAt(Managers.MetaMenu.chapterButton);
        var chapters = Managers.InGameMenu.chapterSelectPanel;
        Game.Run(() => chapters.IsActive);
        Game.ClickPolaroid(chapters.chapterLines[0].polaroids.Single(p => p.myStage?.stageID == "Game_MetaUnlocks"));
        Game.ClickAt(Assert.Single(chapters.missionLevelsPopup.GetComponentsInChildren<ChapterSelectLevelLine>()).playLevelButton);
        Game.Run(() => Managers.InGameMenu.MenuMode == MenuMode.missionCharacterSelect);
        Game.ClickAt(Managers.InGameMenu.GetComponentInChildren<MissionCharacterSelectPanel>(true).StartButton);
        Game.Run(InFlashbackTurn, 1500);
        Assert.All(Seers(), seer => Assert.Equal(3, PunchDamage(seer)));

        Game.ClickAt(Object.FindObjectOfType<QuickPerksButton>());
        var panel = Managers.InGameMenu.quickPerksPanel;
        Game.Run(() => panel.IsActive && panel.GetComponentsInChildren<PerkCharacterButton>().Any(b => b.character == Seer));
        Game.PointAndClick(panel.GetComponentsInChildren<PerkCharacterButton>().Single(b => b.character == Seer)); // the Witch is shown first
        Assert.Equal(Seer, panel.selectedCharacter);
        Assert.True(perks.UseTemporaryPerks);
        Assert.Equal(1, perks.GetTempPerkPoints(Seer));
        Game.Frames(1); // the row shown before goes at the frame's end
        Game.PointAndClick(Game.PerkButton(panel, ExampleMetaJobs.IronFists));
        Assert.Equal(0, perks.GetTempPerkPoints(Seer));
        Game.PointAndClick(Game.PerkButton(panel, ExampleMetaJobs.IronFists)); // taken off again
        Assert.Equal(1, perks.GetTempPerkPoints(Seer));
        Game.Frames(1); // the row shown before goes at the frame's end
        Game.PointAndClick(Game.PerkButton(panel, ExampleMetaJobs.IronFists));
        Game.ClickAt(panel.perkCommitButton);
        Game.ClickAt(panel.confirmAcceptButton);
        Game.Run(() => InFlashbackTurn() && Seers().All(seer => PunchDamage(seer) == 4), 1500);
        Assert.False(perks.IsAcquired(ExampleMetaJobs.IronFists));
        Assert.Equal(1, perks.GetPerkPoints(Seer));
        Assert.Empty(Game.Errors);
    }

    /// <summary>The hub's outfits tab, open once its character buttons are listed.</summary>
    static OutfitsPanel Outfits()
    {
        Hub();
        Game.SpendPerkPoints(); // the tabs come once no point is left
        Game.ClickAt(Managers.MetaMenu.outfitButton);
        var panel = Managers.InGameMenu.outfitsPanel;
        Game.Run(() => panel.IsActive && panel.selectedCharacter != CharacterNames.None);
        return panel;
    }

    static OutfitCostumeEntry[] Costumes(OutfitsPanel panel) => panel.GetComponentsInChildren<OutfitCostumeEntry>();

    // J30: in the hub's outfits tab, the Seer picked by click: a costume short of points is only previewed; with the
    // points the developer panel's Add Confidence gives in a level (developer mode), it is unlocked and worn; another
    // is re-selected and the unlocked one again. It is saved and worn in the next level.
    [Fact]
    public void ConfidencePointsUnlockACostumeThatIsSavedAndWornInTheLevel()
    {
        BootPastFirstMission();
        Managers.Progress.GetUnlockableByName("WitchCop").unlocked = true;
        StartSteam();
        var panel = Outfits();
        Assert.Equal(CharacterNames.WitchCop, panel.selectedCharacter);
        Game.PointAndClick(panel.GetButtonForChar(Seer));
        Assert.Equal(Seer, panel.selectedCharacter);
        // The DLC costume is not listed: the costume DLC is not owned.
        Assert.Equal(new[] { "Navy", "Captain" }, Costumes(panel).Select(r => r.costume.saveName));
        var captain = Costumes(panel).Single(r => r.costume.saveName == "Captain");
        Assert.False(captain.Unlocked);
        Game.ClickAt(captain.costumeButton); // no points yet: only previewed
        Assert.Equal("Navy", Managers.Characters.GetAssignedCostume(Seer));
        Assert.False(captain.unlockButton.gameObject.activeSelf);

        Game.ClickAt(Managers.MetaMenu.nextStageButton);
        Game.Run(InSecondMission, 1500);
        Game.Keys(Key.LeftCtrl, Key.G);
        Game.Keys(Key.Escape);
        Game.ClickAt(Managers.InGameMenu.mainPanel.developerOptionsButton);
        Game.ClickAt(Object.FindObjectOfType<DeveloperPanel>(true).addConfidenceButton);
        Game.QuitToTitle();
        panel = Outfits();
        Game.PointAndClick(panel.GetButtonForChar(Seer));
        captain = Costumes(panel).Single(r => r.costume.saveName == "Captain");
        Game.ClickAt(captain.unlockButton);
        Assert.Equal(4, Managers.ConfidencePoints.GetPoints(Seer)); // 5 given, 1 spent
        Assert.Equal("Captain", Managers.Characters.GetAssignedCostume(Seer));
        Game.ClickAt(Costumes(panel).Single(r => r.costume.saveName == "Navy").costumeButton);
        Assert.Equal("Navy", Managers.Characters.GetAssignedCostume(Seer));
        Game.ClickAt(captain.costumeButton);
        Assert.Equal("Captain", Managers.Characters.GetAssignedCostume(Seer));

        Game.ClickAt(Managers.MetaMenu.nextStageButton);
        Game.Run(InSecondMission, 1500);
        string unlocks = Text(SaveManager.permanentProgressFile);
        Assert.Contains("NavySeerCostume[] = Captain", unlocks);
        Assert.Contains("costumeNavySeer = Captain", unlocks);
        Assert.NotEmpty(Seers());
        Assert.All(Seers(), seer => Assert.Equal(new[] { "Captain" }, seer.myArtPrefab.costumeList.Where(c => c.gameObject.activeSelf).Select(c => c.saveName)));
        Assert.Empty(Game.Errors);
    }

    // The DLC costume is listed once the DLC is owned; a costume is never bought twice or on credit.
    [Fact]
    public void DlcCostumesNeedTheDlcAndCostumesCostPointsOnce()
    {
        BootWithSeer();
        var points = Managers.ConfidencePoints;
        Assert.True(points.UnlockCostume(Seer, "Navy", 0)); // free, before the Seer has any point
        points.AddPoints(Seer, 2);
        Assert.False(points.UnlockCostume(Seer, "Captain", 3));
        points.AddPoints(Seer, 4);
        Assert.True(points.UnlockCostume(Seer, "Captain", 3));
        Assert.False(points.UnlockCostume(Seer, "Captain", 3));
        Assert.Equal(3, points.GetPoints(Seer));

        Steamworks.SteamApps.TestOwnedDlc.Add(new Steamworks.AppId_t(5));
        try
        {
            BootPastFirstMission();
            StartSteam();
            var panel = Outfits();
            Game.PointAndClick(panel.GetButtonForChar(Seer)); // the Witch is shown first
            Assert.Contains("Gala", Costumes(panel).Select(r => r.costume.saveName));
        }
        finally { Steamworks.SteamApps.TestOwnedDlc.Clear(); }
    }

    // J31: the first level's file recruits the Seer and the Witch as it starts; Progress.txt keeps them.
    [Fact]
    public void TheFirstLevelsFileUnlocksTheWizards()
    {
        Game.Boot();
        Assert.False(Managers.Progress.IsCharacterUnlocked(Seer));
        ExampleGame.NewGame();
        Game.Run(ExampleGame.InFirstTurn, 1500);
        Assert.True(Managers.Progress.IsCharacterUnlocked(Seer));
        Assert.True(Managers.Progress.IsCharacterUnlocked(CharacterNames.WitchCop));
        Assert.Contains("unlocked[] = NavySeer", Text(SaveManager.progressFile));
    }

    // J33: the credits map's choice (the Seer's second string: she retires to Liboli) is saved, and the credits show its outcome only.
    [Fact]
    public void CreditsShowTheOutcomeOfTheCreditsMapsChoice()
    {
        Game.PlayTo(ExampleCampaign.CreditsMapStage);
        Game.PlayCreditsMap("RetireToLiboli");
        Game.Run(() => Object.FindObjectOfType<CreditsScroller>() != null, 1500);
        Assert.Contains("SeerConnection", Text(SaveManager.creditsMapFile));
        Game.Frames(2);
        var outcomes = Object.FindObjectsOfType<CreditsOutcome>(true);
        Assert.Equal(new[] { "RetireToLiboli" }, outcomes.Where(o => o.gameObject.activeSelf).Select(o => o.mapItemName));
        Assert.Equal(2, outcomes.Length);
        Assert.Empty(Game.Errors);
    }

    // J34: progress and unlocks are saved to text files, read back, and restored from a mission checkpoint.
    [Fact]
    public void ProgressIsSavedLoadedAndRestoredFromAMissionCheckpoint()
    {
        BootWithSeer();
        var save = Managers.Save;
        Managers.Perks.AddPerkPoints(Seer, 2);
        Managers.ConfidencePoints.AddPoints(Seer, 4);
        save.SaveProgressData();
        Assert.Contains("NavySeerPerkPoints = 2", Text(SaveManager.progressFile));
        Assert.Contains("NavySeerConfidencePoints = 4", Text(SaveManager.permanentProgressFile));

        save.SaveMissionCheckpoint("Game_Example");
        Managers.Perks.AddPerkPoints(Seer, 3);
        Managers.ConfidencePoints.AddPoints(Seer, 1);
        Assert.True(save.LoadProgressData());
        Assert.Equal(2, Managers.Perks.GetTotalPerkPoints(Seer));
        Assert.Equal(4, Managers.ConfidencePoints.GetPoints(Seer));

        Managers.Perks.AddPerkPoints(Seer, 3);
        save.SaveProgressData();
        Assert.True(save.StageHasMissionCheckpointFile("Game_Example"));
        Assert.True(save.OverwriteDataFromMissionCheckpoint("Game_Example"));
        Assert.Equal(2, Managers.Perks.GetTotalPerkPoints(Seer));
        Assert.Contains("NavySeerPerkPoints = 2", Text(SaveManager.progressFile));
    }

    // A save keeps blocks it does not own; an old one-file save is split; an outdated one is wiped.
    [Fact]
    public void SavesKeepForeignBlocksSplitOldFilesAndWipeOutdatedOnes()
    {
        BootWithSeer();
        var save = Managers.Save;
        Managers.ConfidencePoints.AddPoints(Seer, 4);
        save.SaveProgressData();
        File.AppendAllText(SaveManager.permanentProgressFile, "<FutureManager>\n  value = 7\n</FutureManager>\n");
        save.SaveProgressData();
        Assert.Contains("<FutureManager>", Text(SaveManager.permanentProgressFile));

        // Before the permanent-progress file existed, both lived in Progress.txt.
        string old = Text(SaveManager.progressFile).Replace("version = " + Application.version, "version = 2024-03-01-1-Old") + Text(SaveManager.permanentProgressFile);
        File.Delete(SaveManager.permanentProgressFile);
        File.WriteAllText(SaveManager.progressFile, old);
        Managers.ConfidencePoints.AddPoints(Seer, 1);
        Assert.True(save.LoadProgressData());
        Assert.Equal(4, Managers.ConfidencePoints.GetPoints(Seer));
        Assert.DoesNotContain("ConfidencePointManager", Text(SaveManager.progressFile));
        Assert.Contains("NavySeerConfidencePoints = 4", Text(SaveManager.permanentProgressFile));

        File.WriteAllText(SaveManager.progressFile, Text(SaveManager.progressFile).Replace("version = " + Application.version, "version = 2023-01-01-1-Ancient"));
        Assert.False(save.LoadProgressData());
        Assert.Equal(0, Managers.ConfidencePoints.GetPoints(Seer));
        Assert.False(Managers.Progress.IsCharacterUnlocked(Seer));
    }

    // J35: from the title menu's Options, the sound panel's arrow (shown with the pointer on its slider) changes the live
    // volume (the title's music with it) and the local options file.
    [Fact]
    public void SoundOptionsChangeTheVolumeAndAreSaved()
    {
        Game.Boot();
        TitleOptions("Sound");
        Assert.Equal("Title", Managers.Music.PlayingClipName);
        var music = Object.FindObjectsOfType<Wizards.Music.MusicAudioSource>().Single(m => m.isPlaying).GetComponent<AudioSource>();
        var panel = Object.FindObjectOfType<SoundPanel>(true);
        Mouse.current.MoveTo(panel.master.transform.position);
        Game.ClickAt(panel.master.leftButton);
        Assert.Equal(0.9f, Managers.Sound.masterVolumeSetting, 3);
        Game.Run(() => Mathf.Approximately(music.volume, 0.6f * 0.9f)); // the music's own setting times master, eased to
        Assert.Contains("masterVolume = 0.9", Text(SaveManager.localOptionsFile));
        Managers.Sound.masterVolumeSetting = 1;
        Assert.True(Managers.Save.LoadOptionsData());
        Assert.Equal(0.9f, Managers.Sound.masterVolumeSetting, 3);
    }

    // J35: the title menu's Options: the video panel applies a window mode, the difficulty panel keeps Hard by Accept and
    // drops a changed setting by Cancel; each is saved in the local options.
    [Fact]
    public void TitleOptionsApplyTheVideoModeAndTheAcceptedDifficulty()
    {
        Game.Boot();
        var screenMode = Screen.fullScreenMode;
        try
        {
            TitleOptions("Video");
            var video = Object.FindObjectOfType<VideoPanel>(true);
            Game.ClickAt(video.fullscreenButton);
            Game.ClickAt(video.applyButton);
            Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
            Game.Run(() => Text(SaveManager.localOptionsFile).Contains("fullscreen = Windowed"));
            Game.ClickAt(Named("Back"));

            Game.ClickAt(Named("Difficulty"));
            var difficulty = Object.FindObjectOfType<DifficultyOptionsPanel>(true);
            Game.ClickAt(Object.FindObjectsOfType<DifficultyModeButton>(true).Single(b => b.difficultyMode == Difficulty.Mode.hard));
            Game.ClickAt(difficulty.acceptButton);
            Assert.Equal(Difficulty.Mode.hard, Managers.Options.difficultyMode);
            Assert.Contains("difficultyMode = hard", Text(SaveManager.localOptionsFile));
            Game.ClickAt(Named("Difficulty"));
            Game.ClickAt(Object.FindObjectsOfType<EnemyDamageButton>(true).Single(b => b.settingValue == Difficulty.EnemyDamage.normal));
            Assert.Equal(Difficulty.Mode.custom, Managers.Options.difficultyMode);
            Game.ClickAt(difficulty.cancelButton);
            Assert.Equal(Difficulty.Mode.hard, Managers.Options.difficultyMode);
            Assert.Equal(Difficulty.EnemyDamage.increased, Managers.Options.enemyDamage);
            Assert.Empty(Game.Errors);
        }
        finally { Screen.fullScreenMode = screenMode; }
    }

    // J35: the gameplay panel's plain dialog font replaces the dialog's typewriter font; the dialog's own panel steps
    // the speed and turns auto-advance on; both are saved in the local options.
    [Fact]
    public void DialogFontAndSpeedAreSetByTheirButtons()
    {
        Game.PlayTo("Dialog_Example", atTitle: () =>
        {
            TitleOptions("Gameplay");
            Game.ClickAt(Object.FindObjectOfType<GameplayOptionsPanel>(true).readableFontButton);
            Assert.True(Managers.Font.useReadableFont);
        });
        DialogSettingsPanel panel = null;
        Game.Run(() => (panel = Object.FindObjectOfType<DialogSettingsPanel>()) != null && Object.FindObjectsOfType<ConversationSpeechBubble>().Length > 0);
        Game.Frames(1);
        Assert.All(Object.FindObjectsOfType<ConversationSpeechBubble>(), b => Assert.Equal("Plain", b.text.font.name));
        Game.ClickAt(panel.speedUp);
        Assert.Equal(3, Managers.DialogSpeed.SelectedSpeed);
        Game.ClickAt(panel.toggleAutoAdvance);
        Assert.True(Managers.DialogSpeed.AutoAdvance);
        var saved = Text(SaveManager.localOptionsFile);
        Assert.Contains("useReadableFont = True", saved);
        Assert.Contains("Speed = 2", saved);
        Assert.Contains("AutoAdvance = True", saved);
        Assert.Empty(Game.Errors);
    }

    // Preset difficulties rebuild their settings on load; only a custom mode keeps its own.
    [Fact]
    public void OnlyCustomDifficultyKeepsItsOwnSettingsAcrossASave()
    {
        Game.Boot();
        var options = Managers.Options;
        options.SetDifficultyMode(Difficulty.Mode.hard);
        options.enemyDamage = Difficulty.EnemyDamage.normal;
        Managers.Save.SaveOptionsData();
        Assert.True(Managers.Save.LoadOptionsData());
        Assert.Equal(Difficulty.Mode.hard, options.difficultyMode);
        Assert.Equal(Difficulty.EnemyDamage.increased, options.enemyDamage);

        options.SetDifficultyMode(Difficulty.Mode.custom);
        options.enemyDamage = Difficulty.EnemyDamage.normal;
        options.TeamHealth = 2;
        Managers.Save.SaveOptionsData();
        options.TeamHealth = 1;
        Assert.True(Managers.Save.LoadOptionsData());
        Assert.Equal(Difficulty.EnemyDamage.normal, options.enemyDamage);
        Assert.Equal(2f, options.TeamHealth);
    }

    // J36: a rebind button takes the next key pressed, and the binding is saved and read back.
    [Fact]
    public void RebindingTakesTheNextKeyAndSavesIt()
    {
        Game.Boot();
        TitleOptions("Controls");
        Game.ClickAt(Named("Rebind"));
        Game.Frames(2);
        var entry = Object.FindObjectsOfType<ControlBindingEntry>().Single(e => e.controlName == "Screenshot");
        Game.ClickAt(entry.keyboardBinding);
        Assert.True(Managers.Input.RebindInProgress);
        Keyboard.current.Press(Key.Y);
        Game.Frames(2);
        Keyboard.current.Release(Key.Y);
        Game.Run(() => !Managers.Input.RebindInProgress);
        Assert.Equal("<Keyboard>/y", Managers.Input.GetBindingForDevice("Screenshot", InputManager.Device.Keyboard)?.effectivePath);
        Assert.Contains("controlOverride[] = Screenshot:<Keyboard>/y", Text(SaveManager.localOptionsFile));

        Game.ClickAt(Object.FindObjectOfType<RebindControlsPanel>().resetButton);
        Assert.Equal("<Keyboard>/t", Managers.Input.GetBindingForDevice("Screenshot", InputManager.Device.Keyboard)?.effectivePath);
        File.WriteAllText(SaveManager.localOptionsFile, "<InputMapping>\n  controlOverride[] = Screenshot:<Keyboard>/y\n</InputMapping>\n");
        Assert.True(Managers.Save.LoadOptionsData());
        Assert.Equal("<Keyboard>/y", Managers.Input.GetBindingForDevice("Screenshot", InputManager.Device.Keyboard)?.effectivePath);
    }
}
