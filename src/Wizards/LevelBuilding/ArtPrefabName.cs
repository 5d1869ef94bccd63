/*
 * Value key that pairs a tileset name with a prefab name. It is parsed from and printed as
 * "tileset/prefab", and compares by both strings, so equal pairs act as the same dictionary key.
 * ArtManager.GetArtPrefab uses the tileset part to pick the tileset and the prefab part to index
 * into it.
 */
using UnityEngine;

namespace Wizards.LevelBuilding
{
    /// <summary>
    /// Holds an aritsttile name, required because to index into the tileset map we need a readonly dictionary key (cannot hash
    /// into a string) and the tileset rather than just the artile name, to prevent name collisions for configuration purposes
    /// </summary>
    public struct ArtPrefabName
    {
        static public ArtPrefabName none = new ArtPrefabName("", "");
        static public ArtPrefabName dummy = new ArtPrefabName("child", "child");

        public string tileset;
        public string prefabName;

        static public ArtPrefabName FromString(string _input)
        {
            if (string.IsNullOrEmpty(_input))
            {
                return none;
            }

            // "Garden/Bench" splits into two fields and becomes a name; "Bench" gives one field
            // and "a/b/c" gives three, and both fall through to the error log and none.
            string[] doubleField = _input.Split('/');

            if (doubleField.Length == 2)
            {
                return new ArtPrefabName(doubleField[0], doubleField[1]);
            }

            Debug.LogErrorFormat("Cannot create ArtPrefabName from string: '{0}'", _input);
            return none;
        }

        public ArtPrefabName(string _tileset, string _prefabName)
        {
            tileset = _tileset;
            prefabName = _prefabName;
        }

        public override bool Equals(object obj)
        {
            if (obj is ArtPrefabName)
            {
                var name = (ArtPrefabName)obj;
                // Both strings are compared by value, so two separately built names with the same
                // fields are equal.
                return tileset == name.tileset && prefabName == name.prefabName;
            }
            return false;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = 50475103;
                // Each field is folded in with the same multiplier so equal names always hash
                // equally; unchecked lets the multiplication wrap instead of throwing on overflow.
                hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(tileset);
                hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(prefabName);
                return hashCode;
            }
        }

        public override string ToString()
        {
            // A name missing either part prints as an empty string rather than a half path;
            // otherwise the output parses back through FromString as long as neither part contains
            // a slash.
            return string.IsNullOrEmpty(tileset) || string.IsNullOrEmpty(prefabName) ? "" : tileset + "/" + prefabName;
        }

        public static bool operator == (ArtPrefabName a, ArtPrefabName b)
        {
            // Both operators defer to Equals, so == and Equals always agree.
            return a.Equals(b);
        }

        public static bool operator != (ArtPrefabName a, ArtPrefabName b)
        {
            return !a.Equals(b);
        }
    }
}
