// What the fights need beyond the first turn: the enemies' planned shot, the witch's stunning punch, the
// conditions the status list holds, and the turn buttons (Foresee, End Turn, Rewind, Restart) the player presses.
using System.Linq;
using UnityEngine;
using Wizards.People;
using static Placeholders;

public static class ExampleCombatJobs
{
    /// <summary>After the assets and both Essentials prefabs are built, before any scene loads.</summary>
    public static void Build()
    {
        // The cop plans a tracking shot in the wizards' turn and fires it when they foresee; its plain shot stays for the enemy turn.
        ExampleAssets.Cop.abilityList.Insert(0, ExampleAssets.Asset<PredictedShootWizard>("Tracking Shot",
            a => { a.displayName = "Tracking Shot"; a.standardDamage = 1; a.range = 6; a.adaptive = true; }));
        ExampleAssets.Witch.abilityList[0].Set("stunAmount", 1);

        var statusList = ExampleGame.PermanentEssentials.GetComponentInChildren<StatusItemManager>(true).statusDataList;
        var status = statusList.assets.Where(s => s.name != "Stunned").ToList();
        statusList.Set("list", status);
        status.Add(ExampleAssets.Asset<StunnedCondition>("Stunned", c => { c.displayName = "Stunned"; c.showCount = true; }).Set("saveName", "Stunned"));
        status.Add(ExampleAssets.Asset<PoisonedCondition>("Poisoned", c => c.displayName = "Poisoned").Set("saveName", "Poisoned"));

        // The turn buttons sit in the sliding turn button area.
        var ui = ExampleGame.Essentials.GetComponentInChildren<UIManager>(true);
        var area = ui.turnButtonArea;
        area.transform.SetParent(ui.transform, false); // its placeholder was made under the commit button, which moves into it below
        for (var t = area.transform; t != null; t = t.parent) t.gameObject.SetActive(true);
        var foresee = TurnButton<PreviewButton>(area.transform, ExampleGame.Essentials.transform);
        foresee.buttonArea = area;
        ui.forseeButton = foresee;
        ui.commitButton.transform.SetParent(area.transform, false);
        ui.commitButton.gameObject.SetActive(true);
        ui.commitButton.buttonArea = area;
        TurnButton<RewindButton>(area.transform, ExampleGame.Essentials.transform);
        TurnButton<RestartButton>(area.transform, ExampleGame.Essentials.transform);
    }

    static T TurnButton<T>(Transform area, Transform root) where T : Button
    {
        var button = Child(area, typeof(T).Name, true).AddComponent<T>();
        Fill(button, button.transform, root, 1);
        return button;
    }
}
