/*
 * Holds a serialized list pairing keyboard binding names with prompt sprites. GetSpriteMap turns
 * the list into a lookup, and CreateMappingArray rebuilds the list with one lowercase entry per
 * Input System Key name, carrying over any sprite already assigned to that name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using TMPro;

namespace Wizards.Controls
{
    [CreateAssetMenu]
    public class KeyboardSpriteMap : ScriptableObject
    {
        public KeyMapping[] keySprites;

        [System.Serializable]
        public struct KeyMapping
        {
            public string binding;
            public Sprite sprite;

            public KeyMapping(string _binding, Sprite _sprite = null)
            {
                binding = _binding;
                sprite = _sprite;
            }
        }

        private void CreateMappingArray()
        {
            // Existing sprites are read before keySprites is replaced, so assignments survive a
            // rebuild.
            var usedSprites = GetSpriteMap();
            Array allKeys = Enum.GetValues(typeof(Key));
            var mapping = new List<KeyMapping>();
            HashSet<string> keyNames = new HashSet<string>();
            foreach(Key key in allKeys)
            {
                if(key != Key.None)
                {
                    // Enum members that share a value yield the same name more than once; the set
                    // keeps one entry per name.
                    var name = key.ToString().ToLowerInvariant();
                    if (!keyNames.Contains(name))
                    {
                        var newMapping = new KeyMapping(name);
                        if (usedSprites.ContainsKey(name))
                        {
                            newMapping.sprite = usedSprites[name];
                        }
                        mapping.Add(newMapping);
                        keyNames.Add(name);
                    }
                }
            }

            keySprites = mapping.ToArray();
        }

        public Dictionary<string, Sprite> GetSpriteMap()
        {
            Dictionary<string, Sprite> spriteDict = new Dictionary<string, Sprite>();
            foreach (KeyMapping kv in keySprites)
            {
                // The first entry with a sprite wins and later ones are logged; an entry with no
                // sprite is skipped, so a later duplicate can still supply that binding's sprite
                // without a log.
                if (spriteDict.ContainsKey(kv.binding))
                {
                    Dev.LogError("KeyboardSpriteMap", "Duplicate Key Mapping:", kv.binding);
                }
                else if (kv.sprite != null)
                {
                    spriteDict.Add(kv.binding, kv.sprite);
                }
            }

            return spriteDict;
        }
    }
}
