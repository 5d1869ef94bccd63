/*
 * Same-turn step that completes when the LivKennedyNPC is alive and untargeted.
 */
using System.Linq;
using Wizards.People;

namespace Wizards.Instructions
{
	public class SaveLivInstruction : Instruction
	{
		protected override string Text => $"Save... Liv?";

		public override bool MustBeCompletedThisTurn => true;

		public override void CheckIfCompleted()
		{
			// Keeps the previous value outside game mode, while a unit is acting, with two or more
			// living enemies, or before gameplay has begun.
			if (!Mode.Game() || Managers.Turn.GetUnitIsActing() || Lists.LivingPeopleOfAllegiance(Allegiance.Enemies).Count() >= 2 || !Managers.Speech.currentScript.gameplayHasBegun) { return; }

			completed = PersonOfTypeIsAliveAndUntargeted<LivKennedyNPC>();
		}

		public override void OnComplete()
		{
			base.OnComplete();
		}
	}
}
