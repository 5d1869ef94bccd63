/*
 * Objective labelled "Drop the stash" that always reports complete and never reports editor
 * changes.
 */
using Wizards.Messages;

namespace Wizards.LevelBuilding
{
	public class DropTheStashDummyObjective : LevelObjective
	{
		public override string Name => "Drop the stash";

		public override bool IsObjectiveComplete()
		{
			return true;
		}

		public override bool LevelEditorUI() { return false; }
	}
}
