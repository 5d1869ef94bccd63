/*
 * Asset that holds a list of art tiles and builds lookups from it. The lookups are a name map
 * behind the indexer, per-type lists for single- or multi-cell placement, a set of special tiles,
 * the union of tile tags and a first-match fallback per type. Every lookup except the name map is
 * rebuilt from tiles on each call; the name map is built on first indexer use and kept. Multi-cell
 * cover tiles spanning exactly two cells also feed a DoubleCover entry in the single-cell map.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Wizards.LevelBuilding
{
    [CreateAssetMenu]
    public class Tileset : ScriptableObject
    {
        public List<ArtTile> tiles;
        public string assetPath;
        public bool onlyForDevelopers;
        public bool singleWallsNeedCorners;

        [Header("Placement Settings")]
        public bool corridorIsExterior;

        /// <summary>
        /// Cached after the first indexer call and not rebuilt afterwards.
        /// </summary>
        private Dictionary<string, ArtTile> tileMap;

        public ArtTile this[string _prefabName]
        {
            get
            {
                if(tileMap == null)
                {
                    CreateTileMap();
                }

                if(tileMap.ContainsKey(_prefabName))
                {
                    return tileMap[_prefabName];
                }
                else
                {
                    // A missing name is logged and yields null, so callers must handle null.
                    Debug.LogErrorFormat("No tile with prefabName \"{0}\" in tileset: {1}", _prefabName, name);
                    return null;
                }
            }
        }

        public IEnumerable<string> GetTags()
        {
            HashSet<string> tags = new HashSet<string>();
            foreach(ArtTile t in tiles)
            {
                // Tags shared by several tiles appear once in the result.
                tags.UnionWith(t.tags);
            }
            return tags;
        }

        private void CreateTileMap()
        {
            tileMap = new Dictionary<string, ArtTile>();
            foreach(ArtTile tile in tiles)
            {
                // For duplicate prefab names, the first tile in list order is kept and later ones
                // are only logged.
                if(tileMap.ContainsKey(tile.prefabName))
                {
                    Debug.LogErrorFormat("Duplicate tile name \"{0}\" in tileset: {1}", tile.prefabName, name);
                }
                else
                {
                    tileMap.Add(tile.prefabName, tile);
                }
            }
        }

        public ArtTile GetFallbackTile(TileType _type)
        {
            foreach(ArtTile tile in tiles)
            {
                // Returns the first single-cell tile of that type in list order, or null if there
                // is none.
                if(!tile.IsMultiTile && tile.type == _type)
                {
                    return tile;
                }
            }
            return null;
        }

        public Dictionary<TileType, List<ArtTile>> CreateArtMap(bool _multiTile)
        {
            Dictionary<TileType, List<ArtTile>> artMap = new Dictionary<TileType, List<ArtTile>>();
            foreach(ArtTile tile in tiles)
            {
                if(tile.IsMultiTile == _multiTile)
                {
                    if(!artMap.ContainsKey(tile.type))
                    {
                        artMap.Add(tile.type, new List<ArtTile>());
                    }
                    artMap[tile.type].Add(tile);
                }
                else if(tile.type == TileType.Cover && tile.IsMultiTile && !_multiTile) // Double covers
                {
                    // Example: a 2 by 1 cover goes to DoubleCover in the single-cell map, while a
                    // 2 by 2 cover is left out of that map.
                    if((tile.xSize == 1 && tile.zSize == 2) || (tile.xSize == 2 && tile.zSize == 1))
                    {
                        if(!artMap.ContainsKey(TileType.DoubleCover))
                        {
                            artMap.Add(TileType.DoubleCover, new List<ArtTile>());
                        }
                        artMap[TileType.DoubleCover].Add(tile);
                    }
                }
            }

            // Special case for low windows:
            if(!_multiTile && !artMap.ContainsKey(TileType.LowWindow))
            {
                // Copied into a new list so the two entries can change independently; this lookup
                // needs a single-cell Window entry to exist.
                artMap.Add(TileType.LowWindow, new List<ArtTile>(artMap[TileType.Window]));
            }

            return artMap;
        }

        public HashSet<ArtPrefabName> CreateSpecialSet(bool _multiTile)
        {
            HashSet<ArtPrefabName> specials = new HashSet<ArtPrefabName>();

            foreach(ArtTile tile in tiles)
            {
                if(tile.IsSpecial && tile.IsMultiTile == _multiTile)
                {
                    // Each entry pairs this asset's name with the tile's prefab name.
                    specials.Add(new ArtPrefabName(name, tile.prefabName));
                }
            }

            return specials;
        }
    }
}
