/*
 * Row for one level in mission select. It sets up its play button and rebuilds goal icons for the
 * level's sorted confidence goals, but only for characters already unlocked. It then either hides
 * the completion icon for campaign levels or shows whether a dream level was completed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Wizards.LevelBuilding;
using Wizards.SaveSystem;

namespace Wizards.UI
{
  public class MissionSelectLevelEntry : MonoBehaviour
  {
    public MissionSelectLevelButton       button;
    public Transform                      iconContainer;
    public GameObject                     IconPrefab;
    public Image                          completedIcon;
    public Sprite                         checkedSprite;
    public Sprite                         uncheckedSprite;

    public void SetLevel(LevelFile _level, bool _isCampaign)
    {
      button.SetLevel(_level);

      // Clearing first stops icons piling up when the same entry is set again.
      Dev.DestroyChildren(iconContainer);

      ConfidenceGoalList goals = Managers.Save.LoadLevelConfidenceGoals(_level);
      goals.Sort();
      foreach(var goal in goals)
      {
        if(Managers.Progress.IsCharacterUnlocked(goal.character))
        {
          var go = Instantiate(IconPrefab, iconContainer);
          go.GetComponent<MissionSelectGoalIcon>().SetGoal(_level, goal);
        }
      }

      if(_isCampaign)
      {
        completedIcon.gameObject.SetActive(false);
        // With the completion icon hidden, the left text margin is zeroed so the label starts at
        // the edge.
        var margin = (Vector3)button.myText.margin;
        margin.x = 0;
        button.myText.margin = margin;
      }
      else
      {
        bool completed = Managers.ConfidencePoints.IsDreamLevelCompleted(_level);
        completedIcon.sprite = completed ? checkedSprite : uncheckedSprite;
      }
    }
  }
}
