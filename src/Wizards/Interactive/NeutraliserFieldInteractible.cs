/*
 * Exposes the NeutraliserField on the same object as a usable ability. During the wizard's turn it
 * marks itself used once the field is missing or dead, and it rewords its name and description to
 * match the toggle that would happen. Using it toggles the field.
 */
using UnityEngine;
using Wizards.People;

namespace Wizards.Interactive
{
	public class NeutraliserFieldInteractible : Interactible
	{
		private NeutraliserField myField;


		protected override void Awake()
		{
			base.Awake();
			myField = GetComponent<NeutraliserField>();
		}


		void Update()
		{
			if (Managers.Turn.IsWizardTurn())
			{
				used = myField == null || !myField.Alive();
				if (myField != null)
				{
					abilityName = "Turn " + (myField.isOn ? "Off" : "On") + " Neutraliser Field";
					abilityDescription = (myField.isOn ? "Disables" : "Enables") + " Neutraliser Field";
				}
			}
		}


		public override void UsedBy(Person person)
		{
			base.UsedBy(person);
			Dev.Log("TurretOff", "used by");
			myField.UsedInGameplay();
		}


		public override bool CanTargetPositionFrom(GridPosition targetPosition, GridPosition fromPosition)
		{
			return base.CanTargetPositionFrom(targetPosition, fromPosition) && myField.Alive();
		}
	}
}
