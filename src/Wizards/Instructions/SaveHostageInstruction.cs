/*
 * Same-turn step that completes when the prologue hostage NPC is alive and untargeted, then queues
 * two lines from CharacterNames.Liv.
 */
using Wizards.People;

namespace Wizards.Instructions
{
	public class SaveHostageInstruction : Instruction
	{
		protected override string Text => $"Save the package";

		public override bool MustBeCompletedThisTurn => true;
		public override bool ignoreRewind => true;

		public override void CheckIfCompleted()
		{
			// Outside game mode, while a unit is acting, or before gameplay has begun, the check
			// returns early and leaves completed as it was.
			if (!Mode.Game() || Managers.Turn.GetUnitIsActing() || !Managers.Speech.currentScript.gameplayHasBegun) { return; }

			completed = PersonOfTypeIsAliveAndUntargeted<PrologueHostageNPC>();
		}

		public override void OnComplete()
		{
			base.OnComplete();
			Managers.Speech.Say(CharacterNames.Liv, "God, Zan, is your head really that fucked?");
			Managers.Speech.Say(CharacterNames.Liv, "You're remembering foresight instead of reality?");
		}
	}
}
