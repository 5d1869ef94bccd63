/*
 * Interactable ability that raises or lowers a thrown cover. raiseCover picks the direction, and
 * each Update copies the cover's matching remaining count into the uses counter before the base
 * update.
 */
using UnityEngine;
using Wizards;
using Wizards.Interactive;
using Wizards.People;
using Wizards.Perks;

[CreateAssetMenu(menuName = "Abilities/Toggle Cover Height")]
public class ToggleCoverHeight : UseInteractibleSO
{
    [Header("Toggle Cover Height")]
    public bool raiseCover;

    public ToggleThrowableCoverHeight myThrowableCover
    {
        get { return myInteractible as ToggleThrowableCoverHeight; }
    }

    public override void OnInstantiateForPerson()
    {
        base.OnInstantiateForPerson();
        maxUses = 1;
    }

    public override void Update()
    {
        if (raiseCover)
        {
            usesRemainingInternal = myThrowableCover.RaiseRemaining;
        }
        else
        {
            usesRemainingInternal = myThrowableCover.LowerRemaining;
        }

        base.Update();
    }
}
