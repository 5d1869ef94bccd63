/*
 * Shows the detonation step's text; its CheckIfCompleted leaves completed untouched.
 */
using Wizards.Interactive;
using Wizards.People;

namespace Wizards.Instructions
{
	public class VaultFinaleDetonateGlyphsInstruction : Instruction
	{
		protected override string Text
		{
			get
			{
				return $"Detonate the breaching glyphs";
			}
		}

		public override void CheckIfCompleted()
		{
			
		}
	}
}
