using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using Wizards.Controls;
using Wizards.People;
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

    static void StartSteam() => Assert.True(Managers.Steam.initialized);

    static string Text(string file) => File.ReadAllText(file);

    /// <summary>The live Seers in the loaded level.</summary>
    static Wizard[] Seers() => Lists.RealWizards.Where(w => w != null && w.classSO.character == Seer).Distinct().ToArray();

    static bool InFlashbackTurn() => Managers.Level.InFlashback && Managers.Turn.IsWizardTurn() && Seers().Length > 0;

    // J28: points are spent on a perk, saved, and the perk raises the Seer's health in the next level.
    [Fact]
    public void SpentPerkPointsBuyAPerkThatIsSavedAndAppliedInTheLevel()
    {
        BootWithSeer();
        var perks = Managers.Perks;
        perks.AddPerkPoints(Seer, 1);
        Assert.Equal(1, perks.GetPerkPoints(Seer));
        // What PerkPurchaseButton.OnClicked and the commit button do.
        perks.AddPerkPoints(Seer, -ExampleMetaJobs.SeerHealth.PurchaseCost);
        perks.AcquirePerk(ExampleMetaJobs.SeerHealth);
        Managers.Save.SavePerksData();
        Assert.Contains("acquiredPerk[] = SeerHealth", Text(SaveManager.progressFile));
        Assert.Equal(0, perks.GetPerkPoints(Seer));

        Managers.Save.SaveProgressData();
        Managers.MainMenu.GetComponentInChildren<PlayPanel>(true).OnPlayClick();
        Game.Run(ExampleGame.InFirstTurn, 1500);
        Assert.NotEmpty(Seers());
        Assert.All(Seers(), seer => Assert.Equal(ExampleAssets.Seer.health + 1, seer.maxHealth));
    }

    // Unspent points are capped by what is left to buy; a lost spend is restored from the lifetime total.
    [Fact]
    public void PerkPointsAreCappedByOpenPerksAndRestoredFromTheLifetimeTotal()
    {
        BootWithSeer();
        var perks = Managers.Perks;
        perks.AddPerkPoints(Seer, 5);
        // Only "Sturdy" is open: "Tough" needs it first.
        Assert.Equal(1, perks.GetPerkPoints(Seer));
        perks.AddPerkPoints(Seer, -5);
        perks.AcquirePerk(ExampleMetaJobs.SeerHealth);
        // Lifetime 5, one perk bought: 4 are owed, not the 0 stored.
        perks.ValidatePerkCounts();
        Assert.Equal(1, perks.GetPerkPoints(Seer));
        perks.AcquirePerk(ExampleMetaJobs.SeerToughness);
        Assert.Equal(0, perks.GetPerkPoints(Seer));
        Assert.Equal(5, perks.GetTotalPerkPoints(Seer));
    }

    // J29: temporary perks set in a flashback apply to that level and leave the player's perks alone.
    [Fact]
    public void TemporaryPerksApplyInTheFlashbackLevelOnly()
    {
        BootWithSeer();
        var perks = Managers.Perks;
        perks.AddPerkPoints(Seer, 1);
        Managers.Stage.LoadFlashbackLevel(LevelFile.GetLevelFiles("Meta Unlocks", LevelFile.LevelType.Official)[0]);
        // A campaign level replays after the squad select.
        Game.Click(Managers.InGameMenu.GetComponentInChildren<MissionCharacterSelectPanel>(true).StartButton);
        Game.Run(InFlashbackTurn, 1500);
        Assert.All(Seers(), seer => Assert.Equal(ExampleAssets.Seer.health, seer.maxHealth));

        // QuickPerksButton, then a perk button in temporary mode and the confirm button.
        Managers.InGameMenu.LaunchInMode(MenuMode.quickPerks, true);
        Assert.True(perks.UseTemporaryPerks);
        Assert.Equal(1, perks.GetTempPerkPoints(Seer));
        perks.AcquirePerk(ExampleMetaJobs.SeerHealth, true);
        Assert.Equal(0, perks.GetTempPerkPoints(Seer));
        Managers.Save.SaveProgressData();
        Managers.Level.RestartCurrentLevel();
        Managers.InGameMenu.MenuBack();
        Game.Run(() => InFlashbackTurn() && Seers().All(seer => seer.maxHealth == ExampleAssets.Seer.health + 1), 1500);
        Assert.False(perks.IsAcquired(ExampleMetaJobs.SeerHealth));
        Assert.Equal(1, perks.GetPerkPoints(Seer));
    }

    // J30: confidence points unlock a costume; it is saved, and the Seer wears it in the next level.
    [Fact]
    public void ConfidencePointsUnlockACostumeThatIsSavedAndWornInTheLevel()
    {
        BootWithSeer();
        StartSteam();
        Managers.ConfidencePoints.AddPoints(Seer, 3);
        var panel = Managers.InGameMenu.outfitsPanel;
        panel.SelectCharacter(Seer);
        var rows = panel.GetComponentsInChildren<OutfitCostumeEntry>(true);
        // The DLC costume is not listed: the costume DLC is not owned.
        Assert.Equal(new[] { "Navy", "Captain" }, rows.Select(r => r.costume.saveName));
        var captain = rows.Single(r => r.costume.saveName == "Captain");
        Assert.False(captain.Unlocked);
        captain.OnUnlockClick();
        Assert.Equal(0, Managers.ConfidencePoints.GetPoints(Seer));
        Assert.Equal("Captain", Managers.Characters.GetAssignedCostume(Seer));

        Managers.Save.SaveProgressData();
        string unlocks = Text(SaveManager.permanentProgressFile);
        Assert.Contains("NavySeerCostume[] = Captain", unlocks);
        Assert.Contains("costumeNavySeer = Captain", unlocks);
        Managers.MainMenu.GetComponentInChildren<PlayPanel>(true).OnPlayClick();
        Game.Run(ExampleGame.InFirstTurn, 1500);
        Assert.NotEmpty(Seers());
        Assert.All(Seers(), seer => Assert.Equal(new[] { "Captain" }, seer.myArtPrefab.costumeList.Where(c => c.gameObject.activeSelf).Select(c => c.saveName)));
    }

    // The DLC costume is listed once the DLC is owned; a costume is never bought twice or on credit.
    [Fact]
    public void DlcCostumesNeedTheDlcAndCostumesCostPointsOnce()
    {
        BootWithSeer();
        var points = Managers.ConfidencePoints;
        points.AddPoints(Seer, 2);
        Assert.False(points.UnlockCostume(Seer, "Captain", 3));
        points.AddPoints(Seer, 4);
        Assert.True(points.UnlockCostume(Seer, "Captain", 3));
        Assert.False(points.UnlockCostume(Seer, "Captain", 3));
        Assert.Equal(3, points.GetPoints(Seer));

        Steamworks.SteamApps.TestOwnedDlc.Add(new Steamworks.AppId_t(5));
        try
        {
            Game.Boot();
            StartSteam();
            Managers.InGameMenu.outfitsPanel.SelectCharacter(Seer);
            Assert.Contains("Gala", Managers.InGameMenu.outfitsPanel.GetComponentsInChildren<OutfitCostumeEntry>(true).Select(r => r.costume.saveName));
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

    // J33: the credits map's choice (the Seer advises in Kalan) is saved, and the credits show its outcome only.
    [Fact]
    public void CreditsShowTheOutcomeOfTheCreditsMapsChoice()
    {
        Game.PlayTo(ExampleCampaign.CreditsStage);
        Assert.Contains("SeerConnection", Text(SaveManager.creditsMapFile));
        Game.Frames(2);
        var outcomes = Object.FindObjectsOfType<CreditsOutcome>(true);
        Assert.Equal(new[] { "AdviseInKalan" }, outcomes.Where(o => o.gameObject.activeSelf).Select(o => o.mapItemName));
        Assert.Equal(2, outcomes.Length);
        Assert.Empty(Game.Errors.Where(e => !e.Contains("PerksPanel"))); // the perks panels' buttons: issue 14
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

    // J35: the sound panel's arrow changes the live volume and the local options file.
    [Fact]
    public void SoundOptionsChangeTheVolumeAndAreSaved()
    {
        Game.Boot();
        Managers.MainMenu.SetMenuMode(MenuMode.soundOptions);
        Game.Frames(2);
        var panel = Object.FindObjectOfType<SoundPanel>();
        Assert.NotNull(panel);
        panel.master.OnLeft();
        Assert.Equal(0.9f, Managers.Sound.masterVolumeSetting, 3);
        Assert.Contains("masterVolume = 0.9", Text(SaveManager.localOptionsFile));
        Managers.Sound.masterVolumeSetting = 1;
        Assert.True(Managers.Save.LoadOptionsData());
        Assert.Equal(0.9f, Managers.Sound.masterVolumeSetting, 3);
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
        Managers.MainMenu.SetMenuMode(MenuMode.controlRebind);
        Game.Frames(2);
        var entry = Object.FindObjectsOfType<ControlBindingEntry>().Single(e => e.controlName == "Screenshot");
        Assert.True(entry.keyboardBinding.SimulateClick());
        Assert.True(Managers.Input.RebindInProgress);
        Keyboard.current.Press(Key.Y);
        Game.Frames(2);
        Keyboard.current.Release(Key.Y);
        Game.Run(() => !Managers.Input.RebindInProgress);
        Assert.Equal("<Keyboard>/y", Managers.Input.GetBindingForDevice("Screenshot", InputManager.Device.Keyboard)?.effectivePath);
        Assert.Contains("controlOverride[] = Screenshot:<Keyboard>/y", Text(SaveManager.localOptionsFile));

        Managers.Input.ResetControls();
        Assert.Equal("<Keyboard>/t", Managers.Input.GetBindingForDevice("Screenshot", InputManager.Device.Keyboard)?.effectivePath);
        File.WriteAllText(SaveManager.localOptionsFile, "<InputMapping>\n  controlOverride[] = Screenshot:<Keyboard>/y\n</InputMapping>\n");
        Assert.True(Managers.Save.LoadOptionsData());
        Assert.Equal("<Keyboard>/y", Managers.Input.GetBindingForDevice("Screenshot", InputManager.Device.Keyboard)?.effectivePath);
    }
}
