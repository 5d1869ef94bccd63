/*
 * Drives the main menu. Awake wires each button to its handler and shows the application version.
 * UpdatePanel shows or hides buttons from the loaded stage type, the level's return mode and the
 * mode the menu will restore to, and relabels restart and skip for dialog stages. The handlers
 * pass their work to the level, stage, editor and menu managers. Leaving through the menu or quit
 * button first adds the level's play time and logs a quit event when the menu would return to a
 * game. It also lets the meta menu run its leave step unless it blocks mission select.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using Wizards;
using Wizards.Stages;

namespace Wizards.UI
{
	public class MainMenuPanel : AbstractMenuPanel
	{
        private const bool	showFinalFeeback = false;

		public TextMeshProUGUI versionLabel;
		public TextMeshProUGUI timeLabel;

		[Header("Context Message")]
		public GameObject contextPanel;
		public TextMeshProUGUI contextLabel;

		[Header("Main Menu Buttons")]
		public MainMenuButton levelEditorButton;
		public MainMenuButton developerOptionsButton;
		public MainMenuButton missionSelectButton;
		public MainMenuButton rateLevelButton;
		public MainMenuButton restartButton;
		public MainMenuButton skipLevelButton;
		public MainMenuButton skipDreamButton;
		public MainMenuButton bugReportButton;
		public MainMenuButton feedbackButton;
		public MainMenuButton menuButton;
		public MainMenuButton quitButton;

		public FeedbackURLButton feedbackURLButton;

		public override bool ShouldBeActive(MenuMode _mode)
		{
			return _mode == MenuMode.main;
		}

		private void Awake()
		{
			this.levelEditorButton.AssignAction(this.OnLevelEditorClick);
			this.missionSelectButton.AssignAction(this.OnMissionSelectClick);
			this.rateLevelButton.AssignAction(this.OnRateLevelClick);
			this.restartButton.AssignAction(this.OnRestartClick);
			this.skipLevelButton.AssignAction(this.OnLevelSkipClick);
			this.skipDreamButton.AssignAction(this.OnDreamSkipClick);
			this.bugReportButton.AssignAction(Managers.InGameMenu.OnBugReportClick);
			this.feedbackButton.AssignAction(Managers.InGameMenu.OnFeedbackClick);
			this.menuButton.AssignAction(this.OnMenuClick);
			this.quitButton.AssignAction(this.OnQuitClick);

			this.versionLabel.text = Application.version;
		}

		protected override void UpdatePanel()
		{
			// True when closing the menu would return to the level editor; in that case the
			// editor, restart and skip-level options for gameplay stages are hidden.
			bool _restoreIsLevelEditor = Managers.InGameMenu.restoreMode == Mode.Modes.levelEditor;

			this.developerOptionsButton.gameObject.SetActive(Managers.Debug.DeveloperMode());
			// Shown when the level was launched from the editor and the menu is not already
			// returning there.
			this.levelEditorButton.gameObject.SetActive(Managers.Level.returnMode == LevelManager.ReturnMode.LevelEditor && !_restoreIsLevelEditor);
			this.missionSelectButton.gameObject.SetActive(Managers.Level.InFlashback);
			this.rateLevelButton.gameObject.SetActive(false);
            // Restart shows for gameplay stages that are not returning to the editor, and for
            // dialog stages in any case.
            this.restartButton.gameObject.SetActive(
				(!_restoreIsLevelEditor && (Managers.Stage.loadedStageType == StageType.Gameplay)) ||
				Managers.Stage.loadedStageType == StageType.Dialog);
            this.restartButton.myText.text = (Managers.Stage.loadedStageType == StageType.Dialog ? "Restart Scene" : "Restart Level");
            // && binds tighter than ||, so this reads as (not returning to the editor, a gameplay
            // stage and not a single flashback) or a dialog stage.
            this.skipLevelButton.gameObject.SetActive(!_restoreIsLevelEditor && Managers.Stage.loadedStageType == StageType.Gameplay && Managers.Level.returnMode != LevelManager.ReturnMode.FlashbackSingle || Managers.Stage.loadedStageType == StageType.Dialog);
            this.skipLevelButton.myText.text = (Managers.Stage.loadedStageType == StageType.Dialog ? "Skip Scene" : "Skip Level");
            // Skipping a dream is offered only inside an anxiety dream during the campaign.
            this.skipDreamButton.gameObject.SetActive(Managers.Stage.InAnxietyDream && Managers.Level.returnMode == LevelManager.ReturnMode.Campaign);
            this.feedbackURLButton.gameObject.ChangeActive(false);

			this.timeLabel.text = "Play Time: " + Managers.TotalTime.ToString();
			// A null or empty context message hides the context panel; otherwise the panel shows
			// the text.
			string _contextMessage = this.ContextMessage;
			if(string.IsNullOrEmpty(_contextMessage))
			{
				this.contextPanel.SetActive(false);
			}
			else
			{
				this.contextPanel.SetActive(true);
				this.contextLabel.text = _contextMessage;
			}
		}

		public void OnLevelEditorClick()
		{
			Managers.LevelEditor.StartLevelEditor();
		}

		public void OnMissionSelectClick()
		{
			// Temporary perks are cleared before leaving. Official levels whose folder is one of
			// the stage dream buildings go to the dreams meta menu, and all other levels go to the
			// chapter menu.
			Managers.Perks.ClearTemporaryPerks();
			if(Managers.Level.currentFile.IsOfficial() && Managers.Stage.AllStageDreamsBuildings.Contains(Managers.Level.currentFile.folder))
			{
				Managers.Stage.LoadMetaMenuWithoutStage(MetaMenu.MetaMenuScene.Dreams);
			}
			else
			{
				Managers.Stage.LoadMetaMenuWithoutStage(MetaMenu.MetaMenuScene.Chapter);
			}
		}

		public void OnRateLevelClick()
		{
			// Switches mode only when a level or recipe metric can be sent; otherwise the click
			// does nothing.
			if(Managers.Analytics.CanSendLevelMetric || Managers.Analytics.CanSendRecipeMetric)
			{
				Managers.InGameMenu.MenuMode = MenuMode.levelRating;
			}
		}

		public void OnLevelSkipClick()
		{
			Managers.Stage.SkipLevelButtonPressed();
		}

		public void OnDreamSkipClick()
		{
			Managers.Stage.SkipDreamButtonPressed();
		}

		public void OnRestartClick()
		{
			// Gameplay stages restart the level with its transition; any other stage reloads as a
			// whole.
			if(Managers.Stage.loadedStageType == StageType.Gameplay)
			{
				Managers.Level.RestartCurrentLevel(skipTransition: false);
			}
			else
			{
				Managers.Stage.ReloadCurrentStage();
			}
		}

		public void OnMenuClick()
		{
			// Play time is added only when the menu would return to a game, rounded to a whole
			// number, so 90.6 becomes 91.
			bool _inGame = Managers.InGameMenu.restoreMode == Mode.Modes.game;

			if(_inGame)
			{
				Managers.TotalTime.totalLevelTime += Mathf.RoundToInt(Managers.Level.stats.totalLevelTime);
				Managers.Analytics.LevelQuitEvent();
			}
			if(Managers.MetaMenu != null && !Managers.MetaMenu.BlockMissionSelect)
			{
				Managers.MetaMenu.OnBeforeLeaveMetaMenu();
			}

			Managers.Stage.LoadMainMenuScene(MenuMode.main);
		}

		/// <summary>
		/// Does the same bookkeeping as OnMenuClick; inside the editor Application.Quit is not
		/// called, so only the bookkeeping runs.
		/// </summary>
		public void OnQuitClick()
		{
			bool _inGame = Managers.InGameMenu.restoreMode == Mode.Modes.game;
			if(_inGame)
			{
				Managers.TotalTime.totalLevelTime += Mathf.RoundToInt(Managers.Level.stats.totalLevelTime);
				Managers.Analytics.LevelQuitEvent();
			}

			if(Managers.MetaMenu != null && !Managers.MetaMenu.BlockMissionSelect)
			{
				Managers.MetaMenu.OnBeforeLeaveMetaMenu();
			}

			if(!Application.isEditor)
			{
				Application.Quit();
			}
		}
	}
}
