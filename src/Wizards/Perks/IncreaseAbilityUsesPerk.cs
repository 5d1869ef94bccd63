/*
 * Purchasable ability perk that raises maxUses on the user's ability instance matching
 * applicableAbility by usesIncrease.
 */
using UnityEngine;
using Wizards;
using Wizards.People;

namespace Wizards.Perks {
    [CreateAssetMenu(menuName = "Perks/IncreaseAbilityUsesPerk")]
    public class IncreaseAbilityUsesPerk : PurchasableAbilityPerk {
        public string saveName;
        public CharacterNames applicableCharacter;
        public AbilitySO applicableAbility;
        public int usesIncrease;

        public override string SaveName { get => this.saveName; }
        public override AbilitySO ApplicableAbility => applicableAbility;
        public override CharacterNames ApplicableCharacter => applicableCharacter;

        protected override void ApplyPerk(AbilitySO _abilityInstance) {
            // Abilities with maxUses below 1 are left as they are and an error is logged. For
            // example, maxUses 3 with usesIncrease 2 becomes 5, but maxUses 0 stays 0.
            if (_abilityInstance.maxUses < 1) {
                Dev.LogError(this, "Trying to increase uses on an ability that has", _abilityInstance.maxUses, "uses", applicableAbility);
                return;
            }
            _abilityInstance.maxUses += usesIncrease;
        }
    }
}
