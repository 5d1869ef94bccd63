/*
 * Holds the perks applied to one person, plus the set of their runtime types for fast HasPerk<T>
 * checks. Saving writes each perk's save name; loading clears both sets and hands each resolved,
 * enabled perk to its AddPerkToWizard with the owner instead of adding it here. Nothing removes a
 * single perk; only LoadData empties the sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Wizards.People;
using Wizards.SaveSystem;

namespace Wizards.Perks
{
    public class PerkSet : ISaveableComponent
    {
        private readonly Person owner;
        private readonly HashSet<CharacterPerk> perks;
        private readonly HashSet<Type> perkTypes;

        public PerkSet(Person _owner)
        {
            this.owner = _owner;
            this.perks = new HashSet<CharacterPerk>();
            this.perkTypes = new HashSet<Type>();
        }

        public void AddPerk(CharacterPerk perk)
        {
            perks.Add(perk);

            // Stores the exact runtime type, so HasPerk<T> does not match subclasses of T.
            perkTypes.Add(perk.GetType());
        }

        public bool HasPerk(CharacterPerk perk)
        {
            return perks.Contains(perk);
        }

        /// <summary>
        /// Linear search by save name rather than by asset reference.
        /// </summary>
        public bool HasSpecialPerk(string saveName)
        {
            return perks.FirstOrDefault(thisPerk => thisPerk.SaveName == saveName) != null;
        }

        public bool HasPerk<T>() where T : CharacterPerk
        {
            return perkTypes.Contains(typeof(T));
        }

        public override string ToString()
        {
            return Dev.ConvertObjectForLogging(perks).ToString();
        }

        /// <summary>
        /// Counts this person's ability perks for _ab, skipping any marked
        /// DoesNotIncreaseAbilityLevel.
        /// </summary>
        public int NumberOfPerksForAbility(AbilitySO _ab)
        {
            int count = 0;
            foreach (var p in this.perks)
            {
                var abilityPerk = p as IAbilityPerk;
                if (abilityPerk != null && abilityPerk.ApplicableAbility == _ab && !abilityPerk.DoesNotIncreaseAbilityLevel)
                {
                    count++;
                }
            }
            return count;
        }

        public void SaveData(IDataBlockRecorder _writer)
        {
            // An empty set writes nothing, not even the comment line.
            if (perks.Count > 0)
            {
                _writer.WriteComment("PerkSet");
                foreach (CharacterPerk perk in perks)
                {
                    _writer.WriteListData("perk", perk.SaveName);
                }
            }
        }

        public void LoadData(DataBlock _data)
        {
            perks.Clear();
            perkTypes.Clear();
            if (_data.ContainsKey("perk"))
            {
                DataList perkNames = _data.FindList("perk");
                foreach (string perkName in perkNames)
                {
                    CharacterPerk perk = Managers.Perks.GetByName(perkName);
                    if (perk != null)
                    {
                        // Disabled perks are skipped without logging; names with no matching perk
                        // are logged as errors.
                        if (!perk.disabled)
                        {
                            perk.AddPerkToWizard(owner);
                        }
                    }
                    else
                    {
                        Dev.LogError("Perks", "No perk found with name:", perkName);
                    }
                }
            }
        }

        public void FinishLoadingData() { }
    }
}
