/*
 * Same-turn step completed by the jenResurrected message; every message goes to the base handler
 * first.
 */
using Wizards.People;

namespace Wizards.Instructions
{
	public class ResurrectJenInstruction : Instruction
	{
		protected override string Text => $"Resurrect Jen";

		public override bool MustBeCompletedThisTurn => true;

		public override void HandleMessage(Message _message)
		{
			base.HandleMessage(_message);

			if (_message == InstructionManager.jenResurrected)
			{
				completed = true;
			}
		}
	}
}
