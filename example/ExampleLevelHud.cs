// The level screen's own controls: the class panels in a column and the ability buttons in a row, each in a place of
// its own (so the pointer reaches what is under it), and a column of buttons at the right (and the Foresee button's badges): Rewind, Restart (after
// a game over), Reset Camera, Event Log (with the scrolling log it opens) and Quick Perks (in a flashback); the commentary
// player.
using UnityEngine;
using UnityEngine.UI;
using Wizards.UI;
using static Placeholders;

public static class ExampleLevelHud
{
    /// <summary>After the Essentials prefab is built.</summary>
    public static void Build(GameObject essentials)
    {
        var ui = essentials.GetComponentInChildren<UIManager>(true);
        Place(ui.classPanelArea, new Vector2(100, 400)).AddComponent<VerticalLayoutGroup>();
        Place(ui.unitButtonArea, new Vector2(300, 100)).AddComponent<HorizontalLayoutGroup>();

        var column = Place(Child(ui.transform, "Level Buttons", true), new Vector2(1820, 1000));
        column.AddComponent<VerticalLayoutGroup>();
        HudButton<RewindButton>(column.transform, "REWIND", essentials).buttonCountDots.maxDots = 3;
        HudButton<RestartButton>(column.transform, "RESTART", essentials);
        HudButton<ResetCameraPositionButton>(column.transform, "RESET CAMERA", essentials);
        HudButton<LogButton>(column.transform, "Event Log", essentials);
        HudButton<QuickPerksButton>(column.transform, "PERKS", essentials);
        CommentaryPlayer(ExampleGame.PermanentEssentials.GetComponentInChildren<TutorialBoxManager>(true));

        // The badges the hovered Foresee button numbers the foreseen actors with.
        var badge = ExamplePrefabs.UIPrefab<ActionButtonBadge>();
        badge.curve = AnimationCurve.Linear(0, 0, 1, 1);
        ((PreviewButton)ui.forseeButton).actionOrderBadgePrefab = badge.gameObject;

        // The event log: its entries stack in the log panel, inside the viewport of the scroll view the log button shows.
        var events = essentials.GetComponentInChildren<EventManager>(true);
        var scroll = events.scroll.GetComponent<ScrollRect>();
        events.viewport.SetParent(scroll.transform, false);
        events.logPanel.SetParent(events.viewport, false);
        events.logPanel.gameObject.AddComponent<VerticalLayoutGroup>();
        events.logPanel.gameObject.AddComponent<LayoutElement>();
        scroll.viewport = events.viewport;
        scroll.content = events.logPanel;
        // The log opens left of the button column, down from the Event Log button's top (EventManager.CursorOverLog takes
        // the strip right of it as the log's own, so the button's click does not close it again).
        events.viewport.pivot = new Vector2(1, 1);
        events.viewport.sizeDelta = new Vector2(400, 400);
        events.viewport.position = new Vector3(1770, 750);
    }

    /// <summary>
    /// The commentary player TutorialBoxManager shows while commentary plays, above the bottom of the screen: its title,
    /// pictures and time left, and below them its Rewind, Play/Pause and Minimize buttons in a row.
    /// </summary>
    static void CommentaryPlayer(TutorialBoxManager boxes)
    {
        var go = new GameObject("CommentaryPlayerBox", typeof(RectTransform), typeof(VerticalLayoutGroup), typeof(ContentSizeFitter));
        Host.MakePrefab(go);
        var player = go.AddComponent<CommentaryPlayerBox>();
        var content = Child(go.transform, "Content", true);
        player.contentGroup = content.AddComponent<CanvasGroup>();
        var row = Child(go.transform, "Buttons", true);
        row.AddComponent<HorizontalLayoutGroup>();
        player.rewindButton = HudButton<CommentaryPlayerButton>(row.transform, "Rewind", go);
        player.playButton = HudButton<CommentaryPlayerButton>(row.transform, "Pause", go);
        player.minimizeButton = HudButton<CommentaryPlayerButton>(row.transform, "Minimize", go);
        Fill(player, content.transform, go.transform);
        player.bottomOffset = new Vector2(0, 400);
        boxes.commentaryPlayerPrefab = player;
    }

    static GameObject Place(GameObject go, Vector2 at)
    {
        ((RectTransform)go.transform).anchoredPosition = at;
        return go;
    }

    static T HudButton<T>(Transform column, string label, GameObject essentials) where T : Button
    {
        var go = Child(column, typeof(T).Name, true);
        go.AddComponent<RoundedPanel>();
        var button = go.AddComponent<T>();
        button.myRectTra = (RectTransform)go.transform;
        button.myText = Add<TMPro.TextMeshProUGUI>(go.transform, "Text");
        button.myText.text = label;
        Fill(button, go.transform, essentials.transform, 2);
        return button;
    }
}
