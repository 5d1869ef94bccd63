/*
 * Same-turn step that completes when Managers.Save reports a RewindCount of zero during a wizard
 * turn; ignoreRewind is always true.
 */
namespace Wizards.Instructions
{
	public class TryRewindInstruction : Instruction
	{
		public override bool ignoreRewind => true;

		protected override string Text => "You can always rewind all the way back to the start of your turn - try it now";

		public override bool MustBeCompletedThisTurn => true;

		public override void OnStart()
		{
			base.OnStart();
		}

		public override void OnComplete()
		{
			base.OnComplete();
		}

		public override void CheckIfCompleted()
		{
			completed = Managers.Save.RewindCount == 0 && Managers.Turn.IsWizardTurn();
		}
	}
}
