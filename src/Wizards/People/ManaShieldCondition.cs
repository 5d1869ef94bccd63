/*
 * While it has an owner, it listens for the WizardSpentMana message, and each time that message
 * fires it raises the owner's maximum and current health by healthBoost, with a sound, an effect
 * and a brief health display. The subscription is made in Update and dropped when the owner is
 * gone, when the condition is cleared, or when it is destroyed. The listening flag stops it from
 * subscribing twice or unsubscribing without a subscription.
 */
using UnityEngine;

namespace Wizards.People
{
    [CreateAssetMenu(menuName = "Conditions/ManaShieldCondition")]
    public class ManaShieldCondition : Condition, UpdateableCondition
    {
        private bool listening;
        public int healthBoost = 0;

        public ManaShieldCondition()
        {
            listening = false;
        }

      
        public void OnDestroy()
        {
            if (listening)
            {
                Managers.Message.StopListening<AbilitySO>("WizardSpentMana", OnWizardMana);
                listening = false;
            }
        }
       

        public void Update()
        {
            // Because it subscribes here rather than in OnAdd, no boost can happen until the
            // owning set's Update has run once.
            if (!listening && owner != null)
            {
                Managers.Message.StartListening<AbilitySO>("WizardSpentMana", OnWizardMana);
                listening = true;
            }
            else if (listening && owner == null)
            {
                Managers.Message.StopListening<AbilitySO>("WizardSpentMana", OnWizardMana);
                listening = false;
            }
        }

        public override void OnCleared(bool _onDestroy = false)
        {
            base.OnCleared(_onDestroy);
            if (listening)
            {
                Managers.Message.StopListening<AbilitySO>("WizardSpentMana", OnWizardMana);
                listening = false;
            }
        }

        private void OnWizardMana(AbilitySO _ability)
        {
            // A dead or missing owner gets no boost; e.g. with healthBoost 2, 5 of 8 health
            // becomes 7 of 10.
            if (owner != null && owner.Alive())
            {
                owner.maxHealth += healthBoost;
                owner.currentHealth += healthBoost;
                Managers.Sound.PlaySound(Managers.Sound.manaGainSound, SoundType.Gameplay);
                Dev.InstantiateOrPool(Managers.Effects.manaGainEffect, owner.transform);
                owner.myHealthUI.forcedOnForSeconds = 2f;
                Dev.Log("ManaBoost", owner.displayName, "gained health, health now",
                    owner.currentHealth, "of", owner.maxHealth);
            }
        }
    }
}
