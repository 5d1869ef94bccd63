/*
 * A grenade whose extra effects come from perks read from the thrower at Configure. Friendly
 * people hit by it keep at least one move use, and non-friendly objects on the grenade's own tile
 * take extra storm damage.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

using Wizards.Interactive;
using Wizards.People;

public class GaleGrenade : Grenade
{
    IEnumerable<Person> friendlies = Enumerable.Empty<Person>();

    bool secondWind;
    bool storm;

    public AudioClip stormSound;

    public override void Configure(int _damage, int _knockback, string _description, bool _instant, int _range, Person _owner, bool _overwatch, Condition _condition)
    {
        base.Configure(_damage, _knockback, _description, _instant, _range, _owner, _overwatch, _condition);

        // Perks and the friendly list are captured once here, and AffectObject relies on them, so
        // Configure must run before any hit.
        secondWind = _owner.HasSpecialPerk("GaleSecondWind");
        storm = _owner.HasSpecialPerk("GaleStorm");
        friendlies = _owner.GetFriendlyTargetsList(true);
    }


    protected override void AffectObject(ActiveObject victim)
    {
        base.AffectObject(victim);
        Person _person = victim as Person;
        if (_person != null && secondWind && friendlies.Contains(_person))
        {
            // Raises move uses to at least one without lowering them: 0 becomes 1, while 2 stays
            // 2.
            _person.moveAbility.UsesRemaining = Mathf.Max(1, _person.moveAbility.UsesRemaining);
        }

        if (storm)
        {
            // Storm hits only the object standing on the grenade's own grid position, for 2 damage
            // and no knockback.
            if (victim.gridPosition == gridPosition)
            {
                if (!friendlies.Contains(victim))
                {
                    victim.TakeDamageAndKnockback(2, 0, victim.gridPosition, owner, false);
                    Managers.Sound.PlaySound(stormSound, victim.transform.position, SoundType.Gameplay);
                }
            }
        }
    }
}
