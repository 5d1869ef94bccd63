using System.Linq;
using UnityEngine;
using Wizards.Interactive;

namespace Wizards.LevelBuilding
{
	/// <summary>
	/// Victory condition for using the laptops to open the security doors
	/// </summary>
	public class UseAllLaptopsObjective : LevelObjective
	{
		#region Properties
		override public string Name => "Use the laptop to open the security door";

		/// <summary>
		/// Only door-control terminals count; other terminals in ControlTerminals are ignored.
		/// </summary>
		int LaptopsUnused => Lists.ControlTerminals.Where(_objective => _objective is DoorControlsTerminal && !_objective.used).Count();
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
			// This is also true on a level with no door laptops.
			return this.LaptopsUnused == 0;
		}
		#endregion Methods
	}

	/// <summary>
	/// Victory condition for using both laptops to open each door
	/// </summary>
	public class UseLaptopWithHintObjective : UseAllLaptopsObjective
	{
		/// <summary>
		/// Same completion rule, requiring every door laptop to be used; only the text and the hint
		/// button differ.
		/// </summary>
		override public string Name => "Use both laptops to open both security doors";
		override public bool showHintButton => true;
	}
}
