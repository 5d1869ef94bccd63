/*
 * One row in a level list. It shows the level number, a play button titled from the level header,
 * a completed check and one marker per confidence goal. The row height switches between one and
 * two rows to fit its width. Clicking play loads just this level through the dream panel or the
 * in-game chapter-select panel, depending on the current menu mode.
 */
using TMPro;
using Wizards.SaveSystem;
using UnityEngine;
using UnityEngine.UI;
using Wizards.LevelBuilding;
using Wizards.People;

namespace Wizards.UI
{
	public class ChapterSelectLevelLine : MonoBehaviour
	{
		public TextMeshProUGUI number;
		public MainMenuButton playLevelButton;
		public RectTransform confidencePanel;
		public ChapterSelectLevelConfidenceEntry[] confidenceEntries;
		public Image completedCheck;

		private LevelFile level;

		private RectTransform myRectTra;
		private LayoutElement layout;

		public float widthCoef;

		private void Awake()
		{
			myRectTra = GetComponent<RectTransform>();
			layout = GetComponent<LayoutElement>();

			playLevelButton.AssignAction(OnPlayClicked);
		}

		public void SetLevel(LevelFile _level, int _number)
		{
			level = _level;

			number.text = $"{_number}.";
			LevelHeader header = Managers.Save.ReadLevelHeader(_level.FullName);
			// A blank or whitespace-only header name falls back to the file name.
			string buttonText = string.IsNullOrWhiteSpace(header.name) ? _level.FileName : header.name;

			if (playLevelButton != null && playLevelButton.myText != null)
			{
				playLevelButton.myText.text = buttonText;
			}
			else
			{
				Dev.LogWarning("playLevelButton", playLevelButton, "playLevelButton.myText", playLevelButton.myText);
			}

			if (completedCheck != null)
			{
				completedCheck.gameObject.SetActive(Managers.ConfidencePoints.IsDreamLevelCompleted(level));
			}

			// Confidence Goals are level-specific, not hardcoded.
			confidenceEntries.ForEach(e => e.gameObject.SetActive(false));
			ConfidenceGoalList goals = Managers.Save.LoadLevelConfidenceGoals(_level);
			foreach (ConfidenceGoal goal in goals)
			{
				if (Managers.Progress.IsCharacterUnlocked(goal.character))
				{
					ConfigureConfidenceGoalEntry(goal.character, Managers.ConfidencePoints.GoalPreviouslyCompleted(_level, goal));
				}
			}
		}

		private void Update()
		{
			// Chooses a 25 or 50 height by whether the button and goal panel fit beside each
			// other. For example, a button width of 200, a panel width of 100, a row width of 280
			// and widthCoef 30 give 300 < 310, so the height is 25.
			if(playLevelButton.myRectTra.rect.width + confidencePanel.rect.width < (myRectTra.rect.width + widthCoef))
			{
				layout.preferredHeight = 25f;
			}
			else
			{
				layout.preferredHeight = 50f;
			}
		}

		private void ConfigureConfidenceGoalEntry(CharacterNames _name, bool _completed)
		{
			// Every entry for this character is enabled, not just the first.
			for (int i = 0; i < confidenceEntries.Length; i++)
			{
				if (confidenceEntries[i].character == _name)
				{
					confidenceEntries[i].gameObject.SetActive(true);
					confidenceEntries[i].SetCompleted(_completed);
				}
			}
		}

		private void OnPlayClicked()
		{
			if(MenuHelper.GetMode() == MenuMode.dreamSelect)
			{
				Managers.DreamsPanel.LoadSingleLevel(level);
			}
			else
			{
				Managers.InGameMenu.chapterSelectPanel.LoadSingleLevel(level);
			}
		}
	}
}
