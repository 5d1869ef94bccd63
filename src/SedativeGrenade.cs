/*
 * A grenade that hits with no base knockback, then applies a second hit and conditions. Its perks,
 * read from the thrower at Configure, decide whether that hit does 1 damage and how strong the
 * Sedated and Unsteady conditions applied to people are.
 */
using UnityEngine;
using Wizards.Interactive;
using Wizards.People;

public class SedativeGrenade : Grenade
{
    bool potent;
    bool shards;
    bool unsteady;

    public override void Configure(int _damage, int _knockback, string _description, bool _instant, int _range, Person _owner, bool _overwatch, Condition _condition)
    {
        base.Configure(_damage, _knockback, _description, _instant, _range, _owner, _overwatch, _condition);

        potent = _owner.HasSpecialPerk("SedativeGrenadePotency");
        shards = _owner.HasSpecialPerk("SedativeGrenadeShards");
        unsteady = _owner.HasSpecialPerk("SedativeGrenadeUnsteady");
    }

    protected override void AffectObject(ActiveObject victim)
    {
        // Without an owner nothing happens, not even the base effect, since later hits use the
        // owner's position.
        if (owner == null) return;

        // Zeroed before the base hit so that hit pushes nothing. It is reset on every call, so a 1
        // left from the previous victim does not carry over.
        knockback = 0;

        base.AffectObject(victim);

        if(victim.gridPosition == gridPosition)
        {
            // Only the object on the grenade's own tile gets knockback 1, pushed from the owner's
            // grid position.
            knockback = 1;
        }
        if (shards)
        {
            // With the shards perk the second hit also deals 1 damage; without it, the hit only
            // carries knockback.
            victim.TakeDamageAndKnockback(1, knockback, owner.gridPosition, owner, false);
        }
        else
        {
            victim.TakeDamageAndKnockback(0, knockback, owner.gridPosition, owner, false);
        }
        Person person = victim as Person;
        if(person != null)
        {
            if (potent)
            {
                // The potency perk gives Sedated the value 2 instead of 1.
                person.conditions.AddCondition("Sedated", 2);
            }
            else
            {
                person.conditions.AddCondition("Sedated", 1);
            }

            // Every person hit gets Unsteady; the perk raises its value to 2 only on the grenade's
            // own tile.
            if (unsteady && victim.gridPosition == gridPosition)
            {
                person.conditions.AddCondition("Unsteady",2);
            }
            else person.conditions.AddCondition("Unsteady",1);
        }
    }
}
