/*
 * Completes when more than one wizard is alive, e.g. two living wizards; the Text getter changes
 * once completed is set.
 */
using UnityEngine;
using System.Linq;

namespace Wizards.Instructions
{
	public class ResurrectNecromedicInstruction : Instruction
	{
		protected override string Text
		{
			get
			{
				if (completed)
				{
					return "That's it, I guess??";
				}

				return "???";
			}
		}

		public override void CheckIfCompleted()
		{
			completed = Lists.Wizards.Where(_wiz => _wiz.Alive()).Count() > 1;
		}
	}
}
