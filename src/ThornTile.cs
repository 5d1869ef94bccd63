/*
 * Tile that runs only UpdateRecentVictim each frame and damages only enemies, logging an
 * impalement. recentVictim stops it striking its most recent victim again.
 */
using Wizards;
using Wizards.People;
using UnityEngine;

public class ThornTile : MildfireTile
{
    protected override void Update()
    {
        UpdateRecentVictim();
    }

    public override void AffectPerson(Person victim)
    {
        if (victim != recentVictim && victim.allegiance == Allegiance.Enemies)
        {
            Managers.Events.Log(victim.displayName, "was impaled by a thorn");
            victim.TakeDamageAndKnockback(damage, 0, gridPosition, null, true);
            recentVictim = victim;
        }
    }
}
