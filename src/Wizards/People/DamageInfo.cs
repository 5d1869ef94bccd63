/*
 * Holds one damage event (victim, attacker and amount) in readonly fields that only the
 * constructor sets.
 */
namespace Wizards.People
{
    public class DamageInfo
    {
        public readonly Person victim;
        public readonly Person attacker;
        public readonly int damage;

        public DamageInfo(Person _victim, Person _attacker, int _damage)
        {
            victim = _victim;
            attacker = _attacker;
            damage = _damage;
        }
    }
}
