/*
 * Objective that is complete once a bomb is placed. Before that, it fails if no bomber is found or
 * the bomber is dead, so the bomber dying after placement does not fail it.
 */
namespace Wizards.LevelBuilding
{
    public class BomberReachLocation : BomberObjective
    {
		public override string Name => "Help Moss reach the bomb site";

		public override bool IsObjectiveComplete()
        {
			return Lists.BombPlaced();
		}

		public override bool IsObjectiveFailed()
		{
			if (Lists.BombPlaced()) { return false; }

			var bomber = FindBomber();
			return bomber == null || !bomber.Alive();
		}

		public override bool LevelEditorUI()
		{
			return false;
		}
	}
}
