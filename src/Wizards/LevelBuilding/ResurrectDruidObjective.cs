/*
 * Tracks an optional goal of reviving the Druid: a "DruidResurrected" message sets a flag, and
 * completion also needs a living Druid in Lists.People. While incomplete, it fails once no
 * NecroMedic is alive. The listener added in the constructor is removed in OnRemoved. hideForTurns
 * is edited in the level editor and always saved; the flag is saved only outside the level editor.
 */
using System;
using System.Linq;
using UnityEngine;
using Wizards.Interactive;
using Wizards.Messages;
using Wizards.People;
using Wizards.SaveSystem;

namespace Wizards.LevelBuilding
{
	/// <summary>
	/// Optional victory condition for resurrecting druid
	/// </summary>
	public class ResurrectDruidObjective : LevelObjective
	{
		#region Constructors
		/// <summary>
		/// ResurrectDruidObjective constructor
		/// </summary>
		public ResurrectDruidObjective() : base()
		{
			Managers.Message.StartListening("DruidResurrected", this.OnDruidResurrected);
			this.hideForTurns = 1;
			this.druidResurrected = false;
		}
		#endregion Constructors

		#region Fields
		private int hideForTurns;
		#endregion Fields

		#region Properties
		override public string Name => "Try resurrecting the Druid Hitman?";
		public bool druidResurrected { get; private set; }
		/// <summary>
		/// Shown once resolved; otherwise hidden while surviveTurnCount is below hideForTurns, so
		/// the default of 1 hides it only while the count is 0.
		/// </summary>
		public override bool hidden => !this.IsObjectiveComplete() && !this.IsObjectiveFailed() && this.hideForTurns > Managers.Turn.surviveTurnCount;
		#endregion Properties

		#region Methods
		override public void OnRemoved()
		{
			Managers.Message.StopListening("DruidResurrected", this.OnDruidResurrected);
		}

		private void OnDruidResurrected()
		{
			this.druidResurrected = true;
		}

		/// <summary>
		/// Return true if objective complete
		/// </summary>
		/// <returns></returns>
		override public bool IsObjectiveComplete()
		{
			// If the revived Druid later dies, this turns false again.
			if (!this.druidResurrected) return false;
			return Lists.People.Any(p => p.classSO.character == CharacterNames.Druid && p.Alive());
		}

		/// <summary>
		/// Return true if objective failed
		/// </summary>
		override public bool IsObjectiveFailed()
		{
			// Once complete it never fails; before then, having no living NecroMedic means
			// failure.
			var necrobotAlive = Lists.People.Any(p => p.classSO.character == CharacterNames.NecroMedic && p.Alive());
			if(!this.IsObjectiveComplete())
				return !necrobotAlive;
			return false;
		}

		/// <summary>
		/// Defines the UI for this object within the level editor
		/// </summary>
		override public bool LevelEditorUI()
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label("Hide for Turns");
			var prev = hideForTurns;
			try
			{
				// The field takes up to 3 characters; empty or non-numeric text throws
				// FormatException and resets to 1, and numbers are clamped to 1..100.
				hideForTurns = int.Parse(GUILayout.TextField(hideForTurns.ToString(), 3));
				hideForTurns = Mathf.Clamp(hideForTurns, 1, 100);
			}
			catch (FormatException)
			{
				hideForTurns = 1;
			}
			GUILayout.EndHorizontal();
			return prev != hideForTurns;
		}


		/// <summary>
		/// Save level
		/// </summary>
		/// <param name="writer"></param>
		override public void SaveData(IDataBlockRecorder writer)
		{
			base.SaveData(writer);
			writer.WriteData(this.SaveName + "HideForTurns", this.hideForTurns);
			if (!Managers.Save.inLevelEditor)
			{
				writer.WriteData(this.SaveName + "DruidResurrected", this.druidResurrected);
			}
		}


		/// <summary>
		/// Load level 
		/// </summary>
		/// <param name="data"></param>
		public override void LoadData(DataBlock data)
		{
			base.LoadData(data);
			// Missing keys give 3 turns, unlike the constructor and editor fallback of 1.
			this.hideForTurns = data.GetIntValueOrDefault(this.SaveName + "HideForTurns", 3);
			this.druidResurrected = data.GetBoolValueOrDefault(this.SaveName + "DruidResurrected", false);
		}
		#endregion Methods
	}
}
