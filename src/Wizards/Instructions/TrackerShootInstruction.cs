/*
 * Completes once a targetedWithoutCoverMessage has arrived at some point while this was current,
 * and none has arrived since the previous check.
 */
namespace Wizards.Instructions
{
	public class TrackerShootInstruction : Instruction
	{
		int targetedWithoutCoverCount;
		bool everBeenTargeted;

		protected override string Text => "Shoot the enemy you can't take cover from";

		public override bool MustBeCompletedThisTurn => true;

		public override void HandleMessage(Message _message)
		{
			base.HandleMessage(_message);

			if (_message == InstructionManager.targetedWithoutCoverMessage && Managers.Instructions.CurrentInstruction == this)
			{
				Dev.Log("TrackerTarget", "<color=red>trackerTargetMessage received</color>");
				targetedWithoutCoverCount++;
				everBeenTargeted = true;
			}
		}

		public override void CheckIfCompleted()
		{
			Dev.Log("TrackerTarget", "<color=red>targetCount</color>", targetedWithoutCoverCount);
			// everBeenTargeted never resets, so early checks stay false; after a targeting, the
			// count resets and the next check with no new message completes.
			completed = targetedWithoutCoverCount == 0 && everBeenTargeted;

			targetedWithoutCoverCount = 0;
		}
	}
}
