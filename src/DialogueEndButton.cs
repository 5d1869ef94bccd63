/*
 * Ends a conversation or game speech through a two-click confirm, with the label and colour
 * showing whether it has completed. The ending flag makes OnConfirmed end the conversation only
 * once until Reset, and Update also forces the end when the skip-all-dialog option is on and turns
 * the EndTurn control into a simulated click.
 */
using UnityEngine;
using TMPro;

public class DialogueEndButton : ConfirmButton
{
    public TextMeshProUGUI label;
    public string doneText;
    public string notDoneText;
    public Color doneColour;
    public Color notDoneColour;
    public Wizards.UI.DialogRatingPanel ratingPanel;

    bool ending;
    /// <summary>
    /// Confirmation is always required here, so a single click never ends the dialogue.
    /// </summary>
    protected override bool SkipConfirmation => false;

    protected override void Awake()
    {
        base.Awake();
        ending = false;
    }

    public bool IsCompleted()
    {
        if (Mode.Dialogue() && Managers.Conversation.completed && !Managers.Conversation.paused) { return true; }
        else if (Mode.GameSpeech() && Managers.Speech.completed) { return true; }
        return false;
    }

    protected override void Update()
    {
        base.Update();
        if (IsCompleted())
        {
            label.text = doneText;
            activeColour = doneColour;
        }
        else
        {
            label.text = notDoneText;
            activeColour = notDoneColour;
        }
        // Runs on every frame while the option is set; the ending flag keeps OnConfirmed from
        // ending the conversation twice.
        if (Managers.Options.skipAllDialog)
        {
            Dev.Log("DialogSkipping", "Skipping dialog due to option setting");
            if (Managers.Stage.loadedStageType == Wizards.Stages.StageType.Dialog)
            {
                Managers.Stage.CompleteStageOfType(Wizards.Stages.StageType.Dialog);
            }
            else
            {
                OnConfirmed();
            }
        }
        // SimulateClick goes through the two-click flow, so the first EndTurn press arms the
        // confirm and the second ends the dialogue.
        if(Managers.Input.ControlDown("EndTurn"))
        {
            SimulateClick();
        }
    }

    protected override void OnClicked()
    {
      base.OnClicked();
    }
    protected override void OnConfirmed()
    {
        base.OnConfirmed();
        if (!ending)
        {
            Dev.Log("DialogSkip", "Not ending, setting ending, mode is", Mode.mode);
            ending = true;
            if (Mode.Dialogue())
            {
                Dev.Log("DialogSkip", "Mode.Dialogue() EndConversation");
                Managers.Conversation.EndConversation();
            }
            else if (Mode.GameSpeech()) { Managers.Speech.EndGameSpeech(); }
        }
    }

    protected override bool ShouldBeVisible()
    {
        return (Mode.Dialogue() || Mode.GameSpeech()) && (ratingPanel == null || !ratingPanel.active);
    }

    /// <summary>
    /// Once ending, the button stays unavailable until Reset clears the flag.
    /// </summary>
    public override bool IsAvailable()
    {
        return base.IsAvailable() && ShouldBeVisible() && !ending;
    }

    public void Reset()
    {
        Dev.Log("DialogSkip", "Resetting");
        ending = false;
    }

    public void OverrideClickedOnce(bool _wasClickedOnce)
    {
        wasClickedOnce = _wasClickedOnce;
    }
}
