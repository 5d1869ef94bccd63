using UnityEngine;
using Ink.Runtime;
using Wizards.Interactive;
using Wizards.People;
using Wizards.Messages;
using Wizards.SaveSystem;

namespace Wizards.LevelBuilding
{
	/// <summary>
	/// Victory condition for killing Liv once
	/// </summary>
	public class FinaleKillLivOnce : LevelObjective
	{
		#region Constructors
		/// <summary>
		/// FinaleKillLivOnce constructor
		/// </summary>
		public FinaleKillLivOnce() : base()
		{
			// The subscription is made in the constructor and removed in OnRemoved; an objective
			// that is dropped without OnRemoved keeps receiving the message.
			Managers.Message.StartListening("LivCheatDeath", this.OnLivCheatDeath);
			this.killedLiv = false;
		}
		#endregion Constructors

		#region Fields
		protected bool killedLiv;
		#endregion Fields

		#region Properties
		override public string Name => "Find a way past Liv's defenses";
		/// <summary>
		/// Once Liv has cheated death, the hint is replaced by null, meaning no description.
		/// </summary>
		override public string Description => !this.killedLiv ? "Experiment, combine abilities, watch the swap marker, and rewind liberally." : null;

		#endregion Properties

		#region Methods
		/// <summary>
		/// OnRemoved
		/// </summary>
		override public void OnRemoved()
		{
			Managers.Message.StopListening("LivCheatDeath", this.OnLivCheatDeath);
		}

		protected void OnLivCheatDeath()
		{
			// The first "LivCheatDeath" message counts as killing her once, and the flag is never
			// cleared apart from loading.
			this.killedLiv = true;
		}


		/// <summary>
		/// Return true if objective complete
		/// </summary>
		/// <returns></returns>
		override public bool IsObjectiveComplete()
		{
			return this.killedLiv;
		}

		/// <summary>
		/// Defines the UI for this object within the level editor
		/// </summary>
		override public bool LevelEditorUI() { return false; }

		//****************************************************************************
		// SAVE AND LOAD METHODS
		//****************************************************************************
		public override void SaveData(IDataBlockRecorder _writer)
		{
			base.SaveData(_writer);

			// The flag is saved so that a reloaded game keeps the objective complete.
			_writer.WriteData(this.SaveName + "KilledLiv", this.killedLiv);
		}

		public override void LoadData(DataBlock _data)
		{
			base.LoadData(_data);

			this.killedLiv = _data.GetBoolValueOrDefault(this.SaveName + "KilledLiv", false);
		}




		#endregion Methods
	}
}
