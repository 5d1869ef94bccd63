/*
 * Purchasable perk asset, made from the Create menu, that adds armourIncrease to a person's
 * currentArmour when applied; saveName and applicableCharacter are set per asset.
 */
using UnityEngine;
using Wizards.People;

namespace Wizards.Perks {
    [CreateAssetMenu(menuName = "Perks/Armour Boost Perk")]
    public class ArmourBoostPerk : PurchasableCharacterPerk {
        [Header("Armour Boost Perk")]
        public string saveName;
        public CharacterNames applicableCharacter;
        public int armourIncrease = 1;

        public override string SaveName { get => this.saveName; }
        public override CharacterNames ApplicableCharacter => applicableCharacter;

        protected override void ApplyPerk(Person _user) {
            _user.currentArmour += armourIncrease;
        }
    }
}
