/*
 * Same-turn step to defenestrate the Pyromancer, completing when AllEnemiesNeutralised holds after
 * the base check runs.
 */
namespace Wizards.Instructions
{
	public class WitchIntroPyromancerInstruction : Instruction
	{
		protected override string Text => $"Defenestrate the Pyromancer";

		public override string Description => InstructionManager.defenestrateDescription;

		public override bool MustBeCompletedThisTurn => true;

		public override void CheckIfCompleted()
		{
			base.CheckIfCompleted();
			completed = AllEnemiesNeutralised();
		}
	}
}
