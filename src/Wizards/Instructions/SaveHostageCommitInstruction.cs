/*
 * Completes when InstructionManager.commitTurnMessage arrives, the turn-ending step its Text asks
 * for.
 */
namespace Wizards.Instructions
{
	public class SaveHostageCommitInstruction : Instruction
	{
		protected override string Text => $"Foresee the outcome, and end your turn";

		public override void HandleMessage(Message _message)
		{
			if (_message == InstructionManager.commitTurnMessage)
			{
				completed = true;
			}
		}
	}
}
