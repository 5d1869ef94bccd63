/*
 * Completes when every VaultBreachGlyph among the interactibles is used; the as-cast turns other
 * entries into null for ExcludeNull, and with no glyphs All returns true.
 */
using System.Linq;
using Wizards.Interactive;
using Wizards.People;

namespace Wizards.Instructions
{
	public class VaultFinaleInscribeGlyphsInstruction : Instruction
	{
		protected override string Text
		{
			get
			{
				return $"Inscribe breaching glyphs at each of the four corners of the stash";
			}
		}

		public override void CheckIfCompleted()
		{
			completed = Lists.Interactibles.Select(i => i as VaultBreachGlyph).ExcludeNull().All(v => v.used);
		}
	}
}
