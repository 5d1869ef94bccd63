/*
 * Same-turn step completed by InstructionManager.falseProphetShot; every message goes to the base
 * handler first.
 */
namespace Wizards.Instructions
{
	public class UseFalseProphetInstruction : Instruction
	{
		protected override string Text => "Read the description of False Prophet\nand use it to make the turret waste its shot";

		public override bool MustBeCompletedThisTurn => true;

		public override void HandleMessage(Message _message)
		{
			base.HandleMessage(_message);

			if (_message == InstructionManager.falseProphetShot)
			{
				completed = true;
			}
		}
	}
}
