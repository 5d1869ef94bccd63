/*
 * Decides which wizards get the Death's Door interaction and lets it target any position.
 */
using Wizards.People;

public class DeathsDoorInteractible : Wizards.Interactive.Interactible
{
	protected override bool WizardQualifiesForAbility(Wizard wizard)
	{
		// The wizard must be a NecroMedic with the DeathsFloor perk and must not already hold a
		// DeathsFloor ability, so it is granted once.
		return wizard.classSO.character == CharacterNames.NecroMedic &&
			   wizard.HasSpecialPerk("DeathsFloor") &&
			   !wizard.HasAbilityOfType<DeathsFloor>();
	}

    public override bool CanTargetPositionFrom(GridPosition targetPosition, GridPosition fromPosition)
    {
		// No range or line check applies: every target and origin pair is accepted.
		return true;
    }
}
