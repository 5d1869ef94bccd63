/*
 * Interactable on a thrown cover that lets its owning wizard switch the cover's height. It hands
 * out lowerAbility when the cover is at full height and raiseAbility otherwise, and using it
 * toggles the ThrowableCover's height. The remaining raise and lower counts are read straight from
 * that cover.
 */
using UnityEngine;
using Wizards.People;
using Wizards.Interactive;

public class ToggleThrowableCoverHeight : Interactible
{
    public UseInteractibleSO raiseAbility;
    public UseInteractibleSO lowerAbility;

    ThrowableCover myCover;
    public int RaiseRemaining
    {
        get { return myCover.raiseRemaining; }
    }
    public int LowerRemaining
    {
        get { return myCover.lowerRemaining; }
    }

    override protected void Awake()
    {
        base.Awake();

        myCover = GetComponent<ThrowableCover>();
    }

    protected override bool WizardQualifiesForAbility(Wizard wizard)
    {
        // Only the wizard whose InstanceID matches the cover's ownerID, and who has a ThrowCover
        // ability and the ThrowCoverHeight perk, qualifies.
        return myCover != null && myCover.ownerID == wizard.InstanceID && wizard.HasAbilityOfType<ThrowCover>() && wizard.HasSpecialPerk("ThrowCoverHeight");
    }

    public override bool CanTargetPositionFrom(GridPosition targetPosition, GridPosition fromPosition)
    {
        return targetPosition == this.gridPosition;
    }

    public override bool GiveWizardOurAbilityIfTheyCanUseUsFromHere(Wizard wizard, GridPosition position)
    {
        if (myCover.fullHeight)
        {
            abilityMaster = lowerAbility;
        }
        else
        {
            abilityMaster = raiseAbility;
        }
        return base.GiveWizardOurAbilityIfTheyCanUseUsFromHere(wizard, position);
    }

    public override void UsedBy(Person person)
    {
        base.UsedBy(person);
        myCover.ToggleHeight();
    }
}
