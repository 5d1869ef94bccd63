using System;
using UnityEngine;
using Ink.Runtime;
using System.Linq;
using Wizards.Interactive;
using Wizards.SaveSystem;

namespace Wizards.LevelBuilding
{
	/// <summary>
	/// Wizards must survive and not be down. And then blink out. 
	/// </summary>
	public class SurviveAndBlinkOutObjective : LevelObjective
	{
		#region Constructors
		/// <summary>
		/// SurviveAndBlinkOutObjective constructor
		/// </summary>
		public SurviveAndBlinkOutObjective() : base()
		{
			this.maxTurns = 1;
		}
		#endregion Constructors

		#region Fields
		int maxTurns;
		#endregion Fields

		#region Properties
		/// <summary>
		/// Clamped at zero, so the count never goes negative after the last turn.
		/// </summary>
		public int TurnsRemaining => Mathf.Max(0, this.maxTurns - Managers.Turn.surviveTurnCount);
		override public string Name => Dev.EndOfTurnCountText("Keep your team alive til the", this.maxTurns);
		#endregion Properties

		#region Methods
		/// <summary>
		/// Return true if objective complete
		/// </summary>
		/// <returns></returns>
		override public bool IsObjectiveComplete()
		{
			// Completes only once the turns are used up with nobody down; any wizard down at any
			// point fails instead.
			return this.TurnsRemaining <= 0 && !Managers.Turn.AnyWizardIsDown();
		}


		/// <summary>
		/// Return true if objective failed
		/// </summary>
		/// <returns></returns>
		override public bool IsObjectiveFailed()
		{
			// Unlike SurviveTurnsObjective, a single downed wizard is enough to fail.
			return Managers.Turn.AnyWizardIsDown();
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
				// The turn count is clamped to 1 through 100, and invalid text resets it to 1.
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
			// Only maxTurns is saved; progress comes from the turn manager.
			writer.WriteData(this.SaveName + "MaxTurns", this.maxTurns);
		}


		/// <summary>
		/// Load level 
		/// </summary>
		/// <param name="data"></param>
		public override void LoadData(DataBlock data)
		{
			base.LoadData(data);
			this.maxTurns = data.GetIntValueOrDefault(this.SaveName + "MaxTurns", 1);
		}
		#endregion Methods
	}
}
