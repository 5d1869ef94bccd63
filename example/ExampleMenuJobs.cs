// The menus between and around the levels: the in-game menu panels InGameMenuManager hosts (pause menu,
// level end, chapter select, dreams, perks, chats, outfits, squad select) and the meta-menu hub scene
// with its three additive sub-scenes.
using UnityEngine;
using UnityEngine.SceneManagement;
using Wizards.UI;
using static Placeholders;

public static class ExampleMenuJobs
{
    public const string PerksScene = "Scene-Perks", OutfitScene = "Scene-Outfit", MapScene = "Scene-Map";

    /// <summary>The panels under the Essentials prefab's InGameMenuManager (its Awake collects them).</summary>
    public static void BuildInGameMenu(GameObject essentials)
    {
        var host = essentials.GetComponentInChildren<InGameMenuManager>(true).transform;
        Panel<MainMenuPanel>(host);
        var end = Panel<LevelEndPanel>(host);
        end.portraitPrefab = ExamplePrefabs.UIPrefab<LevelEndCharacterPortrait>().gameObject;
        end.objectivePrefab = ExamplePrefabs.UIPrefab<LevelEndObjectiveResult>().gameObject;
        end.statPrefab = ExamplePrefabs.UIPrefab<LevelEndStatItem>().gameObject;
        Panel<ChapterSelectPanel>(host);
        Panel<DreamsPanel>(host);
        Panel<MissionSelectPanel>(host);
        var squad = Panel<MissionCharacterSelectPanel>(host);
        var slot = ExamplePrefabs.UIPrefab<MissionCharacterSelectSlot>();
        slot.characterButtonPrefab = ExamplePrefabs.UIPrefab<MissionCharacterSelectButton>().gameObject;
        squad.characterSelectPrefab = slot.gameObject;
        var perks = Panel<PerksPanel>(host).perksByAbilityList;
        perks.AddComponent<CanvasGroup>();
        perks.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
        Panel<QuickPerksPanel>(host);
        Panel<PerkRatingsPanel>(host);
        Panel<ChatSelectPanel>(host);
        Panel<OutfitsPanel>(host);
    }

    /// <summary>The hub scene's MetaMenu: its canvas, camera and tab buttons; the sub-scenes it loads additively.</summary>
    public static MetaMenu BuildMetaMenu()
    {
        foreach (var name in new[] { PerksScene, OutfitScene, MapScene }) SceneManager.RegisterScene(name, () => new GameObject(name + " Root"));
        var camera = new GameObject("Main Camera").AddComponent<Camera>();
        camera.gameObject.tag = "MainCamera";
        var go = new GameObject("MetaMenu", typeof(RectTransform));
        go.AddComponent<Canvas>();
        var menu = go.AddComponent<MetaMenu>();
        menu.perkSceneAsset = ExamplePrefabs.Scene(PerksScene);
        menu.outfitSceneAsset = ExamplePrefabs.Scene(OutfitScene);
        menu.mapSceneAsset = ExamplePrefabs.Scene(MapScene);
        menu.buttonPanel = Child(go.transform, "Tabs", true);
        foreach (var field in new[] { "perkButton", "mapButton", "outfitButton", "chatButton", "chapterButton", "dreamsButton" })
            menu.Set(field, Tab<MetaMenuButton>(menu.buttonPanel.transform, field));
        menu.nextStageButton = Tab<MetaMenuNextStageButton>(menu.buttonPanel.transform, "nextStageButton");
        Fill(menu, go.transform, null);
        return menu;
    }

    static T Tab<T>(Transform parent, string name) where T : Button
    {
        var go = Child(parent, name, true);
        go.AddComponent<RoundedPanel>();
        var button = go.AddComponent<T>();
        Fill(button, go.transform, null, 1);
        return button;
    }

    static T Panel<T>(Transform host) where T : AbstractMenuPanel
    {
        var go = Child(host, typeof(T).Name, true);
        go.SetActive(false);
        var panel = go.AddComponent<T>();
        Fill(panel, go.transform, null);
        // The panel's buttons are shown in the scene; the panel's code hides the ones it does not offer.
        foreach (var button in go.GetComponentsInChildren<MainMenuButton>(true)) button.gameObject.SetActive(true);
        return panel;
    }
}
