/*
 * Same-turn step whose completion follows AllEnemiesNeutralised on each check, with a Description
 * that points to Chain Bolt.
 */
namespace Wizards.Instructions
{
	public class SaveSeerInstruction : Instruction
	{
		protected override string Text => $"Save Zan this turn";

		public override string Description => "Read the description for your Chain Bolt ability,\nand use it to take out the two officers behind Zan";

		public override bool MustBeCompletedThisTurn => true;

		public override void CheckIfCompleted()
		{
			completed = AllEnemiesNeutralised();
		}
	}
}
