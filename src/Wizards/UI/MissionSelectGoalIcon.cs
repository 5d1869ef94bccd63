/*
 * Icon row for one character goal of a level. It shows the character's name and a checked or
 * unchecked sprite for earlier completion, and switches to the signature colour once the goal is
 * completed. Each call also adds one to the mission select panel's goal counter for that
 * character, so calling SetGoal twice for one goal counts it twice.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Wizards.LevelBuilding;
using Wizards.People;
using Wizards.SaveSystem;

namespace Wizards.UI
{
  public class MissionSelectGoalIcon : MonoBehaviour
  {
    public Image                  icon;
    public TextMeshProUGUI        label;

    public Sprite                 checkedSprite;
    public Sprite                 uncheckedSprite;

    public void SetGoal(LevelFile _level, ConfidenceGoal _goal)
    {
      bool completed = Managers.ConfidencePoints.GoalPreviouslyCompleted(_level, _goal);

      label.text = Managers.Characters.GetCharacterDisplayName(_goal.character);
      icon.sprite = completed ? checkedSprite : uncheckedSprite;

      // Goals not yet completed keep the label's prefab colour.
      if (completed)
      {
        label.color = Managers.Characters.GetClassData(_goal.character).signatureColour;
      }

      // Characters other than these five leave every counter unchanged.
      if(_goal.character == CharacterNames.WitchCop)
      {
        Managers.MissionSelectPanel.witchGoals++;
      }
      else if (_goal.character == CharacterNames.NavySeer)
      {
        Managers.MissionSelectPanel.seerGoals++;
      }
      else if (_goal.character == CharacterNames.NecroMedic)
      {
        Managers.MissionSelectPanel.necroGoals++;
      }
      else if (_goal.character == CharacterNames.Druid)
      {
        Managers.MissionSelectPanel.druidGoals++;
      }
      else if (_goal.character == CharacterNames.RiotPriest)
      {
        Managers.MissionSelectPanel.priestGoals++;
      }
    }
  }
}
