using System.Linq;
using UnityEngine;
using Wizards.Interactive;

namespace Wizards.LevelBuilding
{
	/// <summary>
	/// Victory condition for knocking out all known enemies and all reinforcements
	/// </summary>
	public class EliminateReinforcements : LevelObjective
	{
		#region Constructors
		/// <summary>
		/// EliminateReinforcements constructor
		/// </summary>
		public EliminateReinforcements() : base()
		{
		}
		#endregion Constructors

		#region Properties
		override public string Name
		{
			get
			{
				// The count includes conscious enemies plus the enemies each door still expects to
				// spawn.
				return Dev.CountAddendumString("Knock out all enemies and reinforcements", this.ConsciousEnemyCount + Lists.EnemyDoors.Sum(_door => _door.ExpectedRemainingEnemies()));
			}
		}
		#endregion Properties

		#region Methods
		/// <summary>
		/// Return UI defined by level editor
		/// </summary>
		override public bool LevelEditorUI()
		{
			// The editor shows the full spawn total across all doors, not the remaining count.
			GUILayout.Box(string.Format("{0} reinforcements to handle", Lists.EnemyDoors.Sum(_door => _door.TotalEnemiesToSpawn)));
			return false;
		}


		/// <summary>
		/// Return true if objective complete
		/// </summary>
		/// <returns></returns>
		override public bool IsObjectiveComplete()
		{
			// Both the doors and the enemies on the field must be cleared; killing everyone
			// present is not enough while a door is still active.
			return this.ActiveEnemyDoorCount == 0 && this.ConsciousEnemyCount == 0;
		}
		#endregion Methods
	}
}
