/*
 * Same-turn move step that completes when a wizard stands on a terminal's UsePosition or every
 * terminal is used.
 */
using Wizards.Interactive;
using Wizards.People;

namespace Wizards.Instructions
{
	public class MoveInstruction : Instruction
	{
		protected override string Text => $"Move to the <color=green>Laptop</color>";

		public override bool MustBeCompletedThisTurn => true;

		public override void CheckIfCompleted()
		{
			base.CheckIfCompleted();

			// While a unit is acting the check is skipped, so completion waits until the action
			// ends.
			if (Managers.Turn.GetUnitIsActing()) { return; }

			// Starts true and any unused terminal clears it; with no wizards or no terminals the
			// loops never run and it stays true.
			bool allLaptopsUsed = true;

			foreach (Wizard w in Lists.Wizards)
			{
				foreach (DoorControlsTerminal t in Lists.ControlTerminals)
				{
					if (w.gridPosition == t.UsePosition)
					{
						completed = true;
					}

					if (!t.used)
					{
						allLaptopsUsed = false;
					}
				}
			}

			if (allLaptopsUsed)
			{
				completed = true;
			}
		}
	}
}
