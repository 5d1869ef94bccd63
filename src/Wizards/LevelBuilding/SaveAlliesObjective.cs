/*
 * Requires a number of allies to stay alive, where allies are living members of Lists.Enemies with
 * Wizards allegiance. It fails as soon as that count drops below alliesRequired, and completes
 * only when the count is met and every other level objective is complete. Failure does not block
 * committing a turn. alliesRequired and allyName are editor settings, saved and loaded under keys
 * prefixed with SaveName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ink.Runtime;
using UnityEngine;
using Wizards.SaveSystem;
using Enemy = Wizards.People.Enemy;


namespace Wizards.LevelBuilding
{
	/// <summary>
	/// Victory condition for saving some people
	/// </summary>
	public class SaveAlliesObjective : LevelObjective
	{
		#region Constructors
		/// <summary>
		/// SaveAllies constructor
		/// </summary>
		public SaveAlliesObjective() : base()
		{
		}
		#endregion Constructors

		#region Fields
		private int alliesRequired = 1;
		private string allyName = "militia soldier";
		#endregion Fields

		#region Properties
		// Objective is handled with narrator
		protected override bool failureBlocksCommit => false;

		override public string Name => "Keep " + Dev.CountStringPluralised(this.alliesRequired, this.allyName) + " alive";

		override public string Description
		{
			get
			{
				if (!this.IsObjectiveFailed())
				{
					return string.Format("{0} currently alive", this.AlliesAlive);
				}
				return "Unless you have a plan to resurrect someone, don't commit your turn.";
			}
		}
		/// <summary>
		/// Allies are enemy-list units on the Wizards side; with alliesRequired 2 and one such unit
		/// alive, this gives 1 and the objective fails.
		/// </summary>
		int AlliesAlive => Lists.Enemies.Count(e => e.allegiance == People.Allegiance.Wizards && e.Alive());
		#endregion Properties

		#region Methods
		/// <summary>
		/// Return true if objective complete
		/// </summary>
		/// <returns></returns>
		override public bool IsObjectiveComplete()
		{
			// Because it also needs every other objective complete, it completes only together
			// with the rest of the level.
			return this.AlliesAlive >= this.alliesRequired && Managers.Level.objectives.AllObjectivesCompleteExcept(this);
		}


		/// <summary>
		/// Return true if objective failed
		/// </summary>
		/// <returns></returns>
		override public bool IsObjectiveFailed()
		{
			return this.AlliesAlive < this.alliesRequired;
		}

		/// <summary>
		/// Defines the UI for this object within the level editor
		/// </summary>
		override public bool LevelEditorUI()
		{
			var prevAlliesRequired = alliesRequired;
			var prevAllyName = allyName;

			GUILayout.BeginHorizontal();
			GUILayout.Label("Allies Needed");
			try
			{
				// Empty or non-numeric input throws FormatException and resets to 1; parsed values
				// are clamped to 1..100.
				alliesRequired = int.Parse(GUILayout.TextField(alliesRequired.ToString(), 3));
				alliesRequired = Mathf.Clamp(alliesRequired, 1, 100);
			}
			catch (FormatException)
			{
				alliesRequired = 1;
			}
			GUILayout.EndHorizontal();

			GUILayout.BeginHorizontal();
			GUILayout.Label("Ally Name");
			// Free text capped at 64 characters, used as the noun in Name and pluralised by
			// alliesRequired.
			allyName = GUILayout.TextField(allyName, 64);
			GUILayout.EndHorizontal();

			// True when either setting changed during this call.
			return prevAlliesRequired != alliesRequired || prevAllyName != allyName;
		}


		/// <summary>
		/// Save level
		/// </summary>
		/// <param name="_writer"></param>
		override public void SaveData(IDataBlockRecorder _writer)
		{
			base.SaveData(_writer);

			_writer.WriteData(this.SaveName + "AlliesRequired", this.alliesRequired);
			_writer.WriteData(this.SaveName + "AllyName", this.allyName);
		}


		/// <summary>
		/// Load level 
		/// </summary>
		/// <param name="data"></param>
		public override void LoadData(DataBlock data)
		{
			base.LoadData(data);

			this.alliesRequired = data.GetIntValueOrDefault(this.SaveName + "AlliesRequired", 1);
			// When absent, the name defaults to "militia member", not the field's initial "militia
			// soldier".
			this.allyName = data.GetValueOrDefault(this.SaveName + "AllyName", "militia member");
		}
		#endregion Methods
	}
}
