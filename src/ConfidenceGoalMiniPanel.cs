using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Wizards.LevelBuilding;
using Wizards.People;

/// <summary>
/// One character's confidence goal in the row of mini panels: an icon for its status, and texts
/// with the goal's name and, when it has one, its progress as guidance.
/// </summary>
public class ConfidenceGoalMiniPanel : MonoBehaviour
{
    public CharacterNames character;
    [System.NonSerialized]
    public ConfidenceGoal goal;

    public Image icon;
    public Sprite incompleteSprite;
    public Sprite completeSprite;
    public Color incompleteColour = Color.white;
    public Color completeColour = Color.green;
    public Color failedColour = Color.red;
    public Color previouslyCompleteColour = Color.gray;

    public GameObject textsObject;
    public TextMeshProUGUI nameText;
    public GameObject guidanceObject;
    public TextMeshProUGUI guidanceText;
    /// <summary>
    /// Shown until the goal has been read in the column view.
    /// </summary>
    public GameObject unreadMarker;

    public bool hasGuidance { get; private set; }

    public void Configure(string _goalName, string _progress)
    {
        nameText.text = _goalName;
        hasGuidance = !string.IsNullOrEmpty(_progress);
        guidanceText.text = hasGuidance ? _progress : "";
    }

    public void SetComplete(InstructionPanelEntry.Status _status)
    {
        bool done = _status == InstructionPanelEntry.Status.complete || _status == InstructionPanelEntry.Status.previouslyComplete;
        icon.sprite = done ? completeSprite : incompleteSprite;
        switch (_status)
        {
            case InstructionPanelEntry.Status.complete: icon.color = completeColour; break;
            case InstructionPanelEntry.Status.failed: icon.color = failedColour; break;
            case InstructionPanelEntry.Status.previouslyComplete: icon.color = previouslyCompleteColour; break;
            default: icon.color = incompleteColour; break;
        }
    }

    public void MarkAsRead()
    {
        unreadMarker.SetActive(false);
    }
}
