/*
 * A value type naming a music track by category and name, compared field by field with ordinal
 * string equality so equal pairs match as dictionary keys or against None.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Wizards.Music
{
    [System.Serializable]
    public struct MusicTrackName : System.IEquatable<MusicTrackName>
    {
        public static MusicTrackName None = new MusicTrackName("", "");

        public MusicTrackName(string _category, string _name)
        {
            category = _category;
            name = _name;
        }

        public string category;
        public string name;

        public override bool Equals(object obj)
        {
            if (obj is MusicTrackName)
            {
                MusicTrackName a = (MusicTrackName) obj;
                return Equals(a);
            }

            return false;
        }

        public bool Equals(MusicTrackName other)
        {
            return category == other.category &&
                name == other.name;
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiplications wrap instead of throwing; a null string hashes as
            // 0, so null and empty fields hash differently.
            return unchecked((((1365239551 * -1521134295 + EqualityComparer<string>.Default.GetHashCode(category)) * -1521134295) + EqualityComparer<string>.Default.GetHashCode(name)));
        }

        public static bool operator ==(MusicTrackName a, MusicTrackName b)
        {
            return a.Equals(b);
        }
        public static bool operator !=(MusicTrackName a, MusicTrackName b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return string.IsNullOrWhiteSpace(category) ? "<none>-" + name : category + "-" + name;
        }
    }
}
