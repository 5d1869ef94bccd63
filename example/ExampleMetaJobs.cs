// The hub's content for perks, outfits and options: the Seer's perks, the perks panels' prefabs, the Seer's costumes
// (one of them in the costume DLC), the outfits panel's prefabs and the title menu's options panels.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Wizards.People;
using Wizards.Perks;
using Wizards.SaveSystem;
using Wizards.UI;
using static Placeholders;

public static class ExampleMetaJobs
{
    /// <summary>The Seer's two perks on her punch, the second after the first.</summary>
    public static IncreaseAbilityDamage HeavyHands, IronFists;
    /// <summary>The dialog's typewriter font, which the readable-font option replaces.</summary>
    public static TMPro.TMP_FontAsset DialogFont;

    /// <summary>Perks and costumes on the permanent managers and level prefabs; the perks panels' and the outfits panel's prefabs.</summary>
    public static void Build(GameObject permanentEssentials, GameObject essentials)
    {
        var punch = ExampleAssets.Seer.abilityList.Find(a => a is WitchPunch);
        HeavyHands = Perk("SeerHeavyHands", "Heavy Hands", punch);
        IronFists = Perk("SeerIronFists", "Iron Fists", punch, HeavyHands);
        permanentEssentials.GetComponentInChildren<PerkManager>(true).perkList
            = ExampleAssets.Asset<PerkListSO>("Perk List", l => l.perks = new List<CharacterPerk> { HeavyHands, IronFists });
        BuildPerkPanels(essentials);

        var seer = permanentEssentials.GetComponentInChildren<SaveManager>(true).saveablesList
            .Find(s => s.prefabName == "Wizard Seer").GetComponent<Person>().myArtPrefab.transform;
        Costume(seer, "Navy", 0, false, true);
        Costume(seer, "Captain", 1, false, false); // the point a character earns in the campaign (Example Story's 02 Goals)
        Costume(seer, "Gala", 0, true, false);

        // The window, quality and frame settings the video panel applies, saved with the local options.
        Child(permanentEssentials.transform, "VideoSaveSettings").AddComponent<VideoSaveSettings>();
        DialogFont = ExampleAssets.Asset<TMPro.TMP_FontAsset>("Typewriter");
        permanentEssentials.GetComponentInChildren<FontManager>(true).fontReplacements = new List<FontManager.FontReplacement>
            { new FontManager.FontReplacement { toReplace = DialogFont, replaceWith = ExampleAssets.Asset<TMPro.TMP_FontAsset>("Plain") } };
        var speeds = permanentEssentials.GetComponentInChildren<Wizards.Dialog.Speed.DialogSpeedSettings>(true);
        speeds.speedConfigs = new List<Wizards.Dialog.Speed.SpeedConfig> { new(1.5f, 1.5f), new(1, 1), new(0.5f, 0.5f) };
        speeds.defaultSpeedIndex = 1;

        BuildOutfitsPanel(essentials.GetComponentInChildren<OutfitsPanel>(true));
    }

    /// <summary>
    /// The outfits panel's prefabs: a character button (showing the character's points on its picture) and a costume row,
    /// whose select button shows on its background whether the costume is owned and whose unlock button, below it, shows
    /// while the costume can be bought. Each list is a row apart from the other.
    /// </summary>
    static void BuildOutfitsPanel(OutfitsPanel panel)
    {
        panel.outfitCharacterButtonPrefab = ExamplePrefabs.UIPrefab<OutfitCharacterButton>(typeof(Image)).gameObject;
        var row = ExamplePrefabs.UIPrefab<OutfitCostumeEntry>();
        row.costumeButton.gameObject.AddComponent<RoundedPanel>();
        row.costumeButton.gameObject.SetActive(true);
        ((RectTransform)row.unlockButton.transform).anchoredPosition = new Vector2(0, -120);
        panel.outfitButtonPrefab = row.gameObject;
        Row(panel.characterButtonPanel.transform, new Vector2(300, 900));
        Row(panel.outfitButtonPanel.transform, new Vector2(300, 600));
    }

