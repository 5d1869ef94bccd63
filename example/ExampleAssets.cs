// The ScriptableObject assets the inspector would hold: the stage list, the gameplay scene list, the
// characters' ClassData with their abilities.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Wizards.People;
using Wizards.SaveSystem;
using Wizards.Stages;
using static Placeholders;

public static class ExampleAssets
{
    public static StageListSO StageList { get; private set; }
    public static SceneListSO GameplayScenes { get; private set; }
    public static ClassData Seer, Witch, Cop;
    /// <summary>Holds the blank art the assets point at (effects, icons): a prefab root, out of every scene.</summary>
    public static Transform Store { get; private set; }

    public static void Build()
    {
        var store = new GameObject("Assets");
        Host.MakePrefab(store);
        Store = store.transform;
        Seer = Character("Seer", CharacterNames.NavySeer, 6, 2, Asset<WitchPunch>("Punch", a => { a.displayName = "Punch"; a.standardDamage = 2; }));
        Witch = Character("Witch", CharacterNames.WitchCop, 6, 2, Asset<WitchPunch>("Punch", a => { a.displayName = "Punch"; a.standardDamage = 2; }));
        Cop = Character("Cop", CharacterNames.None, 3, 1, Asset<ShootWizard>("Shoot", a => { a.displayName = "Shoot"; a.standardDamage = 1; a.range = 6; }));
        ExampleTacticsJobs.AddPoisonDart(Seer);

        GameplayScenes = ScriptableObject.CreateInstance<SceneListSO>();
        GameplayScenes.name = "GameplayScenes";
        GameplayScenes.defaultScene = ExamplePrefabs.Scene(ExampleGame.OfficeScene);
        GameplayScenes.scenes = new List<SceneReference> { ExamplePrefabs.Scene(ExampleGame.OfficeScene) };

        StageList = ScriptableObject.CreateInstance<StageListSO>();
        StageList.name = "StageList";
        var dialog = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Assets", "Example Dialog.json")));
        dialog.name = "Example Dialog";
        // The campaign as a player plays it from New Game: the example mission and its dialog, the missions the
        // jobs play (the Example Mission's first level recruits the Seer and the Witch), a Perks stage, the map,
        // the credits map and the credits, a generated mission, then the campaign's end, which unlocks the dream.
        StageList.actList = new List<StageListSO.Act>
        {
            new StageListSO.Act { stages = new List<LoadableStage>
            {
                Mission("Game_Example", ExampleGame.Mission),
                Stage("Dialog_Example", StageType.Dialog).Set("stageDialogFile", dialog).Set("scene", ExamplePrefabs.Scene(ExampleGame.DialogScene)),
                Mission("Game_MetaUnlocks", "Meta Unlocks"),
                Mission("Game_TacticsExamples", ExampleTacticsJobs.Mission),
                Mission("Game_CombatDrills", ExampleCombatJobs.Mission),
                Mission("Game_ReinforcementDrills", ExampleCombatJobs.DoorMission),
                Mission("Game_ExampleStory", "Example Story"),
                // Points for the recruited characters (PerkManager.experienceData shares them out).
                Stage("Perk_ExampleStory", StageType.Perks),
                Stage(ExampleMapJobs.StageID, StageType.Map).Set("stageData", ExampleMapJobs.Script),
                Stage(ExampleCampaign.CreditsMapStage, StageType.MapCredits).Set("stageData", ExampleCampaign.CreditsScript)
                    .Set("scene", ExamplePrefabs.Scene(ExampleCampaign.CreditsMapScene)),
                Stage(ExampleCampaign.CreditsStage, StageType.Scene).Set("scene", ExamplePrefabs.Scene(ExampleCampaign.CreditsScene)),
                // A mission generated from a recipe (ExampleToolsJobs.BuildGenerator fills it in).
                Stage(ExampleToolsJobs.GeneratedStage, StageType.Generated).Set("stageRecipe", Asset<Wizards.LevelBuilding.MissionRecipe>(ExampleToolsJobs.Recipe)),
                // The campaign's end stage, which StageManager looks for by this ID.
                Stage("SdMsn_3ProvingGroundsUnlock", StageType.MissionUnlock).Set("stageMissionUnlock", Asset<UnlockableMission>("Proving Grounds")),
            } },
        };
    }

    /// <summary>A gameplay stage on a shipped mission, a mission briefing of its own.</summary>
    static LoadableStage Mission(string id, string folder)
        => Stage(id, StageType.Gameplay).Set("stageData", folder).Set("missionBriefStart", true).Set("missionDebriefEnd", true);

    /// <summary>A character: one attack (every person also gets Move), with health, action points and mana.</summary>
    static ClassData Character(string name, CharacterNames character, int health, int actionPoints, AbilitySO attack)
    {
        var data = ScriptableObject.CreateInstance<ClassData>();
        data.name = data.className = data.personalName = name;
        data.character = character;
        data.health = health;
        data.actionPointsPerTurn = actionPoints;
        data.mana = 2;
        data.moveRange = 4;
        data.abilityList = new List<AbilitySO> { attack }; // Move comes from PrefabManager.moveAbilityMaster
        Fill(data, Store, null, 1);
        return data;
    }

    public static T Asset<T>(string name, Action<T> set = null) where T : ScriptableObject
    {
        var asset = ScriptableObject.CreateInstance<T>();
        asset.name = name;
        set?.Invoke(asset);
        Fill(asset, Store, null, 1);
        return asset;
    }

    /// <summary>The status items the code looks up by name (Managers.StatusItems["Damage"], …).</summary>
    public static StatusDataListSO StatusList()
    {
        var list = new List<StatusData>();
        foreach (var name in new[] { "ActionPoints", "AddActionPoint", "AddMana", "Armour", "BeamOverwatch", "Big", "ChargeKnockback", "Damage",
            "Gasmask", "Globbed", "Health", "Knockback", "Mana", "Neutralised", "None", "Perk", "Shaken", "Spiky", "Stability", "Stunned",
            "UsesPerLevel", "UsesPerTurn" })
            list.Add(Asset<StatusData>(name, d => { d.displayName = name; d.colour = Color.white; }).Set("saveName", name));
        list.Add(ExampleTacticsJobs.Poisoned);
        return Asset<StatusDataListSO>("Status Items").Set("list", list);
    }

    /// <summary>One asset per value of an enum (a config per tile sprite type, …).</summary>
    public static T[] All<T, E>(Action<T, E> set) where T : ScriptableObject where E : Enum
    {
        var list = new List<T>();
        foreach (E value in Enum.GetValues(typeof(E))) list.Add(Asset<T>(value.ToString(), a => set(a, value)));
        return list.ToArray();
    }

    static LoadableStage Stage(string id, StageType type)
        => new LoadableStage { stageID = id, displayName = id }.Set("stageType", type).Set("scene", new SceneReference().Set("sceneName", ""))
            .Set("stageChatUnlock", new List<Wizards.SaveSystem.UnlockableChat>()).Set("requiresFlag", "").Set("stageData", "").Set("completionAchievement", "");
}
