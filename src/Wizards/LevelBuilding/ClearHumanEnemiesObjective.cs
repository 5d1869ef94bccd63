/*
 * Objective that is complete when no conscious human enemies remain. The editor panel shows that
 * count, and the description tells the player that turrets can be left alone.
 */
using UnityEngine;

namespace Wizards.LevelBuilding
{
	public class ClearHumanEnemiesObjective : LevelObjective
	{
		public override string Name => "Knock out all living enemies";
		public override string Description => "You don't necessarily need to deal with turrets";

		public override bool LevelEditorUI()
		{
			GUILayout.Box($"{ConsciousHumanEnemyCount} enemies");
			return false;
		}

		public override bool IsObjectiveComplete()
		{
			return ConsciousHumanEnemyCount == 0;
		}
	}
}
