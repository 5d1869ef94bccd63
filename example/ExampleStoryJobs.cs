// The Dialog scene's own objects: the ConversationCanvas the Dialog stage's ink lines and choices appear on,
// with a player bubble ("seer"), the default non-player bubble ("narrator"), a stage-direction bubble and the
// choice button prefab; the in-level speech canvas prefab, and the in-game menu's level and music rating panels with the
// analytics encoders their events use; the "Example Story" mission's Briefing level (`dotnet run --project example -- --write-levels`).
using UnityEngine;
using UnityEngine.SceneManagement;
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
        var boxes = ExampleGame.PermanentEssentials.GetComponentInChildren<TutorialBoxManager>(true);
        boxes.minimizedTutorialBoxPrefab.gameObject.AddComponent<CanvasGroup>();
        foreach (var field in typeof(TutorialBoxManager).GetFields())
            if (field.GetValue(boxes) is TutorialBox box) { box.gameObject.AddComponent<VerticalLayoutGroup>(); box.gameObject.AddComponent<ContentSizeFitter>(); }

        // The tips' Previous and Next, side by side at the bottom right, each turning the tips its way.
        var tips = essentials.GetComponentInChildren<TipsManager>(true);
        foreach (var (button, turn, x) in new[] { (tips.prevButton, (UnityEngine.Events.UnityAction)tips.PreviousTip, 1500), (tips.nextButton, tips.NextTip, 1600) })
        {
            button.gameObject.SetActive(true);
            ((RectTransform)button.transform).anchoredPosition = new Vector2(x, 100);
            button.onClickEvent.AddListener(turn);
        }

        var menu = essentials.GetComponentInChildren<InGameMenuManager>(true);
        var rating = Child(menu.transform, "LevelRatingPanel", true);
        rating.SetActive(false);
        BuildRatingPanel(rating.AddComponent<LevelRatingPanel>());
        var music = Child(menu.transform, "MusicRatingPanel", true);
        music.SetActive(false);
        BuildMusicRatingPanel(music.AddComponent<MusicRatingPanel>());
        // The level's events encode the abilities, goals and perks by the codes the editor's refresh (Dev.IAutoRefresh)
        // gives the encoders once every ability is built.
        var analytics = ExampleGame.PermanentEssentials.GetComponentInChildren<Wizards.Analytics.AnalyticsManager>(true);
        foreach (Dev.IAutoRefresh encoder in new Wizards.Analytics.StringEncoder[] { analytics.abilityEncoder, analytics.goalEncoder, analytics.perksEncoder })
            encoder.AutoRefresh();
    }

    /// <summary>The level rating panel: the three ratings and Skip, and the problem checklist (the problems analytics takes) with its text, Cancel and Submit.</summary>
    static void BuildRatingPanel(LevelRatingPanel panel)
    {
        // Each button in its own place: the ratings and Skip in a row; the checklist in a row above its text, Cancel and Submit.
        ((RectTransform)panel.transform).anchoredPosition = new Vector2(600, 700);
        var ratings = panel.ratingButtonsPanel = Child(panel.transform, "Ratings", true);
        ratings.AddComponent<HorizontalLayoutGroup>();
        panel.ratingPositiveButton = RatingButton(ratings.transform, "Good");
        panel.ratingNeutralButton = RatingButton(ratings.transform, "Okay");
        panel.ratingNegativeButton = RatingButton(ratings.transform, "Bad");
        panel.skipRatingButton = Add<MainMenuButton>(ratings.transform, "Skip");
        var problems = panel.problemCheckboxesPanel = Child(panel.transform, "Problems", true);
        problems.AddComponent<VerticalLayoutGroup>();
        var checklist = Child(problems.transform, "Checklist", true).AddComponent<HorizontalLayoutGroup>().transform;
        foreach (var problem in new[] { "hard", "easy", "grindy", "long", "exhausting", "restrictive", "confused", "other" })
            Add<NamedCheckboxButton>(checklist, problem).fieldName = problem;
        panel.problemTextField = Add<TMPro.TMP_InputField>(problems.transform, "Problem");
        panel.problemCancelButton = Add<MainMenuButton>(problems.transform, "Cancel");
        panel.problemSubmitButton = Add<MainMenuButton>(problems.transform, "Submit");
        foreach (var button in panel.GetComponentsInChildren<Button>(true)) Fill(button, button.transform, null, 1);
        Fill(panel, panel.transform, null);
    }

    /// <summary>The music rating panel the level rating leads to while the level names a track: the three ratings, Skip, the text and Submit.</summary>
    static void BuildMusicRatingPanel(MusicRatingPanel panel)
    {
        // Each button in its own place: the ratings and Skip in a row above the text and Submit.
        ((RectTransform)panel.transform).anchoredPosition = new Vector2(600, 700);
        panel.gameObject.AddComponent<VerticalLayoutGroup>();
        var ratings = Child(panel.transform, "Ratings", true).AddComponent<HorizontalLayoutGroup>().transform;
        panel.ratingPositiveButton = RatingButton(ratings, "Good");
        panel.ratingNeutralButton = RatingButton(ratings, "Okay");
        panel.ratingNegativeButton = RatingButton(ratings, "Bad");
        panel.skipRatingButton = Add<MainMenuButton>(ratings, "Skip");
        panel.elaboratePanel = Child(panel.transform, "Elaborate", true).AddComponent<CanvasGroup>();
        panel.elaborateTextField = Add<TMPro.TMP_InputField>(panel.elaboratePanel.transform, "Text");
        panel.submitButton = Add<MainMenuButton>(panel.transform, "Submit");
        foreach (var button in panel.GetComponentsInChildren<Button>(true)) Fill(button, button.transform, null, 1);
        Fill(panel, panel.transform, null);
    }

    /// <summary>A rating button with the image its colour shows on.</summary>
    static LevelRatingButton RatingButton(Transform parent, string label)
    {
        var button = Add<LevelRatingButton>(parent, label);
        button.imagesToColour.Add(Add<Image>(button.transform, "Icon"));
        return button;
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
        canvas.choicesPanel.anchoredPosition = new Vector2(500, 500); // the choices in a column of their own
        canvas.choicesPanel.gameObject.AddComponent<VerticalLayoutGroup>();
        canvas.choiceBubblePrefab = ChoiceButton();
        ExampleMetaJobs.BuildDialogSettings(go.transform);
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

    /// <summary>
    /// After ExampleCombatJobs.WriteLevels: the Briefing, laid out from the prefabs and saved with its tutorial
    /// (SaveSeer: the cop down this turn), tips and speech script. The wizards stand beside the cop, so with one action
    /// each their two punches (2 + 2) fell its 3 health.
    /// </summary>
    public static void WriteLevels()
    {
        SceneManager.LoadScene(ExampleGame.OfficeScene);
        ExampleGame.RunFrames(2);
        ExampleLevels.Lay(new[] { "#######", "#.....#", "#..SE.#", "#...W.#", "#######" });
        Managers.Instructions.LoadTutorialsByName("SaveSeer");
        Managers.Tips.LoadTips(new[] { "Punch the cop before he shoots.", "The Seer foresees the enemy turn." });
        Managers.Speech.LoadScript(new TrainDoorSpeech());
        Managers.Save.SaveLevelFromEditor(new Wizards.SaveSystem.LevelFile("Example Story", "01 Briefing"), "Briefing", "An example level.", true);
    }

    static ConversationSpeechBubble Bubble(ConversationCanvas canvas, string speakerTag)
    {
        var bubble = Bubble<ConversationSpeechBubble>(canvas.conversationPanel);
        bubble.speakerTag = speakerTag;
        bubble.text.font = ExampleMetaJobs.DialogFont;
        bubble.text.gameObject.AddComponent<TextMeshFontAssigner>();
        return bubble;
    }
}
