/*
 * Redeploy tutorial step that completes only when InstructionManager.zanRepositionBreachMessage
 * arrives; its Text and Description ask for a move to the other door's breach position.
 */
using Wizards.People;

namespace Wizards.Instructions
{
	public class RepositionInstruction : Instruction
	{
		protected override string Text => $"Redeploy Zan";

		public override string Description => "You can reposition wizards at the start of a level. Use the Redeploy ability to move Zan to the breach position of the other door.";
		public override bool MustBeCompletedThisTurn => true;

		public override void HandleMessage(Message _message)
		{
			if (_message == InstructionManager.zanRepositionBreachMessage)
			{
				completed = true;
			}
		}
	}
}
