/*
 * The siege cleric objective with the hint button turned off.
 */
namespace Wizards.LevelBuilding
{
	public class DefeatSiegeClericDreamObjective : DefeatSiegeClericObjective
	{
		public override bool showHintButton => false;
	}
}
