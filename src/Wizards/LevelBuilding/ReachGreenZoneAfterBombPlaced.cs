using Ink.Runtime;
using Wizards.Interactive;

namespace Wizards.LevelBuilding
{
	/// <summary>
	/// Victory condition for reaching the green zone but not until bomb is placed
	/// </summary>
	public class ReachGreenZoneAfterBombPlaced : AllReachGreenZoneObjective
	{
		/// <summary>
		/// Stays hidden until the bomb is placed, but failure shows it early so the player can see
		/// why the level was lost.
		/// </summary>
		public override bool hidden => !this.IsObjectiveFailed() && !Lists.BombPlaced();
	}

}
