/*
 * Completes when every wizard in RealWizards is alive and standing where Dev.PositionIsGreenZone
 * holds; an empty list completes at once.
 */
using System.Linq;
using Wizards.Interactive;
using Wizards.People;

namespace Wizards.Instructions
{
	public class VaultFinaleReachGreenZoneInstruction : Instruction
	{
		protected override string Text
		{
			get
			{
				return $"All team members must reach the green zone";
			}
		}

		public override void CheckIfCompleted()
		{
			completed = Lists.RealWizards.All(_wizard => _wizard.Alive() && Dev.PositionIsGreenZone(_wizard.gridPosition));
		}
	}
}
