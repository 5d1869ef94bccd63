/*
 * Same-turn step that completes either when every control terminal is used or when
 * usedObjectiveMessage arrives.
 */
using Wizards.Interactive;
using Wizards.People;

namespace Wizards.Instructions
{
	public class UseObjectiveInstruction : Instruction
	{
		protected override string Text => $"Find your <color=green>Use Laptop</color> ability on the left, and use it";

		public override bool MustBeCompletedThisTurn => true;

		public override void CheckIfCompleted()
		{
			base.CheckIfCompleted();

			if (AllControlTerminalsUsed())
			{
				completed = true;
			}
		}

		/// <summary>
		/// This override does not call base.HandleMessage, and only the used-objective message
		/// affects completion.
		/// </summary>
		public override void HandleMessage(Message _message)
		{
			if (_message == InstructionManager.usedObjectiveMessage)
			{
				completed = true;
			}
		}
	}
}
