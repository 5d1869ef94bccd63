/*
 * Same-turn step whose completion is recomputed from AllEnemiesNeutralised on every check, so it
 * can also go back to false.
 */
using Wizards.People;

namespace Wizards.Instructions
{
	public class ReflexActionBoostInstruction : Instruction
	{
		protected override string Text => $"Seer's Reflex Foresight gives him an extra action if it fires during your turn. See if you can use that to clear this room in one turn";

		public override bool MustBeCompletedThisTurn => true;

		public override void CheckIfCompleted()
		{
			completed = AllEnemiesNeutralised();
		}
	}
}
