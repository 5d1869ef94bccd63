/*
 * Asset of settings read during mission generation: level count, template folder, background
 * scene, tilesets, fill chances and enemy allocation. GetMetricName turns a recipe name into a
 * metric key, prefixed with its gameplay stage index when there is one.
 */
using System.Collections.Generic;
using UnityEngine;
using Wizards.People;
using Wizards.Stages;

namespace Wizards.LevelBuilding
{
    [CreateAssetMenu]
    public class MissionRecipe : ScriptableObject
    {
        /// <summary>
        /// Also the denominator of MissionGenerator.Progress, together with a factor of 2.
        /// </summary>
        public int levelCount;
        public string templateName;
        public SceneReference background;
        public List<Tileset> tilesets;

        [Header("Level Fill Chances")]
        public float doubleCover;
        public float singleCover;
        public float windows;
        public float intel;

        /// <summary>
        /// The Chance fields and greenZoneObjective are each rolled once per generated level in
        /// MissionGenerator.GenerateLevel.
        /// </summary>
        [Space]
        public float enemyDoorsChance;
        public float enemyDoorsFill;

        [Space]
        public float explosivesChance;
        public float explosivesFill;

        [Space]
        public float greenZoneObjective;

        [Header("Enemy Allocation")]
        public List<Enemy> enemyPrefabsAllowed;
        public float enemyBudgetPerFloorTile;

        private MissionRecipe()
        {
        }

        public static string GetMetricName(string _recipeName)
        {
            // The name is lowercased first, before it is prefixed and normalized.
            var notNormalizedName = _recipeName.ToLowerInvariant(); // the name of the recipe asset
            var levelIndex = -1;
            var stage = Managers.Stage.stageList.FindStageByRecipeName(_recipeName);
            if (stage != null)
            {
                levelIndex = Managers.Stage.stageList.FindGameplayStageIndex(stage);
            }

            // The prefix is added only for an index above 0. A recipe with no stage keeps -1, and
            // index 0 also gets no prefix. Example: "Forest A" at index 3 becomes "3_forest a"
            // before normalizing.
            if (levelIndex > 0)
            {
                notNormalizedName = $"{levelIndex}_{notNormalizedName}";
            }

            var metricName = Dev.NormalizeStringNoWhitespace(notNormalizedName, true);

            return metricName;
        }
    }
}
