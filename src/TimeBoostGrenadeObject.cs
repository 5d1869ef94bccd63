/*
 * Grenade subclass whose explosion adds its damage value to the action points of the owner's
 * friendlies instead of hurting them. It unlocks the ACH_TIME_BOMB Steam achievement when one
 * explosion boosts three or more of them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wizards;
using Wizards.People;
using Wizards.Interactive;

public class TimeBoostGrenadeObject : Grenade
{
    public GameObject boostEffect;
    IEnumerable<Person> friendlies = Enumerable.Empty<Person>();
    int boostedCount;

    public override void Configure(int _damage, int _knockback, string _description, bool _instant, int _range, Person _owner, bool _overwatch = false, Condition _condition = null)
    {
        base.Configure(_damage, _knockback, _description, _instant, _range, _owner, _overwatch, _condition);
        // The friendly list is taken from the owner at configure time.
        friendlies = _owner.GetFriendlyTargetsList();
    }

    public override void Explode()
    {
        // Reset before each explosion so the count covers only the AffectObject calls made during
        // this one.
        boostedCount = 0;
        base.Explode();
        if (boostedCount >= 3)
        {
            Managers.Steam.SetAchievement("ACH_TIME_BOMB");
        }
    }

    protected override void AffectObject(ActiveObject victim)
    {
        var p = victim as Person;
        // Non-persons, non-friendlies and the owner are skipped.
        if (p != null && friendlies.Contains(p) && p != owner) //apply boost to friendly...not self
        {
            p.actionPointsRemaining += damage;
            Dev.InstantiateOrPool(boostEffect, p.transform.position, Quaternion.identity);
            boostedCount++;
        }
    }
}
