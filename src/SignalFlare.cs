/*
 * Interactible that, once used, broadcasts FlareExtinguished and destroys its own object.
 */
using UnityEngine;

using Wizards;
using Wizards.Interactive;
using Wizards.People;

public class SignalFlare : Interactible
{
    public override void UsedBy(Person person)
    {
        base.UsedBy(person);
        Managers.Message.SendMessage("FlareExtinguished");
        Destroy(gameObject);
    }

    public override bool CanTargetPositionFrom(GridPosition targetPosition, GridPosition fromPosition)
    {
        // A person on the flare's own tile can always target it; other positions defer to the base
        // rule.
        return targetPosition == fromPosition || base.CanTargetPositionFrom(targetPosition, fromPosition);
    }
}
