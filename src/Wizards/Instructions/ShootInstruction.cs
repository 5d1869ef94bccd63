/*
 * Same-turn shooting tutorial that completes when all enemies are neutralised.
 */
using Wizards.People;
using System.Linq;

namespace Wizards.Instructions
{
	public class ShootInstruction : Instruction
	{
		protected override string Text => $"<color=green>Select</color> your 3 Bolt Burst ability then <color=orange>Issue Order</color> on the enemy to shoot them";

		public override bool MustBeCompletedThisTurn => true;

		public override void Update()
		{
			base.Update();

			// Every Update, once this is the current instruction and the panel has finished
			// animating, ShowControls is sent with the first SeerShot button's rect; if no such
			// button is active, nothing is sent.
			if (Managers.Instructions.CurrentInstruction == this && Managers.UI.instructionPanel.DoneAnimating())
			{
				var button = Managers.UI.abilityButtons.ActiveItems.Where(c => c.button.Ability is SeerShot).FirstOrDefault();

				if (button != null)
				{
					Managers.Message.SendMessage("ShowControls", button.button.myRectTra);
				}
			}
		}

		public override void CheckIfCompleted()
		{
			completed = AllEnemiesNeutralised();
		}
	}
}
