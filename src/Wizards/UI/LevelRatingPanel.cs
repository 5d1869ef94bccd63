/*
 * Collects the player's rating of the current level. Positive and neutral ratings submit straight
 * away. A negative rating swaps the rating buttons for a panel of problem checkboxes and a text
 * field, and the submit button there sends the rating together with the checked problem names. On
 * activation the panel loads any stored rating for the level's metric name and marks the matching
 * button selected. SubmitRating stores the rating for non-generated levels, reports it to
 * analytics and sends a problem report for a negative rating with free text. It then moves on to
 * the music rating menu or exits, as skipping does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Wizards.People;

namespace Wizards.UI
{
	public class LevelRatingPanel : AbstractMenuPanel
	{
		[Header("Level Ratings Panel")]
		
        public LevelRatingButton ratingPositiveButton;
        public LevelRatingButton ratingNeutralButton;
        public LevelRatingButton ratingNegativeButton;	
        public MainMenuButton skipRatingButton;
        public TMP_InputField problemTextField;
        public MainMenuButton problemCancelButton;
        public MainMenuButton problemSubmitButton;
		public GameObject ratingButtonsPanel;
		public GameObject problemCheckboxesPanel;

		/// <summary>
		/// Every NamedCheckboxButton under the panel, gathered once in Awake with includeInactive,
		/// since the checkbox panel is hidden when the panel activates.
		/// </summary>
		private NamedCheckboxButton[] checkBoxes;
		/// <summary>
		/// Stored rating for the current level, or null if there is none; it is refreshed on each
		/// activation and used to preselect the buttons and checkboxes.
		/// </summary>
		private LevelRatingData ratingData;

		public override bool ShouldBeActive(MenuMode _mode)
		{
			return _mode == MenuMode.levelRating;
		}

		private void Awake()
		{
			this.ratingPositiveButton.AssignAction(this.OnRatingPositiveClicked);
			this.ratingNeutralButton.AssignAction(this.OnRatingNeutralClicked);
			this.ratingNegativeButton.AssignAction(this.OnRatingNegativeClicked);
			this.skipRatingButton.AssignAction(this.OnSkipRatingClicked);
			this.problemCancelButton.AssignAction(this.OnProblemCancelClicked);
			this.problemSubmitButton.AssignAction(this.OnProblemSubmitClicked);
			this.checkBoxes = GetComponentsInChildren<NamedCheckboxButton>(includeInactive: true);
			this.ratingData = null;
		}

		protected override void UpdatePanel()
		{
			base.UpdatePanel();
		}

		public override void OnActivatePanel()
		{
			base.OnActivatePanel();
			this.ratingButtonsPanel.SetActive(true);
			this.problemCheckboxesPanel.SetActive(false);

			// Ratings are keyed by the level's metric name and use +1, 0 and -1; with no stored
			// rating, no button is selected.
			this.ratingData = Managers.Ratings.GetRatingForLevel(Managers.Level.currentFile.MetricName);
			this.ratingPositiveButton.isSelected = this.ratingData != null && this.ratingData.rating == +1;
			this.ratingNeutralButton.isSelected = this.ratingData != null && this.ratingData.rating ==  0;
			this.ratingNegativeButton.isSelected = this.ratingData != null && this.ratingData.rating == -1;
		}

		public void OnRatingPositiveClicked()
		{
			this.SubmitRating(+1);
		}

		public void OnRatingNeutralClicked()
		{
			this.SubmitRating(0);
		}

		/// <summary>
		/// A negative click does not submit yet: the checkboxes are restored from the stored
		/// problems and the text field is cleared before the problem panel shows.
		/// </summary>
		public void OnRatingNegativeClicked()
		{
			foreach(var _checkbox in this.checkBoxes)
			{
				_checkbox.isChecked = this.ratingData != null && this.ratingData.problems.Contains(_checkbox.fieldName);
			}
			this.problemTextField.text = "";

			this.ratingButtonsPanel.SetActive(false);
			this.problemCheckboxesPanel.SetActive(true);
		}

		public void OnSkipRatingClicked()
		{
			if(Managers.Analytics.CanSendMusicMetric)
			{
				Managers.InGameMenu.LaunchInMode(MenuMode.musicRating, restore: true);
			}
			else
			{
				Managers.InGameMenu.ExitMenu(transition: true);
			}
		}

		/// <summary>
		/// Goes back to the rating buttons without submitting; checkbox states are left as they
		/// are.
		/// </summary>
		public void OnProblemCancelClicked()
		{
			this.ratingButtonsPanel.SetActive(true);
			this.problemCheckboxesPanel.SetActive(false);
		}

		public void OnProblemSubmitClicked()
		{
			// Names are lowercased and collected in a set, so checkboxes named Bugs and bugs give
			// a single entry.
			var problems = new HashSet<string>();
			foreach(var _checkbox in this.checkBoxes)
			{
				if(_checkbox.isChecked)
				{
					problems.Add(_checkbox.fieldName.ToLowerInvariant());
				}
			}
			this.SubmitRating(-1, problems);
		}

		private bool IsChecked(string _fieldName)
		{
			return this.checkBoxes.Any(_checkbox => _checkbox.isChecked && _checkbox.fieldName == _fieldName);
		}

		private void SubmitRating(int _rating, HashSet<string> _problems = null)
		{
			// _problems is null for positive and neutral ratings.
			var ratingData = new LevelRatingData(_rating, _problems);

			// Ratings for generated levels are not stored, but the analytics event below is still
			// sent.
			if(!Managers.Level.currentFile.IsGenerated())
			{
				Managers.Ratings.SetRatingForLevel(Managers.Level.currentFile.MetricName, ratingData);
			}
			Managers.Analytics.LevelRatingEvent(_rating, _problems);

			// A free-text report is sent only for a negative rating with non-blank text. Generated
			// levels are named by their recipe metric with a "Recipe: " prefix, and if that name
			// is null no report is sent.
			if(_rating == -1 && !String.IsNullOrWhiteSpace(this.problemTextField.text))
			{
				string logName = null;
				if(Managers.Level.currentFile.IsGenerated())
				{
					logName = Managers.Analytics.GetRecipeMetricName(Managers.Level.currentFile);
					if(logName != null)
					{
						logName = $"Recipe: {logName}";
					}
				}
				else
				{
					logName = Managers.Level.currentFile.MetricName;
				}

				if(logName != null)
				{
					Managers.Feedback.SendLevelProblemReport(logName, this.problemTextField.text, _problems);
				}
			}

			// Cleared so the next opening of the problem panel starts empty.
			this.problemTextField.text = "";

			if(Managers.Analytics.CanSendMusicMetric)
			{
				Managers.InGameMenu.LaunchInMode(MenuMode.musicRating, restore: true);
			}
			else
			{
				Managers.InGameMenu.ExitMenu(transition: true);
			}
		}
	}
}
