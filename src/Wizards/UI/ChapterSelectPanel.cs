/*
 * A menu panel for three menu modes: chapter select, new-game chapter select and chapter intro. On
 * first activation it walks the stage order, assigns gameplay stages to the chapter lines'
 * polaroids in order, and decides which chapters show, how many missions they reveal and which
 * ones are new. Clicking a polaroid either opens an animated levels popup, led by a temporary copy
 * of that polaroid, or shows an overwrite warning, depending on the mode. Loads are deferred: a
 * request stores `loadingStage` or `loadingSingleLevel` and starts a fade-out, and `UpdatePanel`
 * performs the load once the fade has finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Wizards.SaveSystem;
using Wizards.Stages;

namespace Wizards.UI
{
	public class ChapterSelectPanel : AbstractMenuPanel 
	{
		/// <summary>
		/// Stage ID that counts as completed in every check here, whatever the save data says.
		/// </summary>
		private static readonly string firstStageID = "Game_Prologue";

		public ScriptedActionList actions;

		[Header("New Game Chapter Select Components")]
		public GameObject overwriteWarning;
		private MissionPolaroid overwriteWarningPolaroid;
		public GameObject overwriteJumpAheadWarning;
		public MainMenuButton confirmOverwriteButton, cancelOverwriteButton;
		private LoadableStage loadingStage;
		public List<ChapterLineBehaviour> chapterLines = new List<ChapterLineBehaviour>();
		public List<GameObject> newGameMessages;

		public GameObject replayMessage;

		[Header("Mission Select Components")]
		public ChapterSelectLevelsCard missionLevelsPopup;
		public CanvasGroup missionLevelsPopupCanvasGroup;
		public RoundedPanel missionLevelsPopupBackground;
		public Transform polaroidDummyPosition;
		public MainMenuButton closeLevelCardButton;
		public MainMenuButton levelCardMessageOKButton;
		public float transitionTime;
		public AnimationCurve polaroidMoveCurve;
		private MissionPolaroid selectedPolaroid;
		private Transform dummyPolaroid;
		private TransformData dummyPolaroidOriginalPosition;
		private bool initialized;

		/// <summary>
		/// `LevelFile.none` means no single-level load is pending.
		/// </summary>
		private LevelFile loadingSingleLevel = LevelFile.none;

		public override bool ShouldBeActive(MenuMode _mode)
		{
			return _mode == MenuMode.chapterSelect
				|| _mode == MenuMode.newGameChapterSelect
				|| _mode == MenuMode.chapterIntro;
		}

		public bool NewGameChapterSelect => MenuHelper.GetMode() == MenuMode.newGameChapterSelect;
		public bool ChapterSelect => MenuHelper.GetMode() == MenuMode.chapterSelect;
		public bool ChapterIntro => MenuHelper.GetMode() == MenuMode.chapterIntro;
		/// <summary>
		/// `&amp;&amp;` binds tighter than `||`, so this is true in new-game mode while the
		/// overwrite warning is hidden, or in chapter select while the levels popup is hidden; it
		/// is always false in chapter intro.
		/// </summary>
		public bool Interactive => NewGameChapterSelect && !overwriteWarning.activeInHierarchy
			|| ChapterSelect && !missionLevelsPopup.gameObject.activeInHierarchy;
		public bool inChapterSelectScene { get; set; }

		public override void OnActivatePanel()
		{
			base.OnActivatePanel();

			// Setup runs once per panel instance; later activations only snap the scripted actions
			// to their end state.
			if(!initialized)
			{
				InitializePanel();

				if(actions != null)
				{
					if (ChapterIntro)
					{
						actions.StartFromTheTop();
					}
					else
					{
						actions.InstantComplete();
					}
				}

				overwriteWarning.SetActive(false);
				overwriteWarningPolaroid = null;
				confirmOverwriteButton.AssignAction(OnOverwriteConfirm);
				cancelOverwriteButton.AssignAction(OnOverwriteCancel);
				closeLevelCardButton.AssignAction(OnCloseLevelCardClick);
				levelCardMessageOKButton.AssignAction(OnCloseLevelCardClick);
				missionLevelsPopupBackground.FadeAlpha = 0;

				foreach(var go in newGameMessages)
				{
					go.SetActive(NewGameChapterSelect);
				}
				replayMessage.SetActive(ChapterSelect);

				initialized = true;
			}
			else if(actions != null)
			{
				actions.InstantComplete();
			}

			// Clears any pending stage load and hides the popup, destroying a dummy polaroid left
			// over from a previous visit.
			loadingStage = null;
			missionLevelsPopup.gameObject.SetActive(false);
			missionLevelsPopupBackground.gameObject.SetActive(false);
			missionLevelsPopupCanvasGroup.interactable = false;
			if(dummyPolaroid != null)
			{
				dummyPolaroid.gameObject.SetActive(false);
				Destroy(dummyPolaroid.gameObject);
				dummyPolaroid = null;
			}
		}

		private void InitializePanel()
		{
			// Copy the gameplay stages into a list
			var stageBuffer = new List<LoadableStage>();

			int stageCount = 0;

			// `stageCount` counts every completed gameplay stage. `missionsToAdd` counts only
			// those before the current stage, since the last chapter screen. For example, with the
			// order ChapterA, G1 done, G2 done, ChapterB, G3 done, then current G4: the ChapterB
			// screen resets the count, so `missionsToAdd` ends at 1 and `stageCount` at 3.
			int missionsToAdd = 0; // how many missions the game hasn't seen yet
			bool reachedCurrentStage = false;
			foreach (var stage in Managers.Stage.stageList.stageOrder)
			{
				// Stop counting new missions when it reaches the current one if the player has gone back to a mission select chapter
				if (stage == Managers.Stage.currentStage)
				{
					Dev.Log("NewMissions", "reached current stage");
					reachedCurrentStage = true;
				}

				// Add every gameplay stage in order to the list
				if(stage.Type == StageType.Gameplay)
				{
					Dev.Log("NewMissions", stage, "is gameplay");
					if(Managers.Stage.IsStageCompleted(stage) || stage.stageID == firstStageID)
					{
						Dev.Log("NewMissions", "is completed");
						++stageCount;
						if(!reachedCurrentStage)
						{
							++missionsToAdd;
							Dev.Log("NewMissions", "haven't reached current stage yet, increasing count to", missionsToAdd);
						}
					}

					stageBuffer.Add(stage);
				}
				else if(stage.Type == StageType.ChapterScreen && !reachedCurrentStage)
				{
					// New missions since last chapter resets at the start of every chapter.
					Dev.Log("NewMissions", stage, "is a chapter screen, resetting count from", missionsToAdd);
					missionsToAdd = 0;
				}
			}

			// Hands out buffered stages one by one across every chapter's polaroids. Once the
			// buffer runs out, the remaining polaroids get no stage, but later chapters still
			// build their lists.
			int stagesToAssign = 0;
			ChapterLineBehaviour completedChapter = null;
			ChapterLineBehaviour completedChapterPrev = null;
			foreach(var chapter in chapterLines)
			{
				if(NewGameChapterSelect)
				{
					chapter.canBeShown = true;
				}
				chapter.MakePolaroidList();
				foreach(var polaroid in chapter.polaroids)
				{
					if(stagesToAssign >= stageBuffer.Count)
					{
						break;
					}
					polaroid.SetStage(stageBuffer[stagesToAssign]);
					// The first stage is always complete; new-game mode checks for a mission
					// checkpoint file; chapter select checks stage completion.
					if (polaroid.myStage.stageID == firstStageID)
					{
						polaroid.isCompleted = true;
					}
					else if(NewGameChapterSelect)
					{
						polaroid.isCompleted = Managers.Save.StageHasMissionCheckpointFile(polaroid.myStage.stageID);
					}
					else
					{
						polaroid.isCompleted = Managers.Stage.IsStageCompleted(polaroid.myStage.stageID);
					}
					Dev.Log("IncompletePhoto", stageBuffer[stagesToAssign].displayName, "complete?", polaroid.isCompleted);
					Dev.Log("ChapterCompleted", stageBuffer[stagesToAssign].displayName, "p assign", stagesToAssign, "completedcount", stageCount);
					// The index at `stageCount` also passes this test, so the chapter holding the
					// next unplayed slot is shown; only indices below it add to
					// `missionsToReveal`. With `stageCount` 3, indices 0 to 3 show their chapter
					// and 0 to 2 reveal. `completedChapter` ends as the last chapter that passed.
					if (stagesToAssign <= stageCount)
					{
						completedChapter = chapter;
						if(!chapter.canBeShown)
						{
							Dev.Log("ChapterCompleted", chapter, "can be shown");
						}
						chapter.canBeShown = true;
						chapter.missionsNewThisTime = missionsToAdd;
						if (stagesToAssign < stageCount)
						{
							chapter.missionsToReveal++;
							// When a later chapter has revealed missions, the new-mission count is
							// kept on that chapter only.
							if (completedChapterPrev != null)
							{
								completedChapterPrev.missionsNewThisTime = 0;
							}
						}
					}
					++stagesToAssign;
				}
				if (NewGameChapterSelect)
				{
					// New-game mode reveals every polaroid, whatever its progress.
					chapter.missionsToReveal = chapter.polaroids.Count;
				}

				completedChapterPrev = chapter;
			}

			if (ChapterIntro)
			{
				MarkChapterAsCurrent(completedChapter, missionsToAdd);
				foreach (var chapter in chapterLines)
				{
					chapter.SetColours();
				}
			}
		}

		protected override void UpdatePanel()
		{
			base.UpdatePanel();

			// The load waits until the fade-out has finished; clearing `loadingStage` afterwards
			// makes it happen once.
			if(loadingStage != null && Managers.Fade.FadedOut())
			{
				if(Managers.InGameMenu.chapterSelectPanel.NewGameChapterSelect)
				{
					// In new-game mode, choosing the first stage when it is already completed
					// resets and saves progress, deletes turn states and loads the next stage; any
					// other stage overwrites progress and jumps to it.
					if(loadingStage.stageID == firstStageID && Managers.Stage.IsStageCompleted(loadingStage))
					{
						Dev.LogWarning("ChapterSelect", "Launching first stage with no stages complete, start new game instead");
						Managers.Save.ResetProgressData();
						Managers.Save.SaveProgressData();
						Managers.Save.DeleteAllTurnStates();
						Managers.Stage.LoadNextStage();
					}
					else
					{
						Managers.Stage.OverwriteProgressAndJumpToStage(loadingStage.stageID, true);
					}
				}
				else
				{
					// Chapter-select replays go through the flashback loader, built from the
					// stage's saved data string.
					Managers.Stage.LoadFlashbackMission(LevelFile.FromSaveDataString(loadingStage.StageData));
				}
				loadingStage = null;
			}
			else if(loadingSingleLevel != LevelFile.none && Managers.Fade.FadedOut())
			{
				Managers.Stage.LoadFlashbackLevel(loadingSingleLevel);
				loadingSingleLevel = LevelFile.none;
			}
		}

		private void MarkChapterAsCurrent(ChapterLineBehaviour chapter, int _newMissions)
		{
			chapter.isCurrentAct = true;
			Dev.Log("NewMissions", "setting current act", chapter, "new missions count to", chapter.missionsNewThisTime);
			// Always true in chapter intro, so the chapter is told to load the next stage once its
			// sequence ends.
			if(!Interactive)
			{
				chapter.loadNextStageWhenDone = true;
			}
		}

		public void MissionPolaroidClicked(MissionPolaroid _polaroid)
		{
			if(ChapterSelect)
			{
				selectedPolaroid = _polaroid;
				// The copy, not the clicked polaroid, is what animates toward
				// `polaroidDummyPosition`; the original stays in its chapter line.
				var replicaPolaroid = Instantiate(selectedPolaroid);
				dummyPolaroid = replicaPolaroid.transform;

				replicaPolaroid.ConvertToDummy();	// Removes unnecessary elements from the polaroid e.g. missionNumberGlow, flipButton_effects

				// Transform the new polaroid to like where the old one is
				Dev.CopyTransformFromAndTo(selectedPolaroid.transform, replicaPolaroid.transform, true);

				// Change the position of the copied polaroid at the same level as the missionPolaroidDummyPosition
				dummyPolaroid.transform.SetParent(polaroidDummyPosition.transform.parent);
				// The start pose is captured after reparenting, so the lerp runs between two poses
				// under the same parent. Last sibling makes it draw over its siblings.
				dummyPolaroidOriginalPosition = new TransformData(dummyPolaroid);
				dummyPolaroid.transform.SetAsLastSibling();

				StartCoroutine(ShowPopup());
				missionLevelsPopup.gameObject.SetActive(true);
				missionLevelsPopup.SetStageID(_polaroid.myStage.stageID);
			}
			else if(NewGameChapterSelect)
			{
				overwriteWarningPolaroid = _polaroid;
				// The jump-ahead warning only appears for a stage whose polaroid is not completed.
				overwriteJumpAheadWarning.SetActive(!_polaroid.isCompleted);
				overwriteWarning.SetActive(true);
			}
		}

		private IEnumerator ShowPopup()
		{
			missionLevelsPopupCanvasGroup.interactable = false;
			missionLevelsPopup.gameObject.SetActive(true);
			missionLevelsPopupBackground.gameObject.SetActive(true);
			missionLevelsPopupBackground.enabled = true;

			// Applies the start pose and waits one frame before timing begins. The popup stays
			// non-interactive until the final pose is applied; unscaled time keeps the animation
			// running when time scale is zero.
			LerpPopup(0);
			yield return null;
			for(float _timer = 0; _timer < transitionTime; _timer += Time.unscaledDeltaTime)
			{
				LerpPopup(_timer / transitionTime);
				yield return null;
			}
			// Sets the exact end state, since the loop stops short of 1; with a `transitionTime`
			// of zero the loop is skipped entirely.
			LerpPopup(1);
			missionLevelsPopupCanvasGroup.interactable = true;
		}

		private IEnumerator HidePopup()
		{
			missionLevelsPopupCanvasGroup.interactable = false;
			for (float _timer = 0; _timer < transitionTime; _timer += Time.unscaledDeltaTime)
			{
				LerpPopup(1 - _timer / transitionTime);
				yield return null;
			}
			LerpPopup(0);

			// After fading out, the popup and background are deactivated and the dummy copy is
			// destroyed.
			missionLevelsPopup.gameObject.SetActive(false);
			missionLevelsPopupBackground.enabled = false;
			missionLevelsPopupBackground.gameObject.SetActive(false);
			if (dummyPolaroid != null)
			{
				dummyPolaroid.gameObject.SetActive(false);
				Destroy(dummyPolaroid.gameObject);
				dummyPolaroid = null;
			}
		}

		private void LerpPopup(float _delta)
		{
			// The background fades over the first half and the popup over the second half, while
			// the dummy moves along the curve the whole time. At 0.25 the background is at 0.5 and
			// the popup at 0; at 0.75 they are at 1 and 0.5. `dummyPolaroid` must exist when this
			// runs.
			var backgroundDelta = Mathf.Clamp01(_delta * 2);
			var popupDelta = Mathf.Clamp01(_delta * 2 - 1);

			dummyPolaroid.ApplyData(TransformData.Lerp(dummyPolaroidOriginalPosition,
				(TransformData)polaroidDummyPosition,
				polaroidMoveCurve.Evaluate(_delta)));
			missionLevelsPopupBackground.FadeAlpha = backgroundDelta;
			missionLevelsPopupCanvasGroup.alpha = popupDelta;
		}

		public void LoadSingleLevel(LevelFile _level)
		{
			// Only records the level and starts the fade; `UpdatePanel` loads it once the screen
			// is faded out.
			loadingSingleLevel = _level;

			if(Managers.MetaMenu != null)
			{
				Managers.MetaMenu.OnBeforeLeaveMetaMenu();
			}

			Managers.Fade.FadeOut(-1);
		}

		public void LoadChapterSelectStage(LoadableStage _stage)
		{
			loadingStage = _stage;
			if (Managers.MetaMenu != null)
			{
				Managers.MetaMenu.OnBeforeLeaveMetaMenu();
			}
			Managers.Fade.FadeOut(-1);
		}

		public void OnOverwriteConfirm()
		{
			overwriteWarning.SetActive(false);
			// Uses the same deferred path as the other loads, with the stage from the polaroid
			// chosen in the warning.
			loadingStage = overwriteWarningPolaroid.myStage;
			Managers.Fade.FadeOut(-1);
		}

		public void OnOverwriteCancel()
		{
			overwriteWarningPolaroid = null;
			overwriteWarning.SetActive(false);
		}

		public void OnCloseLevelCardClick()
		{
			StartCoroutine(HidePopup());
		}
	}
}