    /// <summary>The title menu's sound and control-rebind panels, as its options menu holds them.</summary>
    public static void BuildTitleOptions(MainMenuScene scene)
    {
        var go = new GameObject("ControlBindingEntry", typeof(RectTransform));
        Host.MakePrefab(go);
        var entry = go.AddComponent<ControlBindingEntry>();
        entry.controlNameText = Add<TMPro.TextMeshProUGUI>(go.transform, "Name");
        entry.mouseBinding = BindingButton(go.transform, "Mouse");
        entry.keyboardBinding = BindingButton(go.transform, "Keyboard");
        entry.GamepadBinding = BindingButton(go.transform, "Gamepad");
        go.AddComponent<HorizontalLayoutGroup>(); // its name and bindings in a row, the entries in a column low enough to fit the screen
        ((RectTransform)go.transform).sizeDelta = new Vector2(400, 20);
        var rebind = Shown(Panel<RebindControlsPanel>(scene.transform));
        rebind.entryPrefab = entry;
        rebind.bindingEntryContainer.gameObject.AddComponent<VerticalLayoutGroup>();
        ((RectTransform)rebind.resetButton.transform).anchoredPosition = new Vector2(700, 0); // Reset apart from the entries
        rebind.resetButton.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
        Panel<SoundPanel>(scene.transform);
        BuildOptionsMenu(scene);
    }

    /// <summary>
    /// The main panel's Options button and the options menu it opens, with the video, gameplay (font),
    /// difficulty, controls and privacy panels; the first-launch privacy panel's data collection toggle.
    /// </summary>
    static void BuildOptionsMenu(MainMenuScene scene)
    {
        var t = scene.transform;
        var main = scene.GetComponentsInChildren<BasicMenuPanel>(true).Single(p => p.menuMode == MenuMode.main);
        MenuButton(main.transform, "Options", MenuMode.options);
        var options = Shown(Panel<OptionsPanel>(t));
        foreach (var (label, mode) in new[] { ("Video", MenuMode.videoSettings), ("Gameplay", MenuMode.gameplayOptions),
            ("Sound", MenuMode.soundOptions), ("Controls", MenuMode.controlOptions), ("Difficulty", MenuMode.difficultyOptions) })
            MenuButton(options.transform, label, mode);
        Opens(options.privacyOptionsButton, MenuMode.privacy);
        MenuButton(options.transform, "Back", MenuMode.main, true);

        var video = Shown(Panel<VideoPanel>(t));
        foreach (var list in new[] { video.resolutionList, video.qualityList }) list.gameObject.SetActive(true);
        MenuButton(video.transform, "Back", MenuMode.main, true);

        var gameplay = Shown(Panel<GameplayOptionsPanel>(t));
        Opens(gameplay.backButton, MenuMode.main, true);
        gameplay.popupOkButton.transform.SetParent(gameplay.commentaryPopup.transform, false);

        var difficulty = Shown(Panel<DifficultyOptionsPanel>(t));
        Opens(difficulty.backButton.AddComponent<MainMenuButton>(), MenuMode.main, true);
        foreach (var mode in new[] { Difficulty.Mode.easy, Difficulty.Mode.normal, Difficulty.Mode.hard })
            DifficultyButton<DifficultyModeButton>(difficulty.transform, mode.ToString()).difficultyMode = mode;
        foreach (var damage in new[] { Difficulty.EnemyDamage.normal, Difficulty.EnemyDamage.increased })
            DifficultyButton<EnemyDamageButton>(difficulty.transform, "Enemy damage " + damage).settingValue = damage;
        foreach (var button in new[] { difficulty.cancelButton, difficulty.acceptButton }) button.transform.SetParent(difficulty.changedButtons.transform, false);
        difficulty.changedButtons.AddComponent<HorizontalLayoutGroup>(); // Cancel and Accept side by side
        foreach (var button in new[] { difficulty.confirmCancelButton, difficulty.confirmAcceptButton }) button.transform.SetParent(difficulty.confirmPopup.transform, false);

        // The sound panel's sliders, sized so the pointer can rest on one and show its arrows.
        var sound = scene.GetComponentInChildren<SoundPanel>(true);
        foreach (var slider in sound.GetComponentsInChildren<SliderButton>(true))
        {
            slider.gameObject.SetActive(true);
            ((RectTransform)slider.transform).sizeDelta = new Vector2(400, 40);
            ((RectTransform)slider.leftButton.transform).anchoredPosition = new Vector2(-170, 0); // its arrows at its ends, off the bar
            ((RectTransform)slider.rightButton.transform).anchoredPosition = new Vector2(170, 0);
        }
        MenuButton(Shown(sound).transform, "Back", MenuMode.main, true);

        var controls = Shown(Panel<ControlOptionsPanel>(t));
        MenuButton(controls.transform, "Rebind", MenuMode.controlRebind);
        MenuButton(controls.transform, "Back", MenuMode.main, true);

        MenuButton(Shown(Panel<PrivacyMenuPanel>(t)).transform, "Back", MenuMode.main, true);
        Shown(scene.GetComponentInChildren<FirstLaunchMenuPanel>(true));
    }

