/*
 * Defines a perk asset, placed under the Perks create menu, that counts as a progress perk and
 * gives a person the ability from its abilityMaster asset. Its save name and character come from
 * its own serialized fields.
 */
using System;
using System.Linq;
using UnityEngine;
using Wizards.People;

namespace Wizards.Perks
{
    [CreateAssetMenu(menuName = "Perks/Progress Add Ability Perk")]
    public class ProgressAddAbilityPerk : CharacterPerk, ProgressPerk
    {
        [Header("Progress Add Ability Perk")]
        public string saveName;
        public CharacterNames applicableCharacter;
        public AbilitySO abilityMaster;
        [TextArea]
        public string acquireMessage;

        public override string SaveName => saveName;
        public override CharacterNames ApplicableCharacter => applicableCharacter;

        public string AcquireMessage => acquireMessage;

        /// <summary>
        /// The contains check on the person's ability list means applying the perk twice adds the
        /// ability only once; the repeat is logged as a warning.
        /// </summary>
        protected override void ApplyPerk(Person _user)
        {
            if (!_user.abilityInstanceList.Contains(abilityMaster))
            {
                _user.AddAbilityFromMasterAsset(abilityMaster);
            }
            else
            {
                Dev.LogWarning("Perks", "Duplicate ability added:", abilityMaster.AbilityClassName, "to" , applicableCharacter);
            }
        }
    }
}
