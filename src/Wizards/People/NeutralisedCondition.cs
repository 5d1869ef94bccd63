/*
 * A constant-applied condition that also decides whether an ability is blocked: every spell is
 * blocked, and no other ability is.
 */
using UnityEngine;

namespace Wizards.People
{
    [CreateAssetMenu(menuName = "Conditions/Neutralised Condition")]
    public class NeutralisedCondition : ConstantAppliedCondition
    {
        public static bool BlocksAbility(AbilitySO ability)
        {
            if (ability.isSpell)
            {
                return true;
            }
            return false;
        }
    }
}
