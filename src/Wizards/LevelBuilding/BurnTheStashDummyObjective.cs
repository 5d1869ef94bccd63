/*
 * Placeholder objective that only shows its name: it always reports complete and draws nothing in
 * the level editor.
 */
using Wizards.People;
using UnityEngine;
using Wizards.SaveSystem;

namespace Wizards.LevelBuilding
{
	public class BurnTheStashDummyObjective : LevelObjective
	{
		public override string Name => "Burn the motherlode and the stash";

		public override bool LevelEditorUI()
		{
			return false;
		}
	
		public override bool IsObjectiveComplete()
		{
			return true;
		}
	}
}
