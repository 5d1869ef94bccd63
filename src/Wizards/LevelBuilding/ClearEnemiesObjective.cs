/*
 * Objective that is complete when the base class's conscious enemy count is zero. Both the
 * displayed name and the editor panel show that count.
 */
using Wizards.People;
using UnityEngine;

namespace Wizards.LevelBuilding
{
	public class ClearEnemiesObjective : LevelObjective
	{
		public override string Name => Dev.CountAddendumString("Knock out all enemies", ConsciousEnemyCount);

		public override bool LevelEditorUI()
		{
			GUILayout.Box($"{ConsciousEnemyCount} enemies");
			return false;
		}

		public override bool IsObjectiveComplete()
		{
			return ConsciousEnemyCount == 0;
		}
	}
}
