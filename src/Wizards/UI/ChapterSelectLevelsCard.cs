/*
 * Right-hand card listing the replayable levels of either a stage or a level directory. SetStageID
 * and SetDirectory each set one source and clear the other. Play All later uses the directory in
 * dream-select mode and the stage otherwise. A stage that is not replayable shows the error
 * components in place of the list.
 */
using System.Linq;
using Wizards.SaveSystem;
using Wizards.Stages;
using UnityEngine;
using UnityEngine.Serialization;

namespace Wizards.UI
{
	/// <summary>
	/// The right-hand side card of the Chapter Select panel.
	/// </summary>
	public class ChapterSelectLevelsCard : MonoBehaviour
	{
		public ChapterSelectLevelLine levelLinePrefab;
		public Transform levelLinesContainer;
		[FormerlySerializedAs("briefingButton")]
		public MainMenuButton playAllButton;


		public GameObject[] showLevelsComponents;

		public GameObject[] showErrorComponents;
		private LoadableStage stage;
		private LevelFile directory = LevelFile.none;

		private void Awake()
		{
			playAllButton.AssignAction(OnPlayAllClick);
		}

		public void SetStageID(string _stageID)
		{
			stage = Managers.Stage.stageList.GetStageByID(_stageID);
			directory = LevelFile.none;
			if (Managers.Stage.ReplayableGameplayStages.Contains(_stageID))
			{
				LevelFile[] levels = LevelFile.GetLevelFiles(stage.GetStageBuildingFolder());
				GenerateLevelLines(levels);
			}
			else
			{
				ShowErrorMessage(true);
			}
		}
		public void SetDirectory(LevelFile _dir)
		{
			// Clearing the stage means Play All only has the directory to use, which it does in
			// dream-select mode.
			stage = null;
			directory = _dir;
			LevelFile[] levels = LevelFile.GetLevelFiles(directory);
			GenerateLevelLines(levels);
		}

		private void GenerateLevelLines(LevelFile[] _levels)
		{
			ShowErrorMessage(false);

			Dev.DestroyChildren(levelLinesContainer);

			// Numbers advance only for levels that get a line, so skipped levels leave no gaps.
			// For files A, B (not replayable) and C, the numbers are 1 for A and 2 for C.
			int levelNumber = 1;
			foreach (LevelFile level in _levels)
			{
				// Skip non-replayable levels.
				if (!Managers.Save.ReadLevelHeader(level.FullName).isReplayable)
				{
					continue;
				}

				ChapterSelectLevelLine line = Instantiate(levelLinePrefab, levelLinesContainer);
				line.SetLevel(level, levelNumber++);
			}
		}

		private void ShowErrorMessage(bool _show)
		{
			// The two groups are always toggled opposite to each other.
			showLevelsComponents.ForEach(go => go.SetActive(!_show));
			showErrorComponents.ForEach(go => go.SetActive(_show));
		}

		public void OnPlayAllClick()
		{
			if (MenuHelper.GetMode() == MenuMode.dreamSelect)
			{
				Managers.DreamsPanel.LoadDreamMission(directory);
			}
			else
			{
				Managers.InGameMenu.chapterSelectPanel.LoadChapterSelectStage(stage);
			}
		}
	}
}
