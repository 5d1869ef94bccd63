/*
 * The end-turn button: a ConfirmButton whose availability, label, colours, warnings and hover info
 * come from the turn, instruction and UI managers. Once the level is complete a click ends the
 * turn at once, unless commentary is playing; otherwise the end-turn-confirm input option decides
 * whether a first click only arms a confirm state. OnConfirmed slides the turn buttons off and
 * raises the end-turn signal. Update runs the base logic first and then restyles the button, its
 * warnings and its gamepad icon.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Wizards.Controls;

public class CommitButton : ConfirmButton
{
    public Color completedColour;
    public Color completedBackgroundColor;
    public Color normalColour;
    public GameObject commitWarning;
    public GameObject outcomePanel;
    public GameObject commentaryWarning;
    public string doneText;
    public string notDoneText;
    public TurnButtonArea buttonArea;
    public AudioClip competionSound;
    public Image gamepadIcon;

    bool completedLastFrame = false;


    /// <summary>
    /// True when the button is otherwise ready, meaning visible, in a committing turn state and not
    /// transitioning, but the instructions do not allow a commit.
    /// </summary>
    bool InstructionsBlockingCommit => base.IsAvailable() && Managers.Turn.TurnStateAllowsCommit() && !Managers.UI.turnButtonArea.Transitioning && !Managers.Instructions.AllowCommit();
    /// <summary>
    /// Same readiness, with the instructions allowing a commit while the wizards have not yet
    /// entered the level.
    /// </summary>
    bool CooridorWizardBlockingCommit => base.IsAvailable() && Managers.Turn.TurnStateAllowsCommit() && !Managers.UI.turnButtonArea.Transitioning && Managers.Instructions.AllowCommit() && !Managers.Turn.WizardsEnteredLevel();
    bool CannotSkipConfirmation => Managers.Turn.LevelIsComplete() && Managers.Music.CommentaryIsPlaying();
    /// <summary>
    /// Confirmation is skipped unless commentary is playing over a completed level or the input
    /// manager's end-turn-confirm option is set.
    /// </summary>
    protected override bool SkipConfirmation => !CannotSkipConfirmation && !Managers.Input.endTurnConfirm;

    /// <summary>
    /// On a completed level, a click ends the turn directly unless commentary is playing, in which
    /// case it goes through the two-click confirm.
    /// </summary>
    protected override void OnClicked()
    {
        if(Managers.Turn.LevelIsComplete()) {
            if (Managers.Music.CommentaryIsPlaying()) { base.OnClicked(); return; }
            OnConfirmed();
         } else {
             base.OnClicked();
        }
    }
    public override bool IsAvailable() { return Managers.Instructions.AllowCommit() && Managers.Turn.CanCommit() && !Managers.UI.turnButtonArea.Transitioning; }
    /// <summary>
    /// Only the first matching reason, in this order, raises a warning or info panel; the
    /// confidence goals and health signal are shown in every case.
    /// </summary>
    protected override void OnHover(bool _anchorHovering)
    {
        base.OnHover(_anchorHovering);
        if (InstructionsBlockingCommit)
        {
            buttonArea.showObjectivesWarningSignal = true;
            Managers.UI.instructionPanel.PlayBounceAnimation();
        Managers.Instructions.highlightInstructionsBlockingCommit = true;
        }
        else if (CooridorWizardBlockingCommit) { buttonArea.showWizardsOutsideWarningSignal = true; }
        else if (Managers.Instructions.FailureMode) { Managers.UI.ShowInfoPanel("<color=orange>End your career</color>", "If you thought it hurt to be discharged unfairly, wait til you try knowing you deserved it.", null); }
        else if (Managers.Turn.LevelIsComplete()) { Managers.UI.ShowInfoPanel(myText.text, "Objectives complete, click to move on.", null); }
        else if (Managers.Turn.CanForesee())
        {
            buttonArea.mustForeseeSignal = true;
        }
        else { Managers.UI.ShowInfoPanel(myText.text, "Commit everything that's happened and move on to the enemy turn.", null); }
        Managers.UI.confidenceGoalPanel.ShowEntries(true);
        Managers.UI.ShowHealthSignal();
    }
    
    protected override void Update()
    {
        base.Update();
        // The commit warning shows while the button is clickable or a confirm is armed.
        bool showCommitWarningOnThisButton = clickable || wasClickedOnce;
        bool available = IsAvailable();

        // The background pulse only runs before confirmation; an armed confirm is cancelled if the
        // button becomes unavailable.
        if (!ClickedOnce)
        {
    
            if (Managers.Turn.LevelIsComplete())
            {
                // Hovering pins the pulse at 1, giving the full colour on the border and half of
                // it on the fill.
                float completedLerp = Dev.Oscilate(0.75f); if (isHovering) { completedLerp = 1f; }
                Color c = Color.Lerp(Color.black, completedBackgroundColor, 0.5f + 0.5f * completedLerp);
                newBackground.BorderColor = c;
                newBackground.color = Color.Lerp(Color.black, completedBackgroundColor, 0.5f* completedLerp);

            }
            else
            {
                newBackground.BorderColor = Color.white;
                newBackground.color = Color.black;
            }

        } else if(!available)
        {
            wasClickedOnce = false;
        }
        
        
        
        if (Managers.Turn.LevelIsComplete())
        {
            // The completion sound plays only on the first frame the level reports complete.
            if (!completedLastFrame)
            {
                Managers.Sound.PlaySound(competionSound, SoundType.Gameplay);
            }
            completedLastFrame = true;
            // base.Update has already coloured the images this frame, so a change of activeColour
            // shows from the next frame.
            activeColour = completedColour;
            myText.text = doneText;
            commitWarning.SetActive(false);
            outcomePanel.SetActive(false);
        }
        else
        {
            completedLastFrame = false; 
            activeColour = normalColour;
            myText.text = notDoneText;
            commitWarning.SetActive(showCommitWarningOnThisButton);
            outcomePanel.SetActive(available && !showCommitWarningOnThisButton && Managers.Turn.ShouldShowOutcomePanel());
        }

        // Failure mode overrides whichever label was set above.
        if(Managers.Instructions.FailureMode)
        {
            myText.text = "END CAREER";
        }
        commentaryWarning.SetActive(wasClickedOnce && CannotSkipConfirmation);
        if (showCommitWarningOnThisButton && !Managers.Turn.CanForesee()) { buttonArea.showActionsWarningSignal = true; }

        if (available && Managers.Input.GamepadMode)
        {
            gamepadIcon.sprite = Managers.Input.GetBindingSprite("EndTurn", InputManager.Device.Gamepad);
            gamepadIcon.gameObject.ChangeActive(true);
        } 
        else
        {
            gamepadIcon.gameObject.ChangeActive(false);
        }
    }

    /// <summary>
    /// When the level is complete the confirm bookkeeping and the click sound and event are
    /// skipped, but the end-turn signal is raised in both cases.
    /// </summary>
    protected override void OnConfirmed()
    {
        Managers.UI.turnButtonArea.SlideOff();
        if (!Managers.Turn.LevelIsComplete())
        {
            base.OnConfirmed();
        }
        Managers.Turn.endTurnSignal = true;
    }

    protected override bool ShouldBeVisible() { return base.ShouldBeVisible() && Managers.Turn != null && Managers.Turn.CanShowTurnButtons(); }
}
