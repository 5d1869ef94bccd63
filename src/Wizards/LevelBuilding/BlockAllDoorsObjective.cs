/*
 * Objective that is complete when the base class's unblocked door count is zero. The editor panel
 * shows how many enemy doors the level has.
 */
using System.Linq;
using UnityEngine;

namespace Wizards.LevelBuilding
{
	public class BlockAllDoorsObjective : LevelObjective
	{
		public override string Name => "Block all reinforcement doors with Mildfire";

		public override bool LevelEditorUI()
		{
			GUILayout.Box($"{Lists.EnemyDoors.Count()} doors to block");
			return false;
		}

		public override bool IsObjectiveComplete()
		{
			return UnblockedDoorCount == 0;
		}
	}
}
