/*
 * Base for per-character confidence goals. Subclasses set the protected irreversiblyCompleted
 * latch, usually from message listeners, and supply character, goalName and an optional
 * progressString. This class turns those into the display Name, asks the confidence-points manager
 * whether the goal was already completed in the current level file, and saves the latch and the
 * achievement key. Completion is read from the latch, so once a subclass sets it the goal stays
 * complete until ResetProgress or a load clears it.
 */
using System.Collections.Generic;
using Wizards.SaveSystem;
using Wizards.LevelBuilding;
using Wizards.People;
using UnityEngine;
using UnityEngine.UI;

namespace Wizards.LevelBuilding
{
	public abstract class ConfidenceGoal : Objective
	{
		/// <summary>
		/// Once true it stays true; only ResetProgress and LoadData set it back.
		/// </summary>
		protected bool irreversiblyCompleted = false;
		/// <summary>
		/// Width in characters of the number fields in the level editor.
		/// </summary>
		protected const int turnFieldWidth = 3;
		public string unlockAchievement = null;
		public abstract People.CharacterNames character { get; }
		public abstract string goalName { get; }
		public UnityEngine.Color signatureColor => Managers.Characters.GetClassData(character).signatureColour;
		public virtual bool isFinaleGoal => false;

		public sealed override string Name
		{
			get
			{
				// Completed, failed or earlier-completed goals get a plain character prefix; an
				// open goal gets the character name wrapped in a colour tag.
				string description = GetGoalName(IsObjectiveComplete() || IsObjectiveFailed() || PreviouslyCompleted());

				// Progress is appended only while the goal is open, e.g. "... with one Spore Bomb
				// Most dealt: 2"; a null or empty progressString adds nothing.
				if (!PreviouslyCompleted() && !IsObjectiveComplete())
				{
					string progress = progressString;
					if (!string.IsNullOrEmpty(progress))
					{
						description = description + " " + progress;
					}
				}

				return description;
			}
		}

		public string GetGoalName(bool _noColor)
		{
			string goal = goalName;

			Person prefab = Managers.Characters.GetCharacterPrefab(character);
			// Without a prefab the bare goalName is returned with no character prefix.
			if (prefab != null)
			{
				if (_noColor)
				{
					goal = prefab.displayName + ": " + goal;
				}
				else
				{
					// ToHtmlStringRGB gives six hex digits without alpha, so the tag reads like
					// <color=#RRGGBB>.
					goal = $"<color=#{ColorUtility.ToHtmlStringRGB(prefab.classSO.signatureColour)}>{prefab.displayName}:</color> {goal}";
				}
			}

			return goal;
		}

		public virtual string progressString => null;

		/// <summary>
		/// Reports no edits, so subclasses OR their own field changes onto this result.
		/// </summary>
		public override bool LevelEditorUI() { return false; }

		public override bool IsObjectiveComplete() { return irreversiblyCompleted; }

		public bool PreviouslyCompleted()
		{
			return Managers.ConfidencePoints.GoalPreviouslyCompleted(Managers.Level.currentFile, this);
		}

		public virtual void ResetProgress() { irreversiblyCompleted = false; }
		
		public override void SaveData(IDataBlockRecorder _writer)
		{
			base.SaveData(_writer);
			// Progress is kept out of files saved in the level editor, so authored levels load
			// with the latch at its default of false.
			if (!Managers.Save.inLevelEditor)
			{
				_writer.WriteData(SaveName + "irreversiblyCompleted", irreversiblyCompleted);
			}
			// The key is left out when empty, and LoadData then restores null.
			if (!string.IsNullOrEmpty(unlockAchievement))
			{
				_writer.WriteData(SaveName + "UnlockAchievement", unlockAchievement);
			}
		}

		public override void LoadData(DataBlock _data)
		{
			base.LoadData(_data);
			irreversiblyCompleted = _data.GetBoolValueOrDefault(SaveName + "irreversiblyCompleted", false);
			unlockAchievement = _data.GetValueOrDefault(SaveName + "UnlockAchievement", null);
		}
	}
}
