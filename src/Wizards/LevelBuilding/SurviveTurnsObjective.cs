using System;
using UnityEngine;
using Ink.Runtime;
using System.Linq;
using Wizards.Interactive;
using Wizards.SaveSystem;

namespace Wizards.LevelBuilding
{
	/// <summary>
	/// Victory condition for surviving a number of turns
	/// </summary>
	public class SurviveTurnsObjective : LevelObjective
	{
		#region Constructors
		/// <summary>
		/// SurviveTurnsObjective constructor
		/// </summary>
		public SurviveTurnsObjective() : base()
		{
			this.maxTurns = 1;
			this.lastCompletedValue = false;
		}
		#endregion Constructors

		#region Fields
		int maxTurns;

		private bool lastCompletedValue;
		#endregion Fields

		#region Properties
		override public string Name => Dev.EndOfTurnCountText("Survive til the", this.maxTurns);
		int TurnsRemaining => Mathf.Max(0, this.maxTurns - Managers.Turn.surviveTurnCount);
		#endregion Properties

		#region Methods

		/// <summary>
		/// Return true if objective complete
		/// </summary>
		/// <returns></returns>
		override public bool IsObjectiveComplete()
		{
			// Example: with maxTurns 3 and surviveTurnCount 2, one turn remains, and it counts as
			// complete only when nothing is left to foresee.
			bool isComplete = this.TurnsRemaining < 1 || (this.TurnsRemaining == 1 && Managers.Turn.NothingLeftToForesee()); // last turn and no unblockable attacks are in progress
			// if enemies are fake executing, and we know true lastCompletedValue then return it to avoid undoing.
			if (Managers.Turn.EnemyPlansUsingWizardPreview == true)
			{
				isComplete = this.lastCompletedValue;
			}
			else
			{
				// Only real evaluations update the cached value.
				this.lastCompletedValue = isComplete;
			}


			// Completion is rejected only when every wizard is down, not just one.
			return isComplete && !Managers.Turn.AllWizardsAreDown();
		}


		/// <summary>
		/// Defines the UI for this object within the level editor
		/// </summary>
		override public bool LevelEditorUI()
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label("Turns");
			var prev = maxTurns;
			try
			{
				maxTurns = int.Parse(GUILayout.TextField(maxTurns.ToString(), 3));
				maxTurns = Mathf.Clamp(maxTurns, 1, 100);
			}
			catch (FormatException)
			{
				maxTurns = 1;
			}
			GUILayout.EndHorizontal();
			return prev != maxTurns;
		}


		/// <summary>
		/// Save level
		/// </summary>
		/// <param name="writer"></param>
		override public void SaveData(IDataBlockRecorder writer)
		{
			base.SaveData(writer);
			writer.WriteData(this.SaveName + "MaxTurns", this.maxTurns);
		}


		/// <summary>
		/// Load level 
		/// </summary>
		/// <param name="data"></param>
		public override void LoadData(DataBlock data)
		{
			base.LoadData(data);
			// Levels saved without this key default to 1 turn.
			this.maxTurns = data.GetIntValueOrDefault(this.SaveName + "MaxTurns", 1);
		}
		#endregion Methods
	}

}
