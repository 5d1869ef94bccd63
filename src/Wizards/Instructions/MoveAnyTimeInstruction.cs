/*
 * Marks the laptop approach step done when every control terminal is used or any wizard stands on
 * some terminal's UsePosition.
 */
using Wizards.Interactive;
using Wizards.People;

namespace Wizards.Instructions
{
	public class MoveAnyTimeInstruction : Instruction
	{
		protected override string Text => $"Make your way to the <color=green>Laptop</color>";

		public override string Description => "If you can't reach it this turn, go as far as you can and End Turn.";

		public override void CheckIfCompleted()
		{
			base.CheckIfCompleted();

			if (AllControlTerminalsUsed())
			{
				completed = true;
			}

			// Every wizard is checked against every terminal and one match is enough; this method
			// only ever sets completed to true.
			foreach (Wizard w in Lists.Wizards)
			{
				foreach (DoorControlsTerminal t in Lists.ControlTerminals)
				{
					if (w.gridPosition == t.UsePosition)
					{
						completed = true;
					}
				}
			}
		}
	}
}
