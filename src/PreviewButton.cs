/*
 * A click raises the turn manager's foresee signal. Hovering while foresee is allowed spawns
 * numbered badges for the predicted actors, which are removed again on hover exit. Each frame the
 * button rewrites its label with the predicted action count, or a failure label in failure mode,
 * and sets warning signals on the turn button area. Once actions are foreseen it hides and
 * collapses its width to zero.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Wizards;
using Wizards.Interactive;
using Wizards.Controls;

public class PreviewButton : Button
{
    public GameObject actionOrderBadgePrefab;
    public TurnButtonArea buttonArea;
    public Color completedColour;
    public Color normalColour;

    /// <summary>
    /// Badges spawned on hover enter, held here until hover exit destroys them.
    /// </summary>
    List<GameObject> actionBadges = new List<GameObject>();
    public Image gamepadIcon;

    protected override void OnClicked()
    {
        base.OnClicked();
        Dev.Log("Preview", "ready button clicked");
        Managers.Turn.foreseeSignal = true;
    }

    protected override void OnHover(bool _anchorHovering)
    {
        base.OnHover(_anchorHovering);
        if (Managers.Instructions.FailureMode)
        {
            Managers.UI.ShowInfoPanel("<color=orange>Foresee your failure</color>", "You've been trying not to see this for two years. Open your eyes, Zan.");
        }
        else
        {
            Managers.UI.ShowInfoPanel(myText.text, "See how predicted actions play out before committing.");
        }
        Managers.UI.ShowHealthSignal();
        Managers.UI.confidenceGoalPanel.ShowEntries(true);
    }

    protected override void OnHoverEnter()
    {
        base.OnHoverEnter();
        if (IsAvailable())
        {
            Managers.Turn.foreseeButtonHover = true;
            // Badge numbers start at 1 and follow the order of predictedActorsList.
            int _indexPlaced = 1;
            foreach (ActiveObject _actor in Managers.Turn.predictedActorsList)
            {
                ActionButtonBadge reaction =
                    Object.Instantiate(actionOrderBadgePrefab, Managers.UI.worldSpaceUI.transform)
                    .GetComponent<ActionButtonBadge>();

                // Badges are parented to the world-space UI but start at this button's position.
                reaction.transform.position = transform.position;
                reaction.SetObject(_actor, _indexPlaced);
                
                actionBadges.Add(reaction.gameObject);
                _indexPlaced++;
            }
        }
    }

    protected override void OnHoverExit()
    {
        base.OnHoverExit();
        // The hover flag is cleared even when hover enter did not set it because foresee was
        // unavailable.
        Managers.Turn.foreseeButtonHover = false;

        actionBadges.DestroyAll();
        // Clearing after destroying drops the stale references, so the next hover starts from an
        // empty list.
        actionBadges.Clear();
    }

    protected override void Update()
    {
        base.Update();

        if (Managers.Instructions.LevelComplete())
        {
            activeColour = completedColour;
        }

        int _predictedActionCount = Managers.Turn.GetPredictedActionCount();

        if (Managers.Instructions.FailureMode)
        {
            myText.text = "Foresee\n<color=#505050>FAILURE</color>";
        }
        else
        {
            myText.text = "Foresee\n<color=#505050>" + Dev.CountStringPluralised(_predictedActionCount, "action") + "</color>";
        }

        // A clickable button raises the actions warning. A hovered but disabled button instead
        // explains why, choosing the wizards-outside message when wizards have not entered the
        // level.
        if (clickable)
        {
            Dev.Log("foreseewarn", "clickable");
            buttonArea.showActionsWarningSignal = true;
        }
        else if (isHovering && !Managers.Turn.CanForesee())
        {
            if (!Managers.Turn.WizardsEnteredLevel())
            {
                buttonArea.showWizardsOutsideWarningSignal = true;
            }
            else
            {
                buttonArea.showForeseeDisabledExplanationSignal = true;
            }
        }

        if(IsAvailable() && Managers.Input.GamepadMode)
        {
            gamepadIcon.sprite = Managers.Input.GetBindingSprite("Foresee", Wizards.Controls.InputManager.Device.Gamepad);
            gamepadIcon.gameObject.ChangeActive(true);
        }
        else
        {
            gamepadIcon.gameObject.ChangeActive(false);
        }
    }

    public override bool IsAvailable()
    {
        // Availability depends only on CanForesee; the base check is not consulted.
        return Managers.Turn.CanForesee();
    }

    protected override bool ShouldBeVisible()
    {
        Dev.Log("ActionsForeseen", Managers.Turn.ActionsForeseen());
        // Hidden once actions have been foreseen, before any other check runs.
        if (Managers.Turn.ActionsForeseen())
        {
            return false;
        }

        return base.ShouldBeVisible() &&
               Mode.Game() &&
               Managers.Turn != null &&
               !Managers.Turn.GetUnitIsActing();
    }

    protected override void SetVisible(bool _visible)
    {
        base.SetVisible(_visible);
        // Width is 115 when shown and 0 when hidden, so the layout closes the gap.
        myRectTra.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _visible ? 115f : 0f);
    }
}
