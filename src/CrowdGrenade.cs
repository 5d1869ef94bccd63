/*
 * A grenade whose blast only gathers targets and spawns an effect on each one. A coroutine then
 * waits `delay` seconds and applies the base effect to the gathered set, skipping
 * Wizard-allegiance people when `intelligent` is set. It reports hits and a damage total by
 * message and may grant an achievement.
 */
using System.Collections;
using System.Collections.Generic;

using Wizards.Interactive;

using Wizards.People;

using UnityEngine;

// when intelligent, this grenade doesn't affect Wizards
public class CrowdGrenade : Grenade
{
    public float delay;
    public GameObject personPFXPrefab;
    public AudioClip delayedExplosionSound;

    HashSet<TargetableObject> targets = new HashSet<TargetableObject>();
    public bool intelligent;
    bool growing;

    public override void Explode()
    {
        // `growing` blocks a second explosion while the delayed routine runs. `exploded` is
        // cleared right after the base blast and set again only when the routine ends, so in
        // between only `growing` guards re-entry.
        if (growing || exploded) return;

        // Targets from any earlier explosion are dropped before the base blast fills the set
        // again.
        targets.Clear();
        base.Explode();
        exploded = false;

        StartCoroutine(DelayedExplodeRoutine());
    }

    IEnumerator DelayedExplodeRoutine()
    {
        growing = true;
        // The acting time covers the wait plus 0.1 s of margin.
        Managers.Turn.UnitIsActingFor(delay + 0.1f);

        yield return new WaitForSeconds(delay);

        int damageCount = 0;

        foreach (var target in targets)
        {
            if (target != null)
            {
                bool doIt = true;
                if (intelligent)
                {
                    Person p = target as Person;
                    if (p != null && p.allegiance == Allegiance.Wizards) doIt = false;
                }

                if (doIt)
                {
                    // This sums the grenade's configured damage once per affected target, not the
                    // damage actually taken: for example, damage 5 over four targets gives 20,
                    // which meets the achievement threshold.
                    damageCount += damage;
                    base.AffectObject(target);
                    Managers.Message.SendMessage("SporeBombHit", target);
                }
            }
        }

        Managers.Message.SendMessage("SporeBombDamage", damageCount.ToString());

        if(damageCount >= 20)
        {
            Managers.Steam.SetAchievement("ACH_SPORE_BOMB");
        }

        PlaySound(delayedExplosionSound);

        exploded = true;

        growing = false;
    }

    protected override void AffectObject(ActiveObject victim)
    {
        // This override only records targets, and the real base effect is applied later by the
        // routine. Being a HashSet, a target caught twice is affected once.
        TargetableObject target = victim as TargetableObject;

        if (target != null)
        {
            Dev.InstantiateOrPool(personPFXPrefab, target.transform.position, Quaternion.identity);
            targets.Add(target);
        }

    }
}
