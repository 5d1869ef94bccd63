/*
 * Holds per-character settings for how perk XP requirements grow and how many perks stay locked,
 * plus an XP-per-stage value. GenerateExperienceStageData builds an ExperienceStageData from this
 * asset, parsing the stage list before the perk list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using Wizards.Perks;
using Wizards.Stages;

namespace Wizards.People
{
    [CreateAssetMenu(menuName = "Management/Experience Data SO")]
    public class ExperienceDataSO : ScriptableObject
    {
        [Serializable]
        public struct CharacterPerkConfig
        {
            public CharacterNames character;
            [FormerlySerializedAs("curve"), Tooltip("Determines how XP required for an additional perk grows. Should curve upward.")] public AnimationCurve xpPerkCurve;
            [Tooltip("How many perks will remain locked at the end of the campaign.")] public int perksRemainingAtEnd;
        }

        public int experiencePerStage;
        public List<CharacterPerkConfig> configs;


        public ExperienceStageData GenerateExperienceStageData(StageListSO _stageList, PerkListSO _perkList)
        {
            ExperienceStageData result = new ExperienceStageData(this);
            result.ParseStageList(_stageList);
            result.ParsePerksList(_perkList);
            return result;
        }

        public bool CharacterHasData(CharacterNames _character)
        {
            // Call this before GetConfigForCharacter to tell a real entry apart from the default
            // value.
            return this.configs.Any((CharacterPerkConfig c) => c.character == _character);
        }

        /// <summary>
        /// Returns the first matching entry. A character with no entry gets a default struct with a
        /// null curve and zero perks remaining.
        /// </summary>
        public CharacterPerkConfig GetConfigForCharacter(CharacterNames _character)
        {
            foreach (CharacterPerkConfig config in this.configs)
            {
                if (config.character == _character)
                {
                    return config;
                }
            }
            return default(CharacterPerkConfig);
        }
    }
}
