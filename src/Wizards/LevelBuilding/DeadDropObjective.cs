/*
 * Objective that is complete when every DeadDrop among the level's interactibles is used. It casts
 * each interactible to DeadDrop and passes the results through ExcludeNull; if that leaves
 * nothing, All returns true.
 */
using System.Linq;
using Wizards.Interactive;

namespace Wizards.LevelBuilding
{
	public class DeadDropObjective : LevelObjective
	{
		public override string Name => "Get Dall to the other building and retrieve the recording";

		bool DeadDropUsed => 
			(from _interactible in Lists.Interactibles 
				select _interactible as DeadDrop).ExcludeNull().All(_deadDrop => _deadDrop.used);
		
		public override bool IsObjectiveComplete()
		{
			return DeadDropUsed;
		}

		public override bool LevelEditorUI()
		{
			return false;
		}
	}
}