    /// <summary>The dialog scene's speed and auto-advance panel, which fades in when the pointer comes near.</summary>
    public static void BuildDialogSettings(Transform canvas)
    {
        var go = Child(canvas, "DialogSettingsPanel", true);
        ((RectTransform)go.transform).anchoredPosition = new Vector2(1700, 900); // its buttons in a column, apart from the choices
        go.AddComponent<VerticalLayoutGroup>();
        go.AddComponent<RectDistanceFadeSource>();
        var panel = go.AddComponent<DialogSettingsPanel>();
        Fill(panel, go.transform, null);
        Shown(panel);
    }

    /// <summary>The panel with the buttons its placeholders hold shown; the panel's code hides the ones it does not offer.</summary>
    static T Shown<T>(T panel) where T : Component
    {
        foreach (var button in panel.GetComponentsInChildren<Button>(true)) button.gameObject.SetActive(true);
        return panel;
    }

    static MainMenuButton MenuButton(Transform parent, string label, MenuMode mode, bool back = false)
        => Opens(Child(parent, label, true).AddComponent<MainMenuButton>(), mode, back);

    /// <summary>A button set up in the inspector to open a menu mode, or to go back.</summary>
    static MainMenuButton Opens(MainMenuButton button, MenuMode mode, bool back = false)
    {
        button.actionType = back ? MainMenuButton.ButtonAction.Back : MainMenuButton.ButtonAction.MenuMode;
        button.menuMode = mode;
        return button;
    }

    /// <summary>A difficulty mode or setting button with the rounded background it fades.</summary>
    static T DifficultyButton<T>(Transform parent, string label) where T : Button
    {
        var go = Child(parent, label, true);
        go.AddComponent<RoundedPanel>();
        var button = go.AddComponent<T>();
        button.myText = Add<TMPro.TextMeshProUGUI>(go.transform, "Text");
        button.myText.text = label;
        return button;
    }

    static T Panel<T>(Transform parent) where T : AbstractMenuPanel
    {
        var go = Child(parent, typeof(T).Name, true);
        go.SetActive(false);
        ((RectTransform)go.transform).anchoredPosition = new Vector2(900, 900); // its buttons in a column, each in its own place
        go.AddComponent<VerticalLayoutGroup>();
        var panel = go.AddComponent<T>();
        Fill(panel, panel.transform, null);
        return panel;
    }

    static RebindButton BindingButton(Transform parent, string name)
    {
        var go = Child(parent, name, true);
        go.AddComponent<RoundedPanel>();
        ((RectTransform)go.transform).sizeDelta = new Vector2(100, 20);
        var button = go.AddComponent<RebindButton>();
        Fill(button, go.transform, null, 1);
        return button;
    }

    static IncreaseAbilityDamage Perk(string saveName, string displayName, AbilitySO ability, params CharacterPerk[] prerequisites)
        => ExampleAssets.Asset<IncreaseAbilityDamage>(displayName, p =>
        {
            p.saveName = saveName;
            p.displayName = displayName;
            p.applicableCharacter = CharacterNames.NavySeer;
            p.applicableAbility = ability;
            p.damageIncrease = 1;
            p.prerequisites = new List<CharacterPerk>(prerequisites);
        });

