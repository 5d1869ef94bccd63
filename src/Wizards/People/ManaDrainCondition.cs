/*
 * An instantaneous condition that sets the owner's mana to zero on its first update and then
 * removes itself. It keeps the base class's save name.
 */
using UnityEngine;

namespace Wizards.People
{
    [CreateAssetMenu(menuName = "Conditions/ManaDrainCondition")]
    public class ManaDrainCondition : InstantaneousCondition
    {
        protected override string GetSaveName()
        {
            return base.GetSaveName();
        }

        // INSTANTANEOUS CONDITION
        protected override void ApplyEffect()
        {
            owner.mana = 0;
        }
    }
}
