// The menus between and around the levels: the in-game menu panels InGameMenuManager hosts (pause menu,
// level end, chapter select, dreams, perks, chats, outfits, squad select) and the meta-menu hub scene
// with its three additive sub-scenes.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Wizards.SaveSystem;
using Wizards.UI;
using static Placeholders;

public static class ExampleMenuJobs
{
    public const string PerksScene = "Scene-Perks", OutfitScene = "Scene-Outfit", MapScene = "Scene-Map", Dream = "Example Dream";

    /// <summary>The panels under the Essentials prefab's InGameMenuManager (its Awake collects them).</summary>
    public static void BuildInGameMenu(GameObject essentials)
    {
        BuildDream(ExampleGame.PermanentEssentials);
        var host = essentials.GetComponentInChildren<InGameMenuManager>(true).transform;
        var pause = Panel<MainMenuPanel>(host); // the pause menu: its buttons in a column, each in its own place
        ((RectTransform)pause.transform).anchoredPosition = new Vector2(900, 900);
        pause.gameObject.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
        var end = Panel<LevelEndPanel>(host);
        end.portraitPrefab = ExamplePrefabs.UIPrefab<LevelEndCharacterPortrait>().gameObject;
        end.objectivePrefab = ExamplePrefabs.UIPrefab<LevelEndObjectiveResult>().gameObject;
        end.statPrefab = ExamplePrefabs.UIPrefab<LevelEndStatItem>().gameObject;
        // The level card lists a line per level of the chosen mission.
        var chapters = Panel<ChapterSelectPanel>(host);
        chapters.missionLevelsPopup.levelLinePrefab = ExamplePrefabs.UIPrefab<ChapterSelectLevelLine>(typeof(UnityEngine.UI.LayoutElement));
        chapters.missionLevelsPopup.levelLinePrefab.playLevelButton.gameObject.SetActive(true); // a line's level, replayed alone
        chapters.chapterLines.Add(ChapterLine(chapters.transform, ExampleAssets.StageList.GetStagesByType(Wizards.Stages.StageType.Gameplay).Count()));
        chapters.actions = Reveal(chapters.transform, chapters.chapterLines[0]);
        LevelCard(chapters.missionLevelsPopup, chapters.closeLevelCardButton, chapters.levelCardMessageOKButton);
        OnPopup(chapters.overwriteWarning.transform, chapters.confirmOverwriteButton, chapters.cancelOverwriteButton);
        var dreams = Panel<DreamsPanel>(host);
        dreams.missionLevelsPopup.levelLinePrefab = chapters.missionLevelsPopup.levelLinePrefab;
        dreams.dreamsLine = ChapterLine(dreams.transform, 0);
        dreams.provingGroundsLine = ChapterLine(dreams.transform, 1); // the example's dream is a proving ground
        dreams.actions = Reveal(dreams.transform, dreams.dreamsLine, dreams.provingGroundsLine);
        LevelCard(dreams.missionLevelsPopup, dreams.closeLevelCardButton, dreams.levelCardMessageOKButton);
        Panel<MissionSelectPanel>(host);
        // The squad's slots in a column, each slot's characters in a row, and Start below them.
        var squad = Panel<MissionCharacterSelectPanel>(host);
        var slot = ExamplePrefabs.UIPrefab<MissionCharacterSelectSlot>();
        slot.characterButtonPrefab = ExamplePrefabs.UIPrefab<MissionCharacterSelectButton>().gameObject;
        slot.characterButtonContainer.gameObject.AddComponent<UnityEngine.UI.HorizontalLayoutGroup>();
        squad.characterSelectPrefab = slot.gameObject;
        ((RectTransform)squad.characterSelectContainer).anchoredPosition = new Vector2(700, 700);
        squad.characterSelectContainer.gameObject.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
        ((RectTransform)squad.StartButton.transform).anchoredPosition = new Vector2(700, 300);
        var perks = Panel<PerksPanel>(host).perksByAbilityList;
        perks.AddComponent<CanvasGroup>();
        perks.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
        Panel<QuickPerksPanel>(host);
        Panel<PerkRatingsPanel>(host);
        Panel<ChatSelectPanel>(host);
        Panel<OutfitsPanel>(host);
    }

    /// <summary>The side mission ("dream") the campaign's end unlocks, listed with the progress manager's missions.</summary>
    public static void BuildDream(GameObject permanentEssentials)
    {
        var dream = ExampleAssets.StageList.GetStageByID("SdMsn_3ProvingGroundsUnlock").StageMissionUnlock;
        dream.missionFolders = new List<string> { Dream };
        permanentEssentials.GetComponentInChildren<ProgressManager>(true).missionAssets
            = ExampleAssets.Asset<UnlockableMissionList>("Missions").Set("list", new List<UnlockableMission> { dream });
    }

