/*
 * The three sides a person can belong to: non-combatants, the wizards and the enemies.
 */
namespace Wizards.People
{
    public enum Allegiance
    {
        NonCombatant,
        Wizards,
        Enemies
    }
}
