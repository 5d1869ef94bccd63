// The hub's content for perks, outfits and options: the Seer's perks, the perks panels' prefabs, the Seer's costumes
// (one of them in the costume DLC), the outfits panel's prefabs and the title menu's sound and rebind panels.
using System.Collections.Generic;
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
        Costume(seer, "Captain", 3, false, false);
        Costume(seer, "Gala", 0, true, false);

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
        Row(panel.characterButtonPanel.transform, 150).Set("position", new Vector2(300, 900));
        Row(panel.outfitButtonPanel.transform, 150).Set("position", new Vector2(300, 600));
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
        Panel<RebindControlsPanel>(scene.transform).entryPrefab = entry;
        Panel<SoundPanel>(scene.transform);
    }

    static T Panel<T>(Transform parent) where T : AbstractMenuPanel
    {
        var go = Child(parent, typeof(T).Name, true);
        go.SetActive(false);
        var panel = go.AddComponent<T>();
        Fill(panel, panel.transform, null);
        return panel;
    }

    static RebindButton BindingButton(Transform parent, string name)
    {
        var go = Child(parent, name, true);
        go.AddComponent<RoundedPanel>();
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
    /// Each list is a row laid out apart from the others, as the scene places them, so the pointer finds one button.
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
        Row(row, 150).Set("position", new Vector2(150, 0));
        perks.perkAbilityButtonPrefab = ability.gameObject;
        Row(perks.characterButtonPanel.transform, 150).Set("position", new Vector2(300, 900));
        Row(perks.perksByAbilityList.transform, 150).Set("position", new Vector2(300, 600));
        Row(perks.perkList.transform, 150).Set("position", new Vector2(300, 300));

        var quick = essentials.GetComponentInChildren<QuickPerksPanel>(true);
        var characterButton = ExamplePrefabs.UIPrefab<PerkCharacterButton>();
        characterButton.quickPerksMenu = true;
        characterButton.shrinkToSize = 60; // the characters not shown stand smaller
        quick.perkCharacterButtonPrefab = characterButton.gameObject;
        quick.perkButtonPrefab = PerkButton(true).gameObject;
        foreach (var button in new[] { quick.confirmAcceptButton, quick.confirmCancelButton }) button.transform.SetParent(quick.confirmationPopup.transform, false);
        // The suggested points stand on a line of their own in the points panel, which the panel hides when the stage suggests none.
        quick.suggestedLabel.transform.SetParent(Child(quick.pointsPanel.transform, "Suggested", true).transform, false);
        var panel = ExamplePrefabs.UIPrefab<PerkAbilityPanel>(typeof(Image));
        Row(panel.buttonContainer, 150).Set("position", new Vector2(150, 0));
        quick.perkAbilityPanelPrefab = panel.gameObject;
        Row(quick.characterButtonPanel.transform, 150).Set("position", new Vector2(300, 900));
        Row(quick.perksByAbilityList.transform, 150).Set("position", new Vector2(300, 600));
        // The level's button to the quick perks panel, shown in a flashback.
        var ui = essentials.GetComponentInChildren<UIManager>(true).transform;
        var quickButton = Child(ui, "QuickPerksButton", true).AddComponent<QuickPerksButton>();
        Fill(quickButton, quickButton.transform, null, 1);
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

    static ExampleRow Row(Transform list, float step) => (list.GetComponent<ExampleRow>() ?? list.gameObject.AddComponent<ExampleRow>()).Set("step", step);

    static void Costume(Transform art, string name, int cost, bool special, bool worn)
    {
        var costume = Child(art, name).AddComponent<Costume>();
        costume.saveName = costume.displayName = name;
        costume.unlockCost = cost;
        costume.special = special;
        costume.gameObject.SetActive(worn);
    }
}

/// <summary>
/// The layout the scene gives a list (Unity's layout groups, which the stand-in leaves unplaced): the list at its
/// place (relative to its parent), its active children in a row, step apart.
/// </summary>
public class ExampleRow : MonoBehaviour
{
    [SerializeField] float step;
    [SerializeField] Vector2 position;

    void LateUpdate()
    {
        ((RectTransform)transform).anchoredPosition = position;
        int i = 0;
        foreach (Transform child in transform)
            if (child.gameObject.activeSelf && child is RectTransform rect) rect.anchoredPosition = new Vector2(step * i++, 0);
    }
}
