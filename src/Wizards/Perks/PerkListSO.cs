/*
 * Asset holding a plain list of perks, created from the Management menu.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Wizards.Perks {
    [CreateAssetMenu(menuName = "Management/Perk List")]
    public class PerkListSO : ScriptableObject {
        public List<CharacterPerk> perks;
    }
}
