// The level prefabs (corridor floor, starting position, intel) of the "Tactics Examples" mission, where
// wizards deploy from a corridor and collect intel, with the intel art's model and the class panels' mana
// pips. Its level is written with the game's own writer: `dotnet run --project example -- --write-levels`.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Wizards.Interactive;
using Wizards.LevelBuilding;
using Wizards.People;
using Wizards.SaveSystem;

public static class ExampleTacticsJobs
{
    public const string Mission = "Tactics Examples";

    /// <summary>The level prefabs SaveManager.saveablesList adds for this mission.</summary>
    public static IEnumerable<PrefabSaveBehaviour> Prefabs()
    {
        yield return ExampleLevelPrefabs.Tile("Dark Floor", TileType.DarkFloor, "Dark Ground", new Vector3(0, -0.05f, 0), new Vector3(1, 0.1f, 1));
        var start = new GameObject("Starting Position");
        Host.MakePrefab(start);
        start.AddComponent<StartingPosition>();
        var save = start.AddComponent<PrefabSaveBehaviour>();
        save.prefabName = start.name;
        yield return save;

        var intel = new GameObject("Intel");
        Host.MakePrefab(intel);
        var tile = intel.AddComponent<PlaceholderTile>();
        tile.type = TileType.Intel;
        tile.prefabName = intel.name;
        var item = intel.AddComponent<Intel>();
        item.abilityMaster = ExampleAssets.Asset<UseIntel>("Use Intel", a => { a.displayName = "Use Intel"; a.isContextAbility = true; a.range = 1; });
        item.abilityMaster.myInteractible = null; // the master asset has none: each use gets its interactible (Interactible)
        item.displayName = "Intel";
        item.saveName = "intel";
        item.alwaysGrantsMana = true;
        yield return tile;
    }

    /// <summary>The Poisoned condition of the status list (made with the assets at each boot).</summary>
    public static PoisonedCondition Poisoned { get; private set; }

    /// <summary>The Seer's Poison Dart: a beam that leaves its target Poisoned, 1 damage in each foresee phase.</summary>
    public static void AddPoisonDart(ClassData seer)
    {
        Poisoned = ExampleAssets.Asset<PoisonedCondition>("Poisoned", c => { c.displayName = "Poisoned"; c.colour = Color.green; }).Set("saveName", "Poisoned");
        Poisoned.personPFXPrefab = null; // no particles on the poisoned
        var dart = ExampleAssets.Asset<BeamAttack>("Poison Dart", a => { a.displayName = "Poison Dart"; a.conditionToApply = Poisoned; });
        dart.beamObject = null; // a shot without a drawn beam
        seer.abilityList.Add(dart);
    }

    /// <summary>The intel art tiles' model, which Intel hides once used.</summary>
    public static void AddIntelModels(ArtManager art)
    {
        foreach (var set in new List<Tileset>(art.levelTilesets) { art.buildingTileset })
            foreach (var tile in set.tiles)
                if (tile.type == TileType.Intel) Placeholders.Child(tile.transform, "IntelPlaceholder");
    }

    /// <summary>
    /// The enemy ability panel beside the info panel (hovering an enemy shows its conditions in one, its attack in
    /// the other), and each panel's secondary text in a panel of its own, which InfoPanel hides when there is none.
    /// </summary>
    public static void BuildInfoPanels(UIManager ui)
    {
        ui.enemyAbilityPanel = Placeholders.Child(ui.infoPanel.transform.parent, "enemyAbilityPanel", true).AddComponent<InfoPanel>();
        Placeholders.Fill(ui.enemyAbilityPanel, ui.enemyAbilityPanel.transform, ui.enemyAbilityPanel.transform, 1);
        foreach (var panel in new[] { ui.infoPanel, ui.enemyAbilityPanel })
            panel.secondaryContent.transform.SetParent(Placeholders.Child(panel.transform, "Secondary Panel", true).transform, false);
    }

    /// <summary>The class panel's mana pips: one a mana point the wizard holds.</summary>
    public static void AddManaPips(GameObject classPanel)
    {
        for (int i = 0; i < 4; i++)
        {
            var pip = Placeholders.Add<ManaPip>(classPanel.transform);
            Placeholders.Fill(pip, pip.transform, classPanel.transform, 1);
            classPanel.GetComponent<ClassPanel>().manaPips.Add(pip);
        }
    }

    /// <summary>
    /// '#' wall, '.' floor, ',' corridor floor, 'P' starting position (on corridor floor), 'S' the Seer in the
    /// corridor, 'W' the Witch in the room, 'I' intel, 'E' enemy (beside the Witch); the first row is the highest z.
    /// </summary>
    static readonly string[] corridor = { "#########", "#.......#", "#....E..#", "#..I.W..#", "#P,S,,,P#", "#########" };

    /// <summary>After ExampleLevels.Write: lays the mission's level out from the prefabs and saves it.</summary>
    public static void WriteLevels()
    {
        SceneManager.LoadScene(ExampleGame.OfficeScene);
        ExampleGame.RunFrames(2);
        ExampleLevels.Lay(corridor, darkFloor: "PS,");
        Managers.Save.SaveLevelFromEditor(new LevelFile(Mission, "01 Corridor"), "Corridor", "Deploy from the corridor and collect the intel.", true);
    }
}
