/*
 * Objective that is complete while at least one living real wizard stands on a Green Zone
 * position. It has no failure check of its own, and its level editor panel draws nothing.
 */
using System.Linq;
using Wizards.People;
using UnityEngine;

namespace Wizards.LevelBuilding
{
	public class AnyoneReachGreenZoneObjective : LevelObjective
	{
		public override string Name => "One of your team must reach the Green Zone";

		private int WizardsInGreenZone =>
			(from _wizard in Lists.RealWizards where _wizard.Alive() && Dev.PositionIsGreenZone(_wizard.gridPosition) select _wizard).Count();
		

		public override bool IsObjectiveComplete()
	    {
		    if (WizardsInGreenZone > 0) { return true; }

		    return false;
	    }

		public override bool LevelEditorUI()
		{
			return false;
		}
	}
}
