/*
 * Train-level objective: every level wizard must be on the safe side of the LevelDivide marker by
 * the end of turn maxTurns, which is 3 unless set in the editor or loaded. The safe count is
 * cached per frame by a FrameCache. WizardsNotSafe subtracts it from the level's wizard count, and
 * that result drives the name, completion, failure and commit blocking. ShouldHighlight reports
 * changes in the safe count after the first reading.
 */
using System.Linq;
using Wizards.People;
using UnityEngine;
using Wizards.SaveSystem;

namespace Wizards.LevelBuilding
{
	public class CrossLevelDivideObjective : LevelObjective
	{
		/// <summary>
		/// The displayed turn is surviveTurnCount plus one, so with maxTurns 3 the name says this
		/// turn when surviveTurnCount is 2.
		/// </summary>
		public override string Name =>
			Managers.Turn.surviveTurnCount + 1 == maxTurns
				? $"Get {WizardsNotSafeString()} off the enemy train by the end of <color=red>this turn</color>"
				: $"Get {WizardsNotSafeString()} off the enemy train by the end of turn {maxTurns}";

		public override string Description => $"It's turn {Managers.Turn.surviveTurnCount + 1}. The enemy train is the upper one.";
		
		private int maxTurns;
		
		public CrossLevelDivideObjective()
		{
			maxTurns = 3;
			cachedWizardsSafe = new FrameCache<int>(WizardsSafe);
		}

		/// <summary>
		/// Never below zero, so the TurnsRemaining &gt;= 0 test in IsObjectiveComplete always
		/// holds. Example: maxTurns 3 and surviveTurnCount 2 give 1.
		/// </summary>
		int TurnsRemaining => Mathf.Max(0, maxTurns - Managers.Turn.surviveTurnCount);

		bool AllWizardsAcross()
		{
			return WizardsNotSafe() < 1;
		}
		
		public string WizardsNotSafeString()
		{
			return WizardsNotSafe() < 1 ? "everyone" : "<color=red>" + Dev.CountStringPluralised(WizardsNotSafe(), "team member") + "</color>";
		}
		
		private int WizardsNotSafe()
		{
			return Managers.Level.LevelWizards.Count() - cachedWizardsSafe.Value;
		}

		/// <summary>
		/// -1 means there is no reading yet. It is reset on load so the first check after loading
		/// does not highlight.
		/// </summary>
		private int previousSafeWizards = -1;
		
		FrameCache<int> cachedWizardsSafe;
		
		/// <summary>
		/// Counts real wizards whose grid position is not behind the divide. With no marker it logs
		/// an error and returns -1, which makes WizardsNotSafe one more than the level's wizard
		/// count.
		/// </summary>
		int WizardsSafe()
		{
			var _divide = Lists.FindMarker("LevelDivide");

			if (_divide != null)
			{
				return
					(from wiz in Lists.RealWizards
						where _divide.PositionIsNotBehind(wiz.gridPosition)
						select wiz).Count();
			}
			else
			{
				Dev.LogError("CrossLevelDivideObjective", "Wizards cannot cross level divide, no LevelDivide marker in level");
				return -1;
			}
		}

		/// <summary>
		/// Example: safe counts of 2, then 2, then 3 give false, false, true.
		/// </summary>
		public override bool ShouldHighlight()
		{
			var highlight = false;
			
			// first time it's checked we change the value, but we don't need to draw 
			if (cachedWizardsSafe.Value != previousSafeWizards)
			{
				if (previousSafeWizards != -1)
				{
					highlight = true;
				}
				previousSafeWizards = cachedWizardsSafe.Value;
			}

			return highlight;
		}

		public override bool IsObjectiveComplete()
		{
			return TurnsRemaining >= 0 && AllWizardsAcross();
		}

		public override bool IsObjectiveFailed()
		{
			Dev.Log("TrainFail", $"TurnsRemaining: {TurnsRemaining}, AllWizardsAcross: {AllWizardsAcross()}, ActionsForeseen: {Managers.Turn.ActionsForeseen()}");
			// Fails only when TurnsRemaining is 1, someone is not yet safe, and ActionsForeseen
			// reports true.
			return TurnsRemaining == 1 && ! AllWizardsAcross() && Managers.Turn.ActionsForeseen();
		}

		/// <summary>
		/// Also blocks committing when TurnsRemaining is 1 or less while anyone is not yet safe.
		/// </summary>
		public override bool isBlockingCommit => base.isBlockingCommit || ((TurnsRemaining <= 1) && ! AllWizardsAcross());

		/// <summary>
		/// The text field is capped at 3 characters. Parsed values are clamped to 1..100, and text
		/// that does not parse, including an empty field, sets 1. Returns true when the value
		/// changed.
		/// </summary>
		public override bool LevelEditorUI()
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label("Turns");
			var prevTurns = maxTurns;
			try
			{
				maxTurns = int.Parse(GUILayout.TextField(maxTurns.ToString(), 3)); // a confusing MaxLength interface
				maxTurns = Mathf.Clamp(maxTurns, 1, 100);
			}
			catch (System.FormatException)
			{
				maxTurns = 1;
			}
			GUILayout.EndHorizontal();
			return ! (prevTurns == maxTurns);
		}

		public override void SaveData(IDataBlockRecorder writer)
		{
			base.SaveData(writer);
			writer.WriteData(SaveName + "MaxTurns", maxTurns);
		}

		public override void LoadData(DataBlock data)
		{
			base.LoadData(data);
			maxTurns = data.GetIntValueOrDefault(SaveName + "MaxTurns", 3);
		}

		public override void FinishLoadingData()
		{
			base.FinishLoadingData();
			previousSafeWizards = -1;
		}
	}
}
