using System.Collections.Generic;
using UnityEngine;

namespace Wizards.LevelBuilding
{
    /// <summary>
    /// ArtManager manages the tilesets and assigns garden tiles with a building tile equivelant
    /// </summary>
    public class ArtManager : MonoBehaviour
    {
        public Tileset buildingTileset;
        public Tileset[] levelTilesets;
        private Dictionary<string, Tileset> tilesetMap;

        public Tileset defaultTileset {get; private set;}

        /// <summary>
        /// Need to awake for object reference AND for testing the build as it uses Awake through tests.
        /// </summary>
        private void Awake()
        {
            tilesetMap = new Dictionary<string, Tileset>();
            // The building tileset is added first, so a level tileset sharing its name is rejected
            // as a duplicate below.
            tilesetMap.Add(buildingTileset.name, buildingTileset);

            foreach (Tileset l in levelTilesets)
            {
                // Duplicates are logged and skipped rather than thrown, so the first tileset with
                // a given name wins and later ones are never reachable by name.
                if (tilesetMap.ContainsKey(l.name))
                {
                    Debug.LogErrorFormat("Duplicate tileset name: {0}, cannot add tileset to ArtManager", l.name);
                    continue;
                }

                tilesetMap.Add(l.name, l);

                //create default tileset from first level tileset
                if (defaultTileset == null)
                {
                    defaultTileset = l;
                }
            }
        }

        /// <summary>
        /// Assign the art prefabs for the tileset
        /// </summary>
        /// <param name="_tilesetName">string name of tileset to retrieve from the dictionary</param>
        /// <param name="_overrideExisting">should the assignment override existing prefabs</param>
        /// <param name="_prohibitedTags">_prohibitedTags HashSet of tags tiles cannot have to be placed in this level</param>
        public void AssignArtPrefabs(string _tilesetName, bool _overrideExisting, HashSet<string> _prohibitedTags)
        {
            // This name is redirected to the first level tileset before lookup, so it resolves
            // even though no tileset need carry it; this throws if levelTilesets is empty.
            if (_tilesetName == "HackChapelTileset")
            {
                _tilesetName = levelTilesets[0].name;
            }

            // The Before and After messages are sent even when the name is not found, so listeners
            // always see a matched pair.
            Managers.Message.SendMessage("BeforeArtFinisher", null);
            if (tilesetMap.ContainsKey(_tilesetName))
            {
                AssignArtPrefabs(tilesetMap[_tilesetName], _overrideExisting, _prohibitedTags);
            }
            else
            {
                Debug.LogErrorFormat("ArtManager.AssignArtPrefabs: not tileset for name: {0}", _tilesetName);
            }
            Managers.Message.SendMessage("AfterArtFinisher", null);
        }

        /// <summary>
        /// Assign the art prefabs for the given tileset
        /// </summary>
        /// <param name="_tileset">Tileset Target tileset for assignment</param>
        /// <param name="_overrideExisting">should the assignment override existing prefabs</param>
        /// <param name="_prohibitedTags">_prohibitedTags HashSet of tags tiles cannot have to be placed in this level</param>
        public void AssignArtPrefabs(Tileset _tileset, bool _overrideExisting, HashSet<string> _prohibitedTags)
        {
            ArtFinisher finisher = new ArtFinisher(_tileset, buildingTileset);
            // Level tilesets are finished with the building tileset as a second source, while
            // building finishing passes null and always overrides existing prefabs.
            finisher.AssignArtPrefabs(_overrideExisting, true, false, _prohibitedTags);
        }

        public void AssignBuildingArtPrefabs()
        {
            ArtFinisher finisher = new ArtFinisher(buildingTileset, null);
            finisher.AssignArtPrefabs(true, false, true, null);
        }

        /// <summary>
        /// Retrieve ArtTile for _name's tileset and prefabName
        /// </summary>
        /// <param name="_name">ArtPrefabName prefab name</param>
        /// <returns>ArtTile for prefab, returns null and prints log error if no tileset found</returns>
        public ArtTile GetArtPrefab(ArtPrefabName _name)
        {
            // Only the tileset lookup is guarded here; a missing prefab name inside a found
            // tileset is left to the Tileset indexer.
            if (tilesetMap.ContainsKey(_name.tileset))
                return tilesetMap[_name.tileset][_name.prefabName];

            Debug.LogErrorFormat("ArtManager.GetArtPrefab: No tileset found for prefab: {0}", _name);
            return null;
        }

    }
}