    /// <summary>The hub scene's MetaMenu: its canvas, camera and tab buttons; the sub-scenes it loads additively (the map's is ExampleMapJobs').</summary>
    public static MetaMenu BuildMetaMenu()
    {
        foreach (var name in new[] { PerksScene, OutfitScene }) SceneManager.RegisterScene(name, () => new GameObject(name + " Root"));
        var camera = new GameObject("Main Camera").AddComponent<Camera>();
        camera.gameObject.tag = "MainCamera";
        var go = new GameObject("MetaMenu", typeof(RectTransform));
        go.AddComponent<Canvas>();
        var menu = go.AddComponent<MetaMenu>();
        menu.perkSceneAsset = ExamplePrefabs.Scene(PerksScene);
        menu.outfitSceneAsset = ExamplePrefabs.Scene(OutfitScene);
        menu.mapSceneAsset = ExamplePrefabs.Scene(MapScene);
        // The tabs in a row at the top; Next and the tips button (the pause menu) beside them, shown also beside the
        // locked panel that replaces the tabs while perks or the map hold the player.
        menu.buttonPanel = Child(go.transform, "Tabs", true);
        ((RectTransform)menu.buttonPanel.transform).anchoredPosition = new Vector2(300, 1000);
        menu.buttonPanel.AddComponent<UnityEngine.UI.HorizontalLayoutGroup>();
        foreach (var field in new[] { "perkButton", "mapButton", "outfitButton", "chatButton", "chapterButton", "dreamsButton" })
            menu.Set(field, Tab<MetaMenuButton>(menu.buttonPanel.transform, field));
        menu.nextStageButton = Tab<MetaMenuNextStageButton>(go.transform, "nextStageButton", new Vector2(1100, 1000));
        Tab<ObjectiveHintButton>(go.transform, "Menu", new Vector2(1000, 1000));
        Fill(menu, go.transform, null);
        return menu;
    }

    /// <summary>A chapter's line of mission polaroids, side by side: the gameplay stages in order (or the dreams).</summary>
    static ChapterLineBehaviour ChapterLine(Transform panel, int polaroids)
    {
        var line = Child(panel, "Chapter", true).AddComponent<ChapterLineBehaviour>();
        line.polaroidParent = Child(line.transform, "Polaroids", true).transform;
        line.polaroidParent.gameObject.AddComponent<UnityEngine.UI.HorizontalLayoutGroup>();
        ((RectTransform)line.polaroidParent).anchoredPosition = new Vector2(200, 400);
        for (int i = 0; i < polaroids; i++)
        {
            var polaroid = Child(line.polaroidParent, "Polaroid", true).AddComponent<MissionPolaroid>();
            polaroid.transform.localPosition = new Vector3(100 * i, 0); // where the row's layout group puts it, until the reveal turns it off
            Fill(polaroid, polaroid.transform, null);
            polaroid.flashFader.gameObject.AddComponent<CanvasGroup>(); // the flash as it is shown
            polaroid.flashFader.gameObject.SetActive(true);
        }
        Fill(line, line.transform, null);
        line.additionalPolaroidParent = null;
        return line;
    }

    /// <summary>The panel's reveal, which its activation starts: each chapter line appears, its polaroids shown.</summary>
    static ScriptedActionList Reveal(Transform panel, params ChapterLineBehaviour[] lines)
    {
        var go = Child(panel, "Reveal");
        var list = go.AddComponent<ScriptedActionList>();
        foreach (var line in lines) go.AddComponent<ScriptedShowChapterLine>().chapter = line;
        return list;
    }

    /// <summary>The level card: its level lines in a column beside the polaroids, its close, message OK and Play All buttons in its row.</summary>
    static void LevelCard(ChapterSelectLevelsCard card, MainMenuButton close, MainMenuButton ok)
    {
        ((RectTransform)card.levelLinesContainer).anchoredPosition = new Vector2(1200, 800);
        card.levelLinesContainer.gameObject.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
        OnPopup(card.transform, close, ok, card.playAllButton);
    }

    /// <summary>A popup's buttons (the level card's close, message OK and Play All, the overwrite warning's confirm and cancel) stand on it in a row above its middle, shown with it.</summary>
    static void OnPopup(Transform popup, params MainMenuButton[] buttons)
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].transform.SetParent(popup, false);
            ((RectTransform)buttons[i].transform).anchoredPosition = new Vector2(100 * (i + 1), 200);
        }
    }

    static T Tab<T>(Transform parent, string name, Vector2? at = null) where T : Button
    {
        var go = Child(parent, name, true);
        if (at != null) ((RectTransform)go.transform).anchoredPosition = at.Value;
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
