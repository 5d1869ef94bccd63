/*
 * Keeps persistent confidence progress: points per character, completed goals keyed by level file
 * and goal, unlocked costumes per character, and completed dream levels. ProcessGoal awards one
 * point to a goal's character the first time the goal is completed and sets related Steam
 * achievements, and UnlockCostume spends those points. SaveData writes all four collections,
 * skipping None and non-positive point totals. LoadData clears them before reading back, and takes
 * points and costumes only for characters in the character list. FinishLoadingData then merges
 * side mission levels held by the progress manager into the dream level set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Wizards.People;
using UnityEngine;
using Wizards.SaveSystem;
using Ink.Runtime;
using Wizards.Stages;
using Wizards.Interactive;

namespace Wizards.LevelBuilding 
{
	public class ConfidencePointManager : PermanentProgressBehaviour, ISaveableComponent
	{
		public MiniConfPanelRow		miniConfPanelsRow;

		/// <summary>
		/// A character with no key counts as 0 points in GetPoints.
		/// </summary>
		readonly Dictionary<CharacterNames, int> confidencePoints = new Dictionary<CharacterNames, int>();

		/// <summary>
		/// Keys come from GetSaveString, so the same goal name in two different levels gives two
		/// separate entries.
		/// </summary>
		readonly HashSet<string> completedGoals = new HashSet<string>();
		
		/// <summary>
		/// Costume save names per character; a character's list is created on its first unlock.
		/// </summary>
		readonly Dictionary<CharacterNames, List<string>> unlockedCostumes = new Dictionary<CharacterNames, List<string>>();

		readonly HashSet<string> completedDreamLevels = new HashSet<string>();

		/// <summary>
		/// Set once the finale goals achievement has been sent, so later finale goals skip the
		/// check. FinishLoadingData resets it, but ClearSaveData does not.
		/// </summary>
		bool setFinaleGoalAchievement;
		
		public override string SaveName { get { return "ConfidencePointManager"; } }

		/// <summary>
		/// Reads the current level's goal list on every use, so it follows level changes.
		/// </summary>
		static ConfidenceGoalList levelGoals => Managers.Level.confidenceGoals;

		static string GetSaveString(LevelFile _file, ConfidenceGoal _goal)
		{
			return _file.GetSaveDataString() + "|" + _goal.SaveName; // take the level file & goal name
		}

		public int CompletedGoalCount { get { return completedGoals.Count; } }

		/// <summary>
		/// Throws for a goal that is not in the current level. For a complete goal, the point is
		/// added only if the goal was not completed before. The goal's own achievement and the
		/// early-completion achievement are set on every call in which the goal is complete.
		/// </summary>
		public void ProcessGoal(ConfidenceGoal _goal)
		{
			if (! levelGoals.Contains(_goal)) { throw new ArgumentOutOfRangeException(string.Format("Trying to process Confidence Goal {0} not present in current level: {1}.  Cannot process goals without a level containing them.", _goal.goalName, Managers.Level.currentFile)); }

			if (_goal.IsObjectiveComplete())
			{
				if (! _goal.PreviouslyCompleted())
				{
					completedGoals.Add(GetSaveString(Managers.Level.currentFile, _goal));
					AddPoints(_goal.character, 1);
				}
				
				if (Managers.Level.CanUnlockAchievement && ! string.IsNullOrEmpty(_goal.unlockAchievement))
				{
					Managers.Steam.SetAchievement(_goal.unlockAchievement);
				}

				if (_goal is BeforeTurnGoal beforeTurnGoal && beforeTurnGoal.CompletedEarly)
				{
					Managers.Steam.SetAchievement("ACH_GOD_SPEED");
				}
				
				// The finale achievement needs every other finale goal in the current level to
				// report complete. A goal is skipped when its goalName equals this goal's
				// SaveName.
				if (! setFinaleGoalAchievement && _goal.isFinaleGoal)
				{
					if (Managers.Stage.allGoals == null) { Managers.Stage.LoadAllConfidenceGoals(); }
					
					var finaleCheck = true;

					foreach (var stageGoal in Managers.Level.confidenceGoals)
					{
						if (stageGoal.goalName != _goal.SaveName && stageGoal.isFinaleGoal && ! stageGoal.IsObjectiveComplete()) { finaleCheck = false; }	
					}

					if (finaleCheck)
					{
						Managers.Steam.SetAchievement("ACH_FINALE_GOALS");
						setFinaleGoalAchievement = true;
					}
					
				
				}
			}
		}

		// replicated functions for the cheats & the console panel so will be able to use cheats without actually completing goals
		public void DeveloperCompleteGoal(ConfidenceGoal _goal)
		{
			// Does nothing outside developer mode or for a goal already completed. Unlike
			// ProcessGoal, it checks neither that the goal is complete nor that it is in the
			// current level, and it sets no achievements.
			if (! Managers.Debug.DeveloperMode()) { return; }
			if (_goal.PreviouslyCompleted()) { return; }
			completedGoals.Add(GetSaveString(Managers.Level.currentFile, _goal));
			AddPoints(_goal.character, 1);
		}
		/// <summary>
		/// A negative amount subtracts. The first call for a character creates its entry with the
		/// given amount, even if that amount is negative.
		/// </summary>
		public void AddPoints(CharacterNames _name, int _amount)
		{
			Dev.Log("ConfCheat", "AddPoints");
			if (confidencePoints.ContainsKey(_name))
			{
				Dev.Log("ConfCheat", "ContainsKey");
				confidencePoints[_name] += _amount;
			}
			else
			{
				Dev.Log("ConfCheat", "creating");
				confidencePoints.Add(_name, _amount);
			}
		}

		public int GetPoints(CharacterNames _name)
		{
			return confidencePoints.ContainsKey(_name) ? confidencePoints[_name] : 0;
		}

		/// <summary>
		/// Sums, over the unlocked characters, how many more costumes each one could afford right
		/// now.
		/// </summary>
		public int GetTotalAvailableUnlocks()
		{
			var total = 0;
			foreach (var character in Managers.Characters.UnlockedCharacterList)
			{
				total += GetMaxUnlocksForCharacter(character);
			}
			return total;
		}
		
		/// <summary>
		/// Buys the cheapest still-locked costumes with a positive cost, in rising order, until the
		/// next one costs too much. Example: costs 5, 2 and 10 with 6 points sort to 2, 5, 10;
		/// buying 2 leaves 4, which is less than 5, so the result is 1.
		/// </summary>
		int GetMaxUnlocksForCharacter(CharacterNames _name)
		{
			var allCostumeCosts =
				from _costume in Managers.Characters.GetCharacterCostumes(_name)
				where _costume.unlockCost > 0  && ! IsCostumeUnlocked(_name, _costume.saveName)
				select _costume.unlockCost;
			
			var orderedCosts = from _cost in allCostumeCosts orderby _cost select _cost;
			
			var points = GetPoints(_name);
			
			var costumesUnlocked = 0;
			foreach (var cost in orderedCosts)
			{
				if (points >= cost)
				{
					costumesUnlocked++;
					points -= cost;
				}
				else
				{
					return costumesUnlocked;
				}
			}

			return costumesUnlocked;
		}
		
		/// <summary>
		/// Returns the first goal in the current level for the character, or null if there is none.
		/// </summary>
		public ConfidenceGoal GetGoalForPerson(CharacterNames _character)
		{
			foreach (var goal in levelGoals)
			{
				if (goal.character == _character)
				{
					return goal;
				}
			}

			return null;
		}

		/// <summary>
		/// Shows the goal panel only in game mode and only when the level has goals. It rebuilds
		/// the entries and passes to both the panel and the mini row whether the mouse is over the
		/// instruction panels; otherwise it hides the panel.
		/// </summary>
		public void UpdateGoalList()
		{
			if (Mode.Game() && levelGoals.Any())
			{
				Managers.UI.confidenceGoalPanel.gameObject.ChangeActive(true);
				Managers.UI.confidenceGoalPanel.ClearEntries();
				var withinButtons = Dev.MouseWithinRecTra(Managers.UI.instructionConfidencePanels);
				Managers.UI.confidenceGoalPanel.requested = true;
				Managers.UI.confidenceGoalPanel.ShowEntries(withinButtons);
				miniConfPanelsRow.Update(withinButtons);
			}
			else
			{
				Managers.UI.confidenceGoalPanel.gameObject.ChangeActive(false);
			}
		}

		public bool GoalPreviouslyCompleted(LevelFile _file, ConfidenceGoal _goal)
		{
			return completedGoals.Contains(GetSaveString(_file, _goal));
		}

		/// <summary>
		/// Finds a match only if the goal's SaveString has the same form as the keys built by
		/// GetSaveString.
		/// </summary>
		public bool GoalPreviouslyCompleted(StageManager.GoalData _goal)
		{
			return completedGoals.Contains(_goal.SaveString);
		}

		public bool IsCostumeUnlocked(CharacterNames _name, string _costume)
		{
			return unlockedCostumes.ContainsKey(_name) && unlockedCostumes[_name].Contains(_costume);
		}

		public bool UnlockCostume(CharacterNames _name, string _costume, int _cost)
		{
			// Fails and changes nothing if the character has fewer points than the cost or already
			// owns the costume. Example: with 7 points, a cost of 5 unlocks the costume and leaves
			// 2.
			if (GetPoints(_name) >= _cost && ! IsCostumeUnlocked(_name, _costume))
			{
				if (! unlockedCostumes.ContainsKey(_name))
				{ 
					unlockedCostumes.Add(_name, new List<string>());
				}
				unlockedCostumes[_name].Add(_costume);
				// A character with no entry passes the points check above only with a cost of 0
				// or less, so the entry may have to be created here.
				AddPoints(_name, -_cost);

				// A cost of 5 or more queues the first costume achievement, and 15 or more also
				// queues the second. Both are queued without syncing and then sent in one sync.
				if (_cost >= 5)
				{
					Managers.Steam.SetAchievementNoSync("ACH_5_COSTUME");
					if (_cost >= 15)
					{
						Managers.Steam.SetAchievementNoSync("ACH_15_COSTUME");
					}
					Managers.Steam.SyncPendingAchievements();
				}
				
				return true;
			}

			return false;
		}

		public bool IsDreamLevelCompleted(LevelFile _level)
		{
			return completedDreamLevels.Contains(_level.GetSaveDataString());
		}

		public void CompletedDreamLevel(LevelFile _level)
		{
			completedDreamLevels.Add(_level.GetSaveDataString());
		}

		/// <summary>
		/// Empties all four collections; setFinaleGoalAchievement is left as it is.
		/// </summary>
		public override void ClearSaveData()
		{
			confidencePoints.Clear();
			completedGoals.Clear();
			unlockedCostumes.Clear();
			completedDreamLevels.Clear();
		}

		/// <summary>
		/// Goals, costumes and dream levels are written as list entries, and points as one value
		/// per character keyed by the name plus ConfidencePoints. None entries, zero or negative
		/// point totals and empty costume lists are not written.
		/// </summary>
		public void SaveData(IDataBlockRecorder _writer)
		{
			_writer.WriteComment("Goals");
			foreach (var goal in completedGoals)
			{
				_writer.WriteListData("CompletedGoals", goal);
			}
			
			_writer.WriteComment("Points");
			foreach (var person in confidencePoints.Keys)
			{
				if (person == CharacterNames.None) { continue; }
				if (confidencePoints[person] > 0) { _writer.WriteData(person + "ConfidencePoints", confidencePoints[person]);}
			}
			
			_writer.WriteComment("Costumes");
			foreach (var character in unlockedCostumes.Keys)
			{
				if (character == CharacterNames.None) { continue; }
				if (unlockedCostumes[character].Count <= 0) { continue; }
				foreach (var skin in unlockedCostumes[character])
				{
					_writer.WriteListData(character + "Costume", skin);	
				}
			}

			_writer.WriteComment("Dreams");
			foreach (var dream in completedDreamLevels)
			{
				_writer.WriteListData("completedDreamLevel", dream);
			}
		}

		public void LoadData(DataBlock _data)
		{
			// Starts from empty collections, so loading replaces the data instead of merging with
			// it.
			ClearSaveData();
			
			if (_data.ContainsKey("CompletedGoals"))
			{
				var completedList = _data.FindList("CompletedGoals");
				foreach (var goal in completedList)
				{
					completedGoals.Add(goal);
				}
			}

			// Only characters in the character list are read back, so keys under any other name
			// are ignored.
			foreach (var character in Managers.Characters.CharacterList)
			{
				if (_data.ContainsKey(character + "ConfidencePoints"))
				{
					confidencePoints.Add(character, _data.GetIntValueOrDefault(character + "ConfidencePoints", 0));
				}
			}

			foreach (var character in Managers.Characters.CharacterList)
			{
				if (_data.ContainsKey(character + "Costume"))
				{
					var costumes = _data.FindList(character + "Costume");
					unlockedCostumes.Add(character, new List<string>(costumes));
				}
			}

			completedDreamLevels.Clear();
			if (_data.ContainsKey("completedDreamLevel"))
			{
				foreach (var dream in _data.FindList("completedDreamLevel"))
				{
					completedDreamLevels.Add(dream);
				}
			}
		}

		/// <summary>
		/// Moves side mission levels recorded by the progress manager into the dream level set,
		/// then empties that list so they are merged only once.
		/// </summary>
		public void FinishLoadingData()
		{
			setFinaleGoalAchievement = false;

			if (Managers.Progress.completedSideMissionLevels.Count > 0)
			{
				completedDreamLevels.UnionWith(Managers.Progress.completedSideMissionLevels);
				Managers.Progress.completedSideMissionLevels.Clear();
			}
		}
	}
}
