/*
 * Same-turn step whose Text and Description are rebuilt on every Update from the game state. The
 * prevented flag set there gates CheckIfCompleted, so a check sees the state from the latest
 * Update. Completion then follows AllEnemiesNeutralised.
 */
using Wizards.People;
using UnityEngine;

namespace Wizards.Instructions
{
	public class TakeHitAndClearAllEnemiesInstruction : Instruction
	{
		string currentText;
		string currentDescription;

		protected override string Text => currentText;

		public override string Description => currentDescription;

		bool prevented;

		public override bool MustBeCompletedThisTurn => true;

		public override void Update()
		{
			base.Update();

			// The defaults assume Liv is still targeted; only a present, untargeted Liv clears
			// prevented.
			prevented = true;
			currentText = "Get the Shrublord to target you instead of Liv. Rewind if needed";
			currentDescription = null;

			// All wizards being down overrides the other messages and keeps prevented true.
			if (Managers.Turn.AllWizardsAreDown())
			{
				currentText = "Rewind and ensure Zan survives";
				currentDescription = "You'll take less damage if you're not knocked into a wall";
				return;
			}

			var person = Managers.Characters.FindCharacterInGameplay(CharacterNames.Liv);
			if (person != null && !PersonIsTargeted(person))
			{
				currentText = "Foresee the outcome";
				prevented = false;
			}
		}

		public override void CheckIfCompleted()
		{
			if (prevented || Managers.Turn.GetUnitIsActing() || Managers.Turn.AllWizardsAreDown()) { return; }

			var liv = Managers.Characters.FindCharacterInGameplay(CharacterNames.Liv) as LivKennedyNPC;
			if (liv != null)
			{
				// Every check that passes the gate stands Liv up; after the first turn, and once
				// actions have been foreseen, she also shoots an enemy.
				liv.StandUp();

				if (Managers.Turn.turnsCompleted > 0 && Managers.Turn.ActionsForeseen())
				{
					liv.ShootAnEnemy();
				}
			}

			completed = AllEnemiesNeutralised();
		}
	}
}
