/*
 * Purchasable ability perk that adds knockbackIncrease to the knockback of the user's ability
 * instance matching applicableAbility. AbilityPerk finds that instance in the person's list, so
 * this class only edits what it is handed; the zero default changes nothing.
 */
using UnityEngine;
using Wizards;
using Wizards.People;

namespace Wizards.Perks {
    [CreateAssetMenu(menuName = "Perks/Increase Ability knockback")]
    public class IncreaseAbilityKnockback : PurchasableAbilityPerk {
        [Header("Increase Ability knockback")]
        public string saveName;
        public CharacterNames applicableCharacter;
        public AbilitySO applicableAbility;
        public int knockbackIncrease;

        public override string SaveName { get => this.saveName; }
        public override AbilitySO ApplicableAbility => applicableAbility;
        public override CharacterNames ApplicableCharacter => applicableCharacter;

        protected override void ApplyPerk(AbilitySO _abilityInstance) {
            _abilityInstance.knockback += knockbackIncrease;
        }
    }
}
