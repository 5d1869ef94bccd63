// The hub's Map sub-scene: the MapManager on the scene's root canvas with the board it pans and zooms,
// the clue cards MapStageWitch1 names, the seer's, witch's and speaker's bubbles and the map's buttons; the
// connection and label prefabs the cards' strings are made from. The map stage (in the stage list) runs the script.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Wizards.Stages;
using static Placeholders;

public static class ExampleMapJobs
{
    public const string StageID = "Map_Example", Script = nameof(MapStageWitch1);
    /// <summary>The cards the script shows, where they sit on the board (in map units).</summary>
    static readonly (string name, Vector2 at)[] Cards =
    {
        ("Witch", new Vector2(-20, 8)), ("Seer", new Vector2(0, 8)), ("Reactor", new Vector2(20, 8)),
        ("Necro", new Vector2(-20, -8)), ("Liv", new Vector2(0, -8)), ("Rushwater", new Vector2(20, -8)),
    };
    /// <summary>Cards, labels and strings are drawn at this scale of the board's units.</summary>
    const float CardScale = 0.04f;

    /// <summary>The map connection prefab on the Essentials' PrefabManager; the Map scene the hub loads.</summary>
    public static void Build(GameObject essentials)
    {
        essentials.GetComponentInChildren<PrefabManager>(true).mapConnection = ConnectionPrefab();
        SceneManager.RegisterScene(ExampleMenuJobs.MapScene, () => BuildMapScene(Cards));
    }

    /// <summary>A map scene: the board with these cards, the bubbles and buttons (the hub's Map scene, the credits map).</summary>
    public static void BuildMapScene((string name, Vector2 at)[] cards)
    {
        // The root is the screen-space canvas and holds the manager, so the hub's save can wake it alone.
        var root = new GameObject("Map", typeof(RectTransform));
        root.SetActive(false);
        var screen = (RectTransform)root.transform;
        screen.sizeDelta = new Vector2(Screen.width, Screen.height);
        screen.position = new Vector3(Screen.width / 2f, Screen.height / 2f);
        root.AddComponent<Canvas>();
        var board = Child(root.transform, "Board", true).AddComponent<MapBehaviour>();
        board.container = screen;
        board.boundingBox = (RectTransform)Child(board.transform, "Bounds", true).transform;
        board.boundingBox.sizeDelta = new Vector2(70, 40);
        board.maxManualZoomScale = 200;
        board.buttonPanSpeed = 500;
        var items = (RectTransform)Child(board.transform, "Items", true).transform;
        foreach (var (name, at) in cards) Card(items, name, at);

        var map = root.AddComponent<MapManager>();
        map.mapTransform = (RectTransform)board.transform;
        map.mapItems = items;
        map.mapBehaviour = board;
        map.seerBubble = Bubble(root.transform, "SeerBubble");
        map.witchBubble = Bubble(root.transform, "WitchBubble");
        map.customBubble = Bubble(root.transform, "CustomBubble");
        map.uiParent = Child(root.transform, "UI", true);
        MapButton<MapHintButton>(map.uiParent.transform, "Hint", new Vector2(800, -450));
        MapButton<DisconnectWrongConnectionsButton>(map.uiParent.transform, "DisconnectWrong", new Vector2(800, -380));
        map.zoomOutButton = MapButton<MapZoomOutButton>(map.uiParent.transform, "ZoomOut", new Vector2(800, 450)).gameObject;
        map.doneButton = MapButton<MapDoneButton>(map.uiParent.transform, "Done", new Vector2(800, -310)).gameObject;
        map.doneButton.SetActive(false);
        map.zoomTime = 0.3f;
        map.postZoomDelay = 0.1f;
        map.zoomCurve = AnimationCurve.Linear(0, 0, 1, 1);
        map.dragReleaseConnectionDistance = map.dragReleaseConnectionDistanceWorld = 4;
        map.canSetColour = map.canSetLabelColour = Color.cyan;
        map.mustSetColour = map.mustSetLabelColour = Color.red;
        map.presetColour = map.presetLabelColour = Color.white;
        map.lowLightColour = Color.grey;
        map.labelTextColour = Color.black;
        map.hideableLabelColour = map.hideableStringColour = Color.yellow;
        Fill(map, root.transform, root.transform);
        root.SetActive(true);
    }

    /// <summary>A clue card: its art, the pin its strings start and end at and its details tab.</summary>
    static void Card(Transform items, string name, Vector2 at)
    {
        var go = Child(items, name, true);
        var rect = (RectTransform)go.transform;
        rect.sizeDelta = new Vector2(200, 140);
        rect.localPosition = at;
        go.AddComponent<Image>();
        var card = go.AddComponent<MapItem>();
        card.itemName = name;
        card.normalScale = CardScale;
        card.subItemScale = Vector3.one * CardScale * 0.75f;
        card.rectTra = card.zoomFrame = rect;
        card.pin = Rect(go.transform, "Pin", new Vector2(0, 70), 10);
        card.detailsButton = Rect(go.transform, "Details", new Vector2(115, 0), 30).gameObject;
        Fill(card, go.transform, go.transform);
    }

    static RectTransform Rect(Transform parent, string name, Vector2 at, float size)
    {
        var rect = (RectTransform)Child(parent, name, true).transform;
        rect.sizeDelta = new Vector2(size, size);
        rect.localPosition = at;
        return rect;
    }

    /// <summary>A speech bubble over the map, revealing its text word by word.</summary>
    static MapDialogueBubble Bubble(Transform parent, string name)
    {
        var go = Child(parent, name, true);
        go.AddComponent<CanvasGroup>();
        var bubble = go.AddComponent<MapDialogueBubble>();
        bubble.textElement = Add<TMPro.TextMeshProUGUI>(go.transform, "Text");
        bubble.wordByWord = bubble.textElement.gameObject.AddComponent<WordByWordText>();
        Fill(bubble.wordByWord, bubble.textElement.transform, null, 1);
        // Its OK button, shown once the text is out, dismisses it (a scripted step may wait for that).
        var ok = MapButton<Button>(go.transform, "OK", new Vector2(0, -60));
        ok.onClickEvent = new UnityEngine.Events.UnityEvent();
        ok.onClickEvent.AddListener(bubble.Hide);
        bubble.okButton = ok.gameObject;
        Fill(bubble, go.transform, go.transform, 1);
        return bubble;
    }

    static T MapButton<T>(Transform parent, string name, Vector2 at) where T : Button
    {
        var go = Child(parent, name, true);
        go.transform.localPosition = at;
        go.AddComponent<RoundedPanel>();
        Add<TMPro.TextMeshProUGUI>(go.transform, "Text");
        var button = go.AddComponent<T>();
        Fill(button, go.transform, null, 1);
        return button;
    }

    /// <summary>A string between two cards and the label at its loose end, which the player drags (both prefabs).</summary>
    static GameObject ConnectionPrefab()
    {
        var label = new GameObject("MapConnectionLabel", typeof(RectTransform));
        Host.MakePrefab(label);
        ((RectTransform)label.transform).sizeDelta = new Vector2(160, 30);
        label.transform.localScale = Vector3.one * CardScale;
        var tag = label.AddComponent<MapConnectionLabel>();
        tag.background = label.AddComponent<RoundedPanel>();
        tag.text = Add<TMPro.TextMeshProUGUI>(label.transform, "Text");

        var go = new GameObject("MapConnection", typeof(RectTransform));
        Host.MakePrefab(go);
        go.transform.localScale = Vector3.one * CardScale;
        go.AddComponent<Image>();
        go.AddComponent<MapConnection>().labelPrefab = label;
        return go;
    }
}
