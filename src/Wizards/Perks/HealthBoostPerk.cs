/*
 * Purchasable perk asset that adds healthIncrease (default 1) to a person's maxHealth when
 * applied; saveName and applicableCharacter are set per asset in the inspector.
 */
using UnityEngine;
using Wizards.People;

namespace Wizards.Perks {
    [CreateAssetMenu(menuName = "Perks/Health Boost Perk")]
    public class HealthBoostPerk : PurchasableCharacterPerk {
        [Header("Health Boost Perk")]
        public string saveName;
        public CharacterNames applicableCharacter;

        public int healthIncrease = 1;

        public override string SaveName { get => this.saveName; }
        public override CharacterNames ApplicableCharacter => applicableCharacter;

        protected override void ApplyPerk(Person _user) {
            _user.maxHealth += healthIncrease;
        }
    }
}
