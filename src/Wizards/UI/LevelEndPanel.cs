/*
 * Builds and plays the end-of-level summary. When the panel activates for a level it has not shown
 * yet, it spawns portraits, objective results and stat rows into three containers. Each one is
 * queued as an IAppearanceRoutine in appearanceOrder, with AppearanceDelay pauses between the
 * sections. ShowElementsRoutine then plays the queue one coroutine at a time, and UpdatePanel lets
 * the select control skip to ShowInstant, which makes every queued item appear at once. Both paths
 * end in FinishShowingElements, which saves progress, plays the finished sound and clears running.
 * displayedLevel stops a reopening for the same level from rebuilding or replaying the summary
 * until ClearLevel resets it.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Wizards;
using Wizards.SaveSystem;
using Wizards.UI;
using Wizards.Controls;
using Wizards.LevelBuilding;
using Wizards.Interactive;
using Wizards.People;

namespace Wizards.UI
{
	public class LevelEndPanel : AbstractMenuPanel 
	{
		public RectTransform characterPanel;
		public RectTransform objectivesPanel;
        public RectTransform statsPanel;
        public MainMenuButton advanceButton;
        public GameObject portraitPrefab;
        public GameObject objectivePrefab;
        public GameObject statPrefab;
		public float sectionDelay;
		public AudioClip finishedSound;
		public TextMeshProUGUI headerText;
		/// <summary>
		/// Set by ShowElementsRoutine and cleared by FinishShowingElements or HideElements; it
		/// gates both the skip in UpdatePanel and the instant finish in ShouldBeActive.
		/// </summary>
		public bool running { get; private set; }
		/// <summary>
		/// Display order of the summary; items are appended as they are built, so portraits, then
		/// objectives, then stats appear in that sequence.
		/// </summary>
		private List<IAppearanceRoutine> appearanceOrder = new List<IAppearanceRoutine>();
		/// <summary>
		/// Level the summary was last built for; it starts as LevelFile.none, so the first
		/// activation for a real level builds the summary.
		/// </summary>
		private LevelFile displayedLevel = LevelFile.none;

		private void Awake()
		{
			this.advanceButton.AssignAction(this.OnAdvanceClick);
		}

		/// <summary>
		/// Makes the next activation rebuild and replay the summary, even for the same level file.
		/// </summary>
		public void ClearLevel()
		{
			this.displayedLevel = LevelFile.none;
		}

		public override bool ShouldBeActive(MenuMode _mode)
		{
            var shouldBeActive = _mode == MenuMode.endMission;

			// If the menu switches away mid-animation, the sequence is finished at once, so
			// progress is still saved and every element ends fully shown.
			if(this.running && !shouldBeActive)
			{
				this.ShowInstant();
			}
			
            return shouldBeActive;
		}

		public override void OnActivatePanel()
		{
            base.OnActivatePanel();

			// Rebuilds only when the level changed; reopening for the same level keeps the
			// existing elements and does not restart the sequence.
			if(this.displayedLevel != Managers.Level.currentFile)
			{
				this.displayedLevel = Managers.Level.currentFile;
				this.headerText.text = $"zone <color=white>{Managers.Level.currentFile.GetLevelNumberInMission()}</color> of <color=white>{Managers.Level.currentFile.GetNumberOfLevelsInMission()}</color> clear</color>";
				Dev.Log("LevelEnd", "Building chars:", Managers.Level.BuildingCharacters.Count(), "Unlocked chars:", Managers.Characters.UnlockedCharacterList.Count());
				// Old children and queued routines are dropped together, so the queue never holds
				// elements from an earlier level.
				Dev.DestroyChildren(this.characterPanel);
				Dev.DestroyChildren(this.objectivesPanel);
				Dev.DestroyChildren(this.statsPanel);
				this.appearanceOrder.Clear();
				// Portraits are made only for the level's wizards whose characters are unlocked.
				foreach(CharacterNames characterName in Managers.Level.LevelWizards)
				{
					if(Managers.Progress.IsCharacterUnlocked(characterName))
					{
						var portrait = GameObject.Instantiate(this.portraitPrefab, this.characterPanel)
							.GetComponent<LevelEndCharacterPortrait>();

						portrait.SetCharacter(characterName);

						this.appearanceOrder.Add(portrait);
					}
				}
				// Pause between the portrait section and the objectives section.
				this.appearanceOrder.Add(new AppearanceDelay(this.sectionDelay));
				foreach(LevelObjective _objective in Managers.Level.objectives)
				{
					var objectiveResult = GameObject.Instantiate(this.objectivePrefab, this.objectivesPanel)
						.GetComponent<LevelEndObjectiveResult>();
					objectiveResult.SetObjective(_objective);
					this.appearanceOrder.Add(objectiveResult);
				}
				// Confidence goals share the objective prefab and container, but only goals for
				// unlocked characters are shown.
				foreach(ConfidenceGoal _confGoal in Managers.Level.confidenceGoals)
				{
					if(Managers.Progress.IsCharacterUnlocked(_confGoal.character))
					{
						var objectiveResult = GameObject.Instantiate(this.objectivePrefab, this.objectivesPanel)
							.GetComponent<LevelEndObjectiveResult>();
						objectiveResult.SetConfidenceGoal(_confGoal);
						this.appearanceOrder.Add(objectiveResult);
					}
				}
				this.appearanceOrder.Add(new AppearanceDelay(this.sectionDelay));
				// The badge is kept while the count is at or below badgeTurnLimit; with a limit of
				// 12, a value of 12 earns Efficient! and 13 does not.
				this.AddStatMaxBadge("Turns",
					Managers.Turn.turnsCompleted + 1,
					Managers.Level.badgeTurnLimit,
					"Efficient!"
				);

				this.AddStat("Hostiles Unconscious",
					Managers.Level.stats.enemiesDown.ToString()
				);

				// The threshold is a fraction of downed enemies rounded down. With 7 down and a
				// limit of 0.5, floor(3.5) = 3, so 3 or more defenestrations earn Clean!. With no
				// enemies down the threshold is 0, so any count qualifies.
				this.AddStatMinBadge("Defenestrations",
					Managers.Level.stats.enemiesDefenestrated,
					Mathf.FloorToInt(Managers.Level.stats.enemiesDown * Managers.Level.badgeDefenestrationLimit),
					"Clean!"
				);

				// The reinforcements row appears only when the level has enemy doors; its value
				// sums EnemiesBlocked over all of them.
				if(Lists.EnemyDoors.Count() > 0)
				{
					int blockedEnemies = Lists.EnemyDoors.Sum(_door => _door.EnemiesBlocked);
					this.AddStat("Reinforcements Blocked", blockedEnemies.ToString());
				}

				// Fast! is shown when levelTime is at or below badgeTimeLimit.
				this.AddStatTime("Time",
					Managers.Level.badgeTimeLimit,
					_fastBadge: "Fast!"
				);
				// Trailing pause before FinishShowingElements runs.
				this.appearanceOrder.Add(new AppearanceDelay(this.sectionDelay));
	
				this.StartCoroutine(this.ShowElementsRoutine());
			}
		}

		protected override void UpdatePanel()
		{
			// A skip needs the sequence running, a granted skip-delay click priority and a
			// MenuSelect press.
			if(this.running && Managers.ClickPriority.Request(ClickPriority.skipDelayPriority) && Managers.Input.ControlDown("MenuSelect"))
			{
				this.ShowInstant();
				Managers.Sound.PlaySound(this.finishedSound, SoundType.Gameplay);
			}
		}

		/// <summary>
		/// Shared ending for the animated and the instant paths; progress is saved here, once the
		/// summary is complete.
		/// </summary>
		private void FinishShowingElements()
		{
			Managers.Save.SaveProgressData();
			Managers.Sound.PlaySound(this.finishedSound, SoundType.Gameplay);
			this.running = false;
		}

		public void OnAdvanceClick()
		{
			// Goes to the rating panel only when rating is enabled and a level or recipe metric
			// can be sent; otherwise it leaves the menu.
			if(InGameMenuManager.showLevelRatingPanel && (Managers.Analytics.CanSendLevelMetric || Managers.Analytics.CanSendRecipeMetric))
			{
				Managers.InGameMenu.LaunchInMode(MenuMode.levelRating, restore: true);
			}
			else
			{
				Managers.InGameMenu.ExitMenu(transition: true);
			}
		}

		/// <summary>
		/// Keeps the badge when the value is at least the minimum; a null badge reaches AddStat as
		/// no badge.
		/// </summary>
		private void AddStatMinBadge(string _name, int _value, int _minForBadge, string _badge)
		{
			if(_value < _minForBadge)
			{
				_badge = null;
			}

			this.AddStat(_name, _value.ToString(), _badge);
		}

		/// <summary>
		/// Keeps the badge when the value is at most the maximum.
		/// </summary>
		private void AddStatMaxBadge(string _name, int _value, int _maxForBadge, string _badge)
		{
			if(_value > _maxForBadge)
			{
				_badge = null;
			}

			this.AddStat(_name, _value.ToString(), _badge);
		}

		private void AddStatTime(string _name, float _maxTimeForBadge, string _fastBadge)
		{
			if(Managers.Level.stats.levelTime > _maxTimeForBadge)
			{
				_fastBadge = null;
			}

			this.AddStat(_name, Managers.Level.stats.LevelTimeString, _fastBadge);
		}

		/// <summary>
		/// Every stat row is queued in appearanceOrder, so the order of these calls sets the order
		/// in which rows appear.
		/// </summary>
		private void AddStat(string _name, string _value, string _badge = null)
		{
            var statGO = GameObject.Instantiate(this.statPrefab, this.statsPanel)
                .GetComponent<LevelEndStatItem>();

            statGO.SetStat(_name, _value, _badge);

			this.appearanceOrder.Add(statGO);
		}

		/// <summary>
		/// Each routine is awaited before the next starts. StopAllCoroutines in ShowInstant or
		/// HideElements ends this loop before it reaches FinishShowingElements.
		/// </summary>
		private IEnumerator ShowElementsRoutine()
		{
			this.running = true;
			foreach(var _routine in this.appearanceOrder)
			{
				yield return StartCoroutine(_routine.AppearanceRoutine());
			}
			this.FinishShowingElements();
		}

		private void ShowInstant()
		{
			// Stopping first prevents the animated sequence from carrying on and calling
			// FinishShowingElements a second time.
			this.StopAllCoroutines();
			foreach(var _routine in this.appearanceOrder)
			{
				_routine.AppearInstant();
			}
			this.FinishShowingElements();
		}

		/// <summary>
		/// Stops the sequence without saving and makes every queued element disappear.
		/// </summary>
		private void HideElements()
		{
			this.StopAllCoroutines();
			this.running = false;
			foreach(var _routine in this.appearanceOrder)
			{
				_routine.Disappear();
			}
		}
	}
}
