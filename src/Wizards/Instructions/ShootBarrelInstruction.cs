/*
 * Same-turn step that completes when AllEnemiesNeutralised holds; its Text only explains canister
 * knockback.
 */
namespace Wizards.Instructions
{
	public class ShootBarrelInstruction : Instruction
	{
		protected override string Text => $"Air canisters knock adjacent units back when shot";

		public override bool MustBeCompletedThisTurn => true;

		public override void CheckIfCompleted()
		{
			completed = AllEnemiesNeutralised();
		}
	}
}
