/*
 * A grenade that deals no damage, gives knockback only to objects on its own tile with the owner's
 * position as the source, and pauses commentary on every AffectObject call.
 */
using Wizards.Interactive;
using UnityEngine;

public class ThrownTapePlayer : Grenade
{
    protected override void AffectObject(ActiveObject victim)
    {

        if(victim.gridPosition == gridPosition)
            victim.TakeDamageAndKnockback(0, knockback, owner.gridPosition, owner);

        Managers.Music.PauseCommentary();
    }
}
