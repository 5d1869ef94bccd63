/*
 * Objective that is complete only when the bomber is found and alive, a bomb is placed and the
 * bomber's PlantBomb reports reaching safety. It fails whenever the bomber is missing or dead,
 * even after the bomb is placed.
 */
using Wizards.People;
using UnityEngine;

namespace Wizards.LevelBuilding 
{
    public class BomberReachSafety : BomberObjective
	{
		public override string Name => "Moss must survive";

		public override bool IsObjectiveComplete()
		{
			var bomber = FindBomber();
			var plantBomb = FindAbility(bomber);
			return bomber != null && plantBomb != null && bomber.Alive() && plantBomb.ReachedSafety() && Lists.BombPlaced();
		}

		public override bool IsObjectiveFailed()
		{
			var bomber = FindBomber();
			return bomber == null || !bomber.Alive();
		}

		public override bool LevelEditorUI()
		{
			return false;
		}
	}
}
