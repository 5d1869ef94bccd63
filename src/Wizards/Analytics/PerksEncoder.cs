using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wizards.Perks;

namespace Wizards.Analytics
{
    /// <summary>
    /// Packs perk lists and the player's perk state into Base64, one byte code per perk.
    /// </summary>
    [CreateAssetMenu(menuName = "Analytics/Perks Encoder")]
    public class PerksEncoder : StringEncoder, Dev.IAutoRefresh
    {
        /// <summary>
        /// Written as the second byte of each perk pair, so the member order must stay the same.
        /// </summary>
        public enum PerkState { unavailable, available, acquired }

        public string EncodePerkList(IEnumerable<CharacterPerk> _perks)
        {
            List<byte> result = new List<byte>();
            foreach (var perk in _perks)
            {
                try
                {
                    result.Add((byte)Encode(perk.SaveName));
                }
                catch (KeyNotFoundException ex)
                {
                    Dev.LogError("PerksEncoder", ex.Message);
                }
            }
            return Convert.ToBase64String(result.ToArray());
        }

        /// <summary>
        /// Two bytes per perk: its code and whether it is acquired, available or neither.
        /// </summary>
        public string EncodePerkState()
        {
            List<byte> result = new List<byte>();
            foreach (var perk in Managers.Perks.AllPerks)
            {
                try
                {
                    byte code = (byte)Encode(perk.SaveName);
                    var state = PerkState.unavailable;
                    if (Managers.Perks.IsAcquired(perk))
                    {
                        state = PerkState.acquired;
                    }
                    else if (perk.IsPurchasable() && perk.PrereqsAndAbilityUnlocked())
                    {
                        state = PerkState.available;
                    }
                    result.Add(code);
                    result.Add((byte)state);
                }
                catch (KeyNotFoundException ex)
                {
                    Dev.LogError("PerksEncoder", ex.Message);
                }
            }
            return Convert.ToBase64String(result.ToArray());
        }

        /// <summary>
        /// Reads back a list made by EncodePerkList.
        /// </summary>
        public List<string> DecodePerkData(string _encoded)
        {
            return Convert.FromBase64String(_encoded).Select(b => DecodeSafe(b)).ToList();
        }

        public bool AutoRefresh()
        {
            var perkNames = from _perk in Dev.FindAssets<CharacterPerk>(null)
                            select _perk.SaveName into _name
                            orderby _name
                            select _name;

            return perkNames.Any() && AddRange(perkNames);
        }
    }
}
