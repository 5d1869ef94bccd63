/*
 * Maps ability names to one-byte codes through the inherited Encode and DecodeSafe, and packs them
 * into Base64 strings either as a plain list or as per-ability stats. EncodeAbilityStats finalizes
 * the level's ability stats, then CreateByteArray writes three bytes per ability: code, uses and
 * turns available. DecodeAbilityStats reads those triples back into a dictionary, and AutoRefresh
 * fills the name table from every AbilitySO asset's class name.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Wizards.Analytics
{
    [CreateAssetMenu(menuName = "Analytics/Ability Encoder")]
    public class AbilityEncoder : StringEncoder, Dev.IAutoRefresh
    {
        private byte[] CreateByteArray()
        {
            // Sized for three bytes per tracked ability; the codes come from the shared analytics
            // encoder rather than from this instance.
            byte[] result = new byte[Managers.Level.abilityStats.useCounts.Count * 3];
            int index = 0;

            foreach (var kvp in Managers.Level.abilityStats.useCounts)
            {
                try
                {
                    byte code = (byte)Managers.Analytics.abilityEncoder.Encode(kvp.Key);
                    result[index++] = code;
                    result[index++] = (byte)kvp.Value.uses;
                    result[index++] = (byte)kvp.Value.turnsAvailable;
                }
                catch (KeyNotFoundException ex)
                {
                    Dev.LogError("AbilityEncoder", ex.Message);
                }
            }
            // Trims the slots left by skipped abilities: with 4 abilities and one unknown name, 12
            // bytes are allocated and index stops at 9.
            Array.Resize(ref result, index);
            return result;
        }

        public string EncodeAbilityList(IEnumerable<string> _abilityNames)
        {
            // One slot per input name, so the output length always matches the input count.
            byte[] result = new byte[_abilityNames.Count()];
            int index = 0;
            foreach (var kvp in _abilityNames)
            {
                try
                {
                    // The index advances before Encode runs, so a name whose lookup throws is
                    // logged and its slot keeps its default value.
                    result[index++] = (byte)Encode(kvp);
                }
                catch (KeyNotFoundException ex)
                {
                    Dev.LogError("PerksEncoder", ex.Message);
                }
            }
            return Convert.ToBase64String(result);
        }

        public List<string> DecodeAbilityList(string _encoded)
        {
            List<string> result = new List<string>();
            byte[] abilityBytes = Convert.FromBase64String(_encoded);

            foreach (byte b in abilityBytes)
            {
                result.Add(DecodeSafe(b));
            }

            return result;
        }

        public string EncodeAbilityStats()
        {
            Managers.Level.abilityStats.FinalizeStats();
            return Convert.ToBase64String(CreateByteArray());
        }

        public Dictionary<string, AbilityStats.AbilityData> DecodeAbilityStats(string _value)
        {
            Dictionary<string, AbilityStats.AbilityData> result = new Dictionary<string, AbilityStats.AbilityData>();
            byte[] abilityBytes = Convert.FromBase64String(_value);

            // Expects the three-byte layout written by EncodeAbilityStats; Add throws if two
            // triples decode to the same name.
            for (int i = 0; i < abilityBytes.Length; i += 3)
            {
                string decoded = DecodeSafe(abilityBytes[i]);
                result.Add(decoded, new AbilityStats.AbilityData(abilityBytes[i + 1], abilityBytes[i + 2]));
            }
            return result;
        }

        public bool AutoRefresh()
        {
            var abilityNames = from _ability in Dev.FindAssets<AbilitySO>(null)
                               select _ability.AbilityClassName into _name
                               orderby _name
                               select _name;

            // Returns false without calling AddRange when no AbilitySO assets are found; names are
            // passed in sorted order.
            return abilityNames.Any() && AddRange(abilityNames);
        }

    }
}
