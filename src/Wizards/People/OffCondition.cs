/*
 * Makes its owner a NonCombatant while present. Each Update records any other allegiance and
 * replaces it, and clearing the condition puts the recorded allegiance back.
 */
using UnityEngine;

namespace Wizards.People
{
    [CreateAssetMenu(menuName = "Conditions/Off Condition")]
    public class OffCondition : Condition, UpdateableCondition
    {
        private Allegiance restoreAllegiance;

        public void Update()
        {
            // Checking first stops restoreAllegiance from being overwritten with NonCombatant on
            // later updates.
            if (owner.allegiance != Allegiance.NonCombatant)
            {
                Dev.Log("OffCondition", "Changed allegiance from", owner.allegiance, " to NonCombatant");
                restoreAllegiance = owner.allegiance;
                owner.allegiance = Allegiance.NonCombatant;
            }
        }

        public override void OnCleared(bool _onDestroy = false)
        {
            base.OnCleared(_onDestroy);
            
            if (restoreAllegiance != Allegiance.NonCombatant)
            {
                Dev.Log("OffCondition", "Off Condition cleared, restored owner allegiance to:", restoreAllegiance);
                owner.allegiance = restoreAllegiance;
            }
        }
    }
}
