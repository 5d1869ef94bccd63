/*
 * Person-level perk that can be bought: each costs 1, and its prerequisites are the perks listed
 * on the asset.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Wizards.Perks {
    public abstract class PurchasableCharacterPerk : CharacterPerk, PurchasablePerk {
        public int PurchaseCost { get => 1; }
        public List<CharacterPerk> prerequisites;
        public IEnumerable<CharacterPerk> Prerequisites { get => prerequisites; }
    }
}
