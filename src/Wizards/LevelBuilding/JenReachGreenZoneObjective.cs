using Ink.Runtime;
using UnityEngine;
using Wizards.Interactive;
using Wizards.People;

namespace Wizards.LevelBuilding
{
	/// <summary>
	/// Victory condition for moving Jen to green zone
	/// </summary>
	public class JenReachGreenZoneObjective : LevelObjective
	{
		#region Constructors
		/// <summary>
		/// JenReachGreenZoneObjective constructor
		/// </summary>
		public JenReachGreenZoneObjective() : base()
		{
		}
		#endregion Constructors

		#region Properties
		override public string Name => "Jen must remain conscious and reach the Green Zone";

		override public string Description => "You don't need to take out all the enemies.";

		Wizard Jen => Managers.Characters.FindCharacterInGameplay(CharacterNames.WitchCop) as Wizard;
		#endregion Properties

		#region Methods
		/// <summary>
		/// Return true if objective complete
		/// </summary>
		/// <returns></returns>
		override public bool IsObjectiveComplete()
		{
			// A missing or dead Jen blocks completion; IsObjectiveFailed reports the same state as
			// failure.
			if (this.JenDead())
				return false;

			Dev.Log("JenDead", "IsObjectiveComplete Jen alive");
			// Jen is non-null here because JenDead returned false.
			if (Dev.PositionIsGreenZone(Jen.gridPosition))
			{
				return true;
			}

			return false;
		}

		private bool JenDead()
		{
			// A Jen not found in gameplay, for example one removed from the board, counts as dead.
			if (Jen == null)
			{
				Dev.Log("JenDead", "Jen null");
				return true;
			}
			if (!Jen.Alive())
			{
				Dev.Log("JenDead", "Jen dead");
				return true;
			}
			Dev.Log("JenDead", "Jen alive");
			return false;
		}



		/// <summary>
		/// Return true if objective failed
		/// </summary>
		/// <returns></returns>
		override public bool IsObjectiveFailed()
		{
			// Failure is immediate and uses the same checks as the completion guard.
			return this.JenDead();
		}

		/// <summary>
		/// Defines the UI for this object within the level editor
		/// </summary>
		override public bool LevelEditorUI() { return false; }
		#endregion Methods
	}
}
