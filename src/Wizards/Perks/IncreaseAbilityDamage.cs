/*
 * Purchasable ability perk that adds damageIncrease to the damage of the user's ability instance
 * matching applicableAbility. AbilityPerk finds that instance in the person's list, so this class
 * only edits what it is handed; the zero default leaves damage unchanged.
 */
using UnityEngine;
using Wizards;
using Wizards.People;

namespace Wizards.Perks {
    [CreateAssetMenu(menuName = "Perks/Increase Ability Damage")]
    public class IncreaseAbilityDamage : PurchasableAbilityPerk {
        [Header("Increase Ability Damage")]
        public string saveName;
        public CharacterNames applicableCharacter;
        public AbilitySO applicableAbility;
        public int damageIncrease;

        public override string SaveName { get => this.saveName; }
        public override AbilitySO ApplicableAbility => applicableAbility;
        public override CharacterNames ApplicableCharacter => applicableCharacter;

        protected override void ApplyPerk(AbilitySO _abilityInstance) {
            _abilityInstance.damage += damageIncrease;
        }
    }
}
