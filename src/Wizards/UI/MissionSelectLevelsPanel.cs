/*
 * Panel that lists the replayable levels of one mission, filled either from a stage ID or from an
 * official folder name. Both paths set the mission label and its region colour from mission data.
 * Both rebuild the entries from level files whose header marks them replayable, and point the
 * play-all button at the first level file. SetFolderName also handles proving grounds, which use
 * their own entry prefab and hide the play-all row.
 */
using TMPro;
using UnityEngine;
using Wizards.SaveSystem;

namespace Wizards.UI
{
  public class MissionSelectLevelsPanel : MonoBehaviour
  {
    public TextMeshProUGUI        missionLabel;
    public Transform              levelButtonContainer;
    public GameObject             newLabelObject;
    public GameObject             provingGroundsObject;

    public MissionSelectLevelButton playAllButton;
    public MissionSelectLevelEntry levelEntryPrefab;
    public MissionSelectLevelEntry provingGroundsPrefab;

    public void SetStageID(string _stageID)
    {
      var stage = Managers.Stage.stageList.GetStageByID(_stageID);
      if (stage != null)
      {
        missionLabel.text = stage.GetName();
      }

      // The stage's building folder supplies both the mission data and the level files.
      var buildPath = stage.GetStageBuildingFolder();
      MissionData data = Managers.Save.LoadMissionData(buildPath);
      missionLabel.color = Managers.UI.regionColors.GetColorForRegion(data.missionRegion);

      Dev.DestroyChildren(levelButtonContainer);
      LevelFile[] files = LevelFile.GetLevelFiles(stage.GetStageBuildingFolder());
      foreach (var file in files)
      {
        var header = Managers.Save.ReadLevelHeader(file.FullName);
        if(header.isReplayable)
        {
          var output = GameObject.Instantiate(levelEntryPrefab, levelButtonContainer);
          // Stage-ID entries are flagged as campaign, so they hide their completion icon.
          output.SetLevel(file, true);
        }
      }
      playAllButton.SetLevel(files[0], false);

      // Both markers are reset on every call, so SetAsNew must come after this to show the new
      // label.
      newLabelObject.SetActive(false);
      provingGroundsObject.SetActive(false);
    }

    public void SetAsNew()
    {
      newLabelObject.SetActive(true);
    }

    public void SetFolderName(string _folderName)
    {
      string labelText = _folderName;
      // Folder names are looked up among official levels, and a non-blank mission title replaces
      // the raw folder name.
      var category = LevelFile.Directory(_folderName, LevelFile.LevelType.Official);
      MissionData data = SaveManager.LoadMissionDataStatic(category);
      if (!string.IsNullOrWhiteSpace(data.title))
      {
        labelText = data.title;
      }
      missionLabel.text = labelText;
      missionLabel.color = Managers.UI.regionColors.GetColorForRegion(data.missionRegion);

      bool isProvingGrounds = data.isProvingGrounds;
      provingGroundsObject.SetActive(isProvingGrounds);

      Dev.DestroyChildren(levelButtonContainer);
      LevelFile[] files = LevelFile.GetLevelFiles(category);
      foreach (var file in files)
      {
        var header = Managers.Save.ReadLevelHeader(file.FullName);
        if (header.isReplayable)
        {
          var prefab = isProvingGrounds ? provingGroundsPrefab : levelEntryPrefab;
          var output = GameObject.Instantiate(prefab, levelButtonContainer);
          // Folder entries pass false, so they show dream-level completion instead of hiding it.
          output.SetLevel(file, false);
        }
      }

      if(isProvingGrounds)
      {
        // Hides the button's parent, so the whole play-all row disappears, not just the button.
        playAllButton.transform.parent.gameObject.SetActive(false);
      }
      else
      {
        playAllButton.SetLevel(files[0], false);
      }
    }
  }
}
