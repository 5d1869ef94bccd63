// The Dialog scene's own objects: the ConversationCanvas the Dialog stage's ink lines and choices appear on,
// with a player bubble ("seer"), the default non-player bubble ("narrator"), a stage-direction bubble and the
// choice button prefab; the in-level speech canvas prefab, and the in-game menu's level rating panel.
using UnityEngine;
using UnityEngine.UI;
using Wizards.Dialog;
using Wizards.Dialog.Speech;
using Wizards.UI;
using static Placeholders;

public static class ExampleStoryJobs
{
    public static void Build(GameObject essentials)
    {
        var speech = essentials.GetComponentInChildren<GameSpeechManager>(true);
        var go = new GameObject("GameSpeechCanvas", typeof(RectTransform));
        Host.MakePrefab(go);
        go.AddComponent<Canvas>();
        var canvas = go.AddComponent<GameSpeechCanvas>();
        canvas.conversationPanel = Child(go.transform, "ConversationPanel", true).GetComponent<RectTransform>();
        canvas.conversationPanel.gameObject.AddComponent<VerticalLayoutGroup>();
        canvas.speechBubble = Bubble<GameSpeechBubble>(canvas.conversationPanel);
        Fill(canvas, go.transform, go.transform);
        speech.canvasPrefab = canvas;

        // The objective panel's entries show their status icon on an Image (InstructionPanelEntry.Awake).
        var ui = essentials.GetComponentInChildren<UIManager>(true);
        foreach (var panel in new[] { ui.instructionPanel, ui.confidenceGoalPanel })
            Add<Image>(panel.entryPrefab.transform, "Icon");

        // The tutorial boxes shrink into their minimized button (TutorialBox.ShrinkBox, MinimizedTutorialBox.SetAlpha).
        var boxes = essentials.GetComponentInChildren<TutorialBoxManager>(true);
        boxes.minimizedTutorialBoxPrefab.gameObject.AddComponent<CanvasGroup>();
        foreach (var field in typeof(TutorialBoxManager).GetFields())
            if (field.GetValue(boxes) is TutorialBox box) { box.gameObject.AddComponent<VerticalLayoutGroup>(); box.gameObject.AddComponent<ContentSizeFitter>(); }

        var menu = essentials.GetComponentInChildren<InGameMenuManager>(true);
        var rating = Child(menu.transform, "LevelRatingPanel", true);
        rating.SetActive(false);
        Fill(rating.AddComponent<LevelRatingPanel>(), rating.transform, null);
    }

    /// <summary>A speech bubble template with the text and stalk its Awake and SetText use.</summary>
    static T Bubble<T>(Transform parent) where T : SpeechBubble
    {
        var go = Child(parent, typeof(T).Name, true);
        go.AddComponent<VerticalLayoutGroup>();
        var bubble = go.AddComponent<T>();
        bubble.text = Add<TMPro.TextMeshProUGUI>(go.transform, "Text");
        bubble.stalk = Add<Image>(go.transform, "Stalk").gameObject;
        Fill(bubble, go.transform, go.transform, 1);
        return bubble;
    }

    public static ConversationCanvas BuildDialogScene()
    {
        var go = new GameObject("ConversationCanvas", typeof(RectTransform));
        go.SetActive(false);
        go.AddComponent<Canvas>();
        var canvas = go.AddComponent<ConversationCanvas>();
        canvas.saveName = "Example";
        canvas.conversationPanel = Child(go.transform, "ConversationPanel", true).GetComponent<RectTransform>();
        canvas.conversationPanel.gameObject.AddComponent<VerticalLayoutGroup>();
        // ConversationCanvas.Awake takes the first bubble for the player and the next for everyone else.
        Bubble(canvas, "seer").optionalClassSO = ExampleAssets.Seer; // the player's colour for the choices
        Bubble(canvas, "narrator");
        canvas.stageDirectionBubble = Bubble(canvas, "stage");
        canvas.choicesPanel = Child(go.transform, "ChoicesPanel", true).GetComponent<RectTransform>();
        canvas.choiceBubblePrefab = ChoiceButton();
        Fill(canvas, go.transform, go.transform);
        go.SetActive(true);
        return canvas;
    }

    /// <summary>The choice button prefab ConversationCanvas.AddChoice puts under the choices panel for each ink choice.</summary>
    static GameObject ChoiceButton()
    {
        var go = new GameObject("DialogChoiceButton", typeof(RectTransform), typeof(CanvasGroup));
        Host.MakePrefab(go);
        var button = go.AddComponent<DialogChoiceButton>();
        button.myText = Add<TMPro.TextMeshProUGUI>(go.transform, "Text");
        Fill(button, go.transform, go.transform, 1);
        return go;
    }

    static ConversationSpeechBubble Bubble(ConversationCanvas canvas, string speakerTag)
    {
        var bubble = Bubble<ConversationSpeechBubble>(canvas.conversationPanel);
        bubble.speakerTag = speakerTag;
        return bubble;
    }
}
