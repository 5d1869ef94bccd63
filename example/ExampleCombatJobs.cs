// What the fights of the "Combat Drills" mission need: a gunman who plans a tracking shot and fires it when the
// wizards foresee, and the turn buttons (Foresee, End Turn) the player presses. Its level is in
// StreamingAssets/Levels/Combat Drills.
using System.Collections.Generic;
using UnityEngine;
using Wizards.People;
using Wizards.SaveSystem;
using static Placeholders;

public static class ExampleCombatJobs
{
    public const string Mission = "Combat Drills";
    public static ClassData Gunman;

    /// <summary>After the assets and both Essentials prefabs are built, before any scene loads.</summary>
    public static void Build()
    {
        Gunman = Character("Gunman", 3, 1, ExampleAssets.Asset<PredictedShootWizard>("Tracking Shot",
            a => { a.displayName = "Tracking Shot"; a.standardDamage = 1; a.range = 6; a.adaptive = true; }), ExampleAssets.Cop.abilityList[0]);
        ((PredictedShootWizard)Gunman.abilityList[0]).beamObject = null; // a shot without a drawn beam
        ExampleGame.PermanentEssentials.GetComponentInChildren<SaveManager>(true).saveablesList.AddRange(new[]
        {
            ExampleLevelPrefabs.Person<Enemy>("Enemy Gunman", Gunman, "Enemies"),
        });

        // The turn buttons sit in the sliding turn button area.
        var ui = ExampleGame.Essentials.GetComponentInChildren<UIManager>(true);
        var area = ui.turnButtonArea;
        for (var t = area.transform; t != null; t = t.parent) t.gameObject.SetActive(true);
        area.curve = AnimationCurve.Linear(0, 0, 1, 1);
        area.actionsWarningText = Add<TMPro.TextMeshProUGUI>(area.actionsWarning.transform, "Text");
        area.wizardsOutsideRoomNoticeText = Add<TMPro.TextMeshProUGUI>(area.wizardsOutsideRoomNotice.transform, "Text");
        // The objectives panel's entries show an icon beside their text.
        foreach (var panel in ExampleGame.Essentials.GetComponentsInChildren<InstructionPanel>(true))
        {
            Add<UnityEngine.UI.Image>(panel.entryPrefab.transform, "Icon");
            panel.entryPrefab.text ??= Add<TMPro.TextMeshProUGUI>(panel.entryPrefab.transform, "Text");
        }
        var foresee = TurnButton<PreviewButton>(area.transform);
        foresee.buttonArea = area;
        ui.forseeButton = foresee;
        for (var t = ui.commitButton.transform; t != null; t = t.parent) t.gameObject.SetActive(true);
        ui.commitButton.gameObject.AddComponent<RoundedPanel>();
        ui.commitButton.buttonArea = area;
    }

    static ClassData Character(string name, int health, int actionPoints, params AbilitySO[] abilities)
    {
        var data = ExampleAssets.Asset<ClassData>(name, d => { d.className = d.personalName = name; d.character = CharacterNames.None; d.health = health; d.actionPointsPerTurn = actionPoints; d.mana = 2; d.moveRange = 4; });
        data.abilityList = new List<AbilitySO>(abilities);
        return data;
    }

    static T TurnButton<T>(Transform area) where T : Button
    {
        var go = Child(area, typeof(T).Name, true);
        go.AddComponent<RoundedPanel>();
        var button = go.AddComponent<T>();
        Fill(button, button.transform, ExampleGame.Essentials.transform, 2);
        return button;
    }
}
