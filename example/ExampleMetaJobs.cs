// The hub's content for perks, outfits and options: the Seer's perks, the Seer's costumes (one of them
// in the costume DLC), the outfits panel's costume rows and the title menu's sound and rebind panels.
using System.Collections.Generic;
using UnityEngine;
using Wizards.People;
using Wizards.Perks;
using Wizards.SaveSystem;
using Wizards.UI;
using static Placeholders;

public static class ExampleMetaJobs
{
    public static HealthBoostPerk SeerHealth, SeerToughness;

    /// <summary>Perks and costumes on the permanent managers and level prefabs; the costume rows of the in-game menu's outfits panel.</summary>
    public static void Build(GameObject permanentEssentials, GameObject essentials)
    {
        SeerHealth = Perk("SeerHealth", "Sturdy");
        SeerToughness = Perk("SeerToughness", "Tough", SeerHealth);
        permanentEssentials.GetComponentInChildren<PerkManager>(true).perkList
            = ExampleAssets.Asset<PerkListSO>("Perk List", l => l.perks = new List<CharacterPerk> { SeerHealth, SeerToughness });

        var seer = permanentEssentials.GetComponentInChildren<SaveManager>(true).saveablesList
            .Find(s => s.prefabName == "Wizard Seer").GetComponent<Person>().myArtPrefab.transform;
        Costume(seer, "Navy", 0, false, true);
        Costume(seer, "Captain", 3, false, false);
        Costume(seer, "Gala", 0, true, false);

        // The outfits panel's costume rows: a select and an unlock button.
        essentials.GetComponentInChildren<OutfitsPanel>(true).outfitButtonPrefab = ExamplePrefabs.UIPrefab<OutfitCostumeEntry>().gameObject;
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

    static HealthBoostPerk Perk(string saveName, string displayName, params CharacterPerk[] prerequisites)
        => ExampleAssets.Asset<HealthBoostPerk>(displayName, p =>
        {
            p.saveName = saveName;
            p.displayName = displayName;
            p.applicableCharacter = CharacterNames.NavySeer;
            p.prerequisites = new List<CharacterPerk>(prerequisites);
        });

    static void Costume(Transform art, string name, int cost, bool special, bool worn)
    {
        var costume = Child(art, name).AddComponent<Costume>();
        costume.saveName = costume.displayName = name;
        costume.unlockCost = cost;
        costume.special = special;
        costume.gameObject.SetActive(worn);
    }
}
