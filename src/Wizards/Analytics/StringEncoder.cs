using System.Collections.Generic;
using UnityEngine;

namespace Wizards.Analytics
{
    /// <summary>
    /// Maps names to small numbers for compact analytics payloads. Names are only ever appended, so
    /// a code keeps meaning the same name in data sent by older builds.
    /// </summary>
    public abstract class StringEncoder : ScriptableObject
    {
        [SerializeField]
        private List<string> names = new List<string>();

        /// <summary>
        /// Throws KeyNotFoundException for a name that was never added.
        /// </summary>
        public int Encode(string _name)
        {
            int index = names.IndexOf(_name);
            if (index < 0)
            {
                throw new KeyNotFoundException(GetType().Name + " has no code for " + _name);
            }
            return index;
        }

        /// <summary>
        /// A code with no name gives a placeholder instead of throwing.
        /// </summary>
        public string DecodeSafe(int _code)
        {
            if (_code >= 0 && _code < names.Count)
            {
                return names[_code];
            }
            return "Unknown" + _code;
        }

        /// <summary>
        /// Appends the names not yet known; true when any was added, so the asset needs saving.
        /// </summary>
        protected bool AddRange(IEnumerable<string> _names)
        {
            bool added = false;
            foreach (string name in _names)
            {
                if (!names.Contains(name))
                {
                    names.Add(name);
                    added = true;
                }
            }
            return added;
        }
    }
}
