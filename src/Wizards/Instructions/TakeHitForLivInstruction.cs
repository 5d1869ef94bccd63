/*
 * Same-turn step that completes the first time Liv is found untargeted while no unit is acting.
 */
using Wizards.People;
using UnityEngine;

namespace Wizards.Instructions
{
	public class TakeHitForLivInstruction : Instruction
	{
		protected override string Text => $"Move close enough to the Shrublord that he targets you instead";

		public override bool MustBeCompletedThisTurn => true;

		public override void CheckIfCompleted()
		{
			var person = Managers.Characters.FindCharacterInGameplay(CharacterNames.Liv);
			if (person != null)
			{
				// The completed test means the two seer lines are spoken only once.
				if (!PersonIsTargeted(person) && !Managers.Turn.GetUnitIsActing() && !completed)
				{
					completed = true;
					Managers.Speech.Say(CharacterNames.NavySeer, "Alright, I'll take the hit.");
					Managers.Speech.Say(CharacterNames.NavySeer, "But you owe me a Mending Vial after this.");
				}
			}
			else
			{
				// If Liv is not in gameplay, completion is cleared.
				completed = false;
			}					
		}
	}
}