    /// <summary>
    /// The perks panels' prefabs: the character buttons (the hub's shows the XP bar, the quick panel's the points), the
    /// ability rows (the hub's holds its perk buttons, the quick panel's takes those it makes) and the perk buttons.
    /// Each list is a row laid out apart from the others, and each panel's Commit, Rewind and Back a column (the quick panel's
    /// in its button bars, its confirmation's Accept and Cancel a row), as the scene places them, so the pointer finds one button.
    /// </summary>
    static void BuildPerkPanels(GameObject essentials)
    {
        var perks = essentials.GetComponentInChildren<PerksPanel>(true);
        perks.perkCharacterButtonPrefab = ExamplePrefabs.UIPrefab<PerkCharacterButton>().gameObject;
        perks.perkCharacterLevelUpButtonPrefab = ExamplePrefabs.UIPrefab<PerkCharacterLevelUpButton>().gameObject;
        perks.perkButtonPrefab = PerkButton(false).gameObject;
        var ability = ExamplePrefabs.UIPrefab<PerkAbilityButton>();
        var row = Child(ability.transform, "Perks", true).transform;
        for (int i = 0; i < 3; i++) ability.perkButtons.Add(PerkButton(false, row));
        Row(row, new Vector2(150, 0));
        perks.perkAbilityButtonPrefab = ability.gameObject;
        Row(perks.characterButtonPanel.transform, new Vector2(300, 900));
        Row(perks.perksByAbilityList.transform, new Vector2(300, 600));
        Row(perks.perkList.transform, new Vector2(300, 300));
        Column(Child(perks.transform, "Buttons", true).transform, new Vector2(1300, 900), perks.perkCommitButton, perks.perkRewindButton,
            perks.perkBackButton, perks.devResetPerksButton, perks.savePerkProgressButton);

        var quick = essentials.GetComponentInChildren<QuickPerksPanel>(true);
        var characterButton = ExamplePrefabs.UIPrefab<PerkCharacterButton>();
        characterButton.quickPerksMenu = true;
        characterButton.shrinkToSize = 60; // the characters not shown stand smaller
        quick.perkCharacterButtonPrefab = characterButton.gameObject;
        quick.perkButtonPrefab = PerkButton(true).gameObject;
        // The button bars the panel shows (editable or read-only) and the confirmation popup, which hides both, each apart.
        Column(quick.saveableButtonPanel.transform, new Vector2(1300, 900), quick.perkCommitButton, quick.perkRewindButton, quick.perkBackButton);
        Column(quick.readOnlyButtonPanel.transform, new Vector2(1300, 900), quick.resumeButton);
        Row(quick.confirmationPopup.transform, new Vector2(1300, 500), quick.confirmAcceptButton, quick.confirmCancelButton);
        // The suggested points stand on a line of their own in the points panel, which the panel hides when the stage suggests none.
        quick.suggestedLabel.transform.SetParent(Child(quick.pointsPanel.transform, "Suggested", true).transform, false);
        var panel = ExamplePrefabs.UIPrefab<PerkAbilityPanel>(typeof(Image));
        Row(panel.buttonContainer, new Vector2(150, 0));
        quick.perkAbilityPanelPrefab = panel.gameObject;
        Row(quick.characterButtonPanel.transform, new Vector2(300, 900));
        Row(quick.perksByAbilityList.transform, new Vector2(300, 600));
    }

    /// <summary>A perk button (a prefab, or one of an ability row's) with its gamepad anchor, whose binding its Update sets.</summary>
    static PerkPurchaseButton PerkButton(bool quick, Transform row = null)
    {
        var button = row == null ? ExamplePrefabs.UIPrefab<PerkPurchaseButton>() : Child(row, "Perk", true).AddComponent<PerkPurchaseButton>();
        button.quickPerksMenu = quick;
        Fill(button, button.transform, button.transform);
        button.myAbilityBar = null; // the row it stands in, which AssignPerk finds
        var anchor = Child(button.transform, "GamepadAnchor", true);
        anchor.AddComponent<Image>();
        Fill(anchor.AddComponent<ButtonGamepadAnchor>(), anchor.transform, null, 1);
        return button;
    }

    /// <summary>A list at its place (relative to its parent) holding the items given, its active children in a row (or a column), as the scene's layout group lays them out.</summary>
    static void Row(Transform list, Vector2 position, params Component[] items) => Lay<HorizontalLayoutGroup>(list, position, items);
    static void Column(Transform list, Vector2 position, params Component[] items) => Lay<VerticalLayoutGroup>(list, position, items);

    static void Lay<T>(Transform list, Vector2 position, Component[] items) where T : HorizontalOrVerticalLayoutGroup
    {
        foreach (var item in items) item.transform.SetParent(list, false);
        ((RectTransform)list).anchoredPosition = position;
        if (list.GetComponent<T>() == null) list.gameObject.AddComponent<T>();
    }

    static void Costume(Transform art, string name, int cost, bool special, bool worn)
    {
        var costume = Child(art, name).AddComponent<Costume>();
        costume.saveName = costume.displayName = name;
        costume.unlockCost = cost;
        costume.special = special;
        costume.gameObject.SetActive(worn);
    }
}
