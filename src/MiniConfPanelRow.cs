/*
 * Drives the row of per-character confidence goal panels and the hover tip that describes
 * confidence goals. The parameterless Update runs each frame and shows an info panel while the
 * mouse is over the row. The Update(bool) overload, called with a show flag, refreshes every panel
 * from the goals held by the confidence points manager and moves the panels between a compact row
 * and an expanded column. ShowConfGoalsTip and CompleteConfGoalsTip control a separate tip panel.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Wizards;
using Wizards.LevelBuilding;
using Wizards.People;
using Wizards.UI;

public class MiniConfPanelRow: MonoBehaviour
{
    [TextArea]
    public string description = "Tricky optional objectives. You can't always get them all at once, but you can always come back later with new perks to try again. Confidence unlocks outfits but never gameplay advantages.";
    private string keyTip = "";
    private bool keyTipHovered = false;
    public List<ConfidenceGoalMiniPanel> confPanels;
    public Transform rowTransform;
    public Transform columnTransform;
    
    private bool shown = false;
    
    public RectTransform rect;
    public ConfidenceGoalMiniPanel tip;
    public GameObject reminder;
    
    void Awake()
    {
        // Registers this row so the confidence points manager can reach it.
        Managers.ConfidencePoints.miniConfPanelsRow = this;
    }
    void Update()
    {
        Dev.Log("ConfPanel", "Row update");
        if (Dev.MouseWithinRecTra(rect))
        {
            Dev.Log("ConfPanel", "mouse in rect");
            // keyTip is added once and cleared when the mouse leaves, so the "press Space" line appears only the
            // first time the row is hovered after ShowConfGoalsTip.
            Managers.UI.ShowInfoPanel("Confidence Goals", description + keyTip);
            keyTipHovered = keyTip != "";
        }
        else if (keyTipHovered)
        {
            keyTip = "";
            keyTipHovered = false;
        }
    }

    public void ShowConfGoalsTip()
    {
        tip.gameObject.SetActive(true);
        keyTip = "\n\n<color=yellow>Press Space so we know you've read this.</color>";
    }

    public void CompleteConfGoalsTip()
    {
        tip.SetComplete(InstructionPanelEntry.Status.complete);
    }
    public void Update(bool _show)
    {
        foreach (var panel in confPanels)
        {
            ConfidenceGoal goal = Managers.ConfidencePoints.GetGoalForPerson(panel.character);
            // A goal for a locked character is treated as absent, so its panel is hidden.
            if (!Managers.Progress.IsCharacterUnlocked(panel.character))
            {
                goal = null;
            }

            if (goal != null)
            {
                // Status checks run in priority order: complete beats previously completed, which
                // beats failed. A goal completed now therefore shows as complete even if it was
                // completed before.
                InstructionPanelEntry.Status status = InstructionPanelEntry.Status.incomplete;
                if (goal.IsObjectiveComplete())
                {
                    status = InstructionPanelEntry.Status.complete;
                }
                else if (goal.PreviouslyCompleted())
                {
                    status = InstructionPanelEntry.Status.previouslyComplete;
                }
                else if (goal.IsObjectiveFailed())
                {
                    status = InstructionPanelEntry.Status.failed;
                }

                panel.goal = goal;
                panel.SetComplete(status);
                panel.Configure(goal.goalName, goal.progressString);
                // Expanding marks the panel read and moves it, with its texts, into the column;
                // collapsing moves it back to the row with its texts hidden. Guidance shows only
                // when expanded and only if the panel has some.
                if (_show)
                {
                    panel.MarkAsRead();
                    panel.transform.SetParent(columnTransform);
                }
                else
                {
                    panel.transform.SetParent(rowTransform);
                }
                panel.textsObject.ChangeActive(_show);
                panel.guidanceObject.ChangeActive(_show && panel.hasGuidance);
                panel.gameObject.ChangeActive(true);
            }
            else
            {
                panel.gameObject.ChangeActive(false);
            }
        }
        
        reminder.ChangeActive(_show);
        // The reminder is moved to the last position so it stays after all the panels in the
        // layout.
        reminder.transform.SetAsLastSibling();
        shown = _show;
    }

    /// <summary>
    /// Returns the first panel for the character, or null if none matches.
    /// </summary>
    public ConfidenceGoalMiniPanel GetPanelForCharacter(CharacterNames character)
    {
        foreach (var panel in confPanels)
        {
            if (panel.character == character)
            {
                return panel;
            }
        }
        return null;
    }

    public void AssignGoalForCharacter(ConfidenceGoal goal, CharacterNames character, InstructionPanelEntry.Status status)
    {
        // Unlike GetPanelForCharacter, this updates every panel for the character, not only the
        // first.
        foreach (var panel in confPanels)
        {
            if (panel.character == character)
            {
                panel.goal = goal;
                panel.gameObject.SetActive(true);
                panel.SetComplete(status);
            }
        }
    }
}
