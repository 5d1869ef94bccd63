using UnityEngine;
using Ink.Runtime;
using Wizards.Interactive;
using Wizards.People;

namespace Wizards.LevelBuilding
{
	/// <summary>
	/// Victory condition for all turrets are off
	/// </summary>
	public class DisableTurretsObjective : LevelObjective
	{
		#region Constructors
		/// <summary>
		/// DisableTurretsObjective constructor
		/// </summary>
		public DisableTurretsObjective() : base()
		{
		}
		#endregion Constructors

		#region Properties
		override public string Name => "Disable any turrets";
		#endregion Properties

		#region Methods
		/// <summary>
		/// Defines the UI for this object within the level editor
		/// </summary>
		override public bool LevelEditorUI() { return false; }

		/// <summary>
		/// Return true if objective complete
		/// </summary>
		/// <returns></returns>
		override public bool IsObjectiveComplete()
		{
			foreach (Enemy _e in Lists.Enemies)
			{
				// Only live, enemy-aligned turrets without the "Off" condition block completion,
				// so switched-off, dead or converted turrets count as handled.
				if (_e is Turret && _e.Alive() && !_e.conditions.HasCondition("Off") && _e.allegiance == Allegiance.Enemies)
				{
					return false;
				}
			}
			// True when the level has no turrets at all.
			return true;
		}
		#endregion Methods
	}
}
