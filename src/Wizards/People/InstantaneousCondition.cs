/*
 * Base for conditions that apply their effect on their first Update and then remove themselves.
 */
using UnityEngine;

namespace Wizards.People
{
    public abstract class InstantaneousCondition : Condition, UpdateableCondition
    {
        protected abstract void ApplyEffect();
        
        public void Update()
        {
            ApplyEffect();
            Remove();
        }
    }
}
