/*
 * Completes when no unit is acting, exactly two enemies can act, and exactly one
 * targetedOverCoverMessage arrived since the previous check.
 */
using Wizards.People;

namespace Wizards.Instructions
{
	public class TrackerInstruction : Instruction
	{
		int targetCount;

		protected override string Text => $"Move to a position where only one enemy can target you.";

		public override bool MustBeCompletedThisTurn => true;

		public override void HandleMessage(Message _message)
		{
			base.HandleMessage(_message);

			if (_message == InstructionManager.targetedOverCoverMessage)
			{
				targetCount++;
			}
		}

		public override void CheckIfCompleted()
		{
			int ableToActEnemies = 0;

			foreach (Enemy e in Lists.Enemies)
			{
				if (e.IsAbleToAct())
				{
					ableToActEnemies++;
				}
			}

			completed = !Managers.Turn.GetUnitIsActing() && ableToActEnemies == 2 && targetCount == 1;

			// Reset after each check, so every check counts only the messages since the previous
			// one; e.g. two messages give 2 and no completion.
			targetCount = 0;
		}
	}
}
