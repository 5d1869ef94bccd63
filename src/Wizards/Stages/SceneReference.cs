/*
 * Wraps a scene name that Unity serializes into a private field, and compares instances by that
 * name alone. Equals, the == and != operators and GetHashCode all use the same name, so equal
 * references hash alike.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Wizards.Stages
{
    [Serializable]
    public class SceneReference : ISerializationCallbackReceiver, IEquatable<SceneReference>
    {
        [SerializeField] private string sceneName;

        // Use this to get scene name
        public string SceneName { get { return sceneName; } }

        // Do nothing, because we don't need to
        public void OnAfterDeserialize() { }
        public void OnBeforeSerialize() { }

        // Thing necessary to compare two of these variables
        public override bool Equals(object obj)
        {
            return Equals(obj as SceneReference);
        }

        public bool Equals(SceneReference other)
        {
            return other is not null &&
                   sceneName == other.sceneName;
        }

        public static bool operator ==(SceneReference a, SceneReference b)
        {
            // Two nulls are equal; a null left side never equals a non-null right side. Otherwise,
            // Equals returns false for a null b.
            if (a is null) return b is null;
            return a.Equals(b);
        }

        public static bool operator !=(SceneReference a, SceneReference b)
        {
            return !(a == b);
        }

        public override int GetHashCode()
        {
            var hash = 1118590360;
            // The default comparer hashes a null name as 0, which leaves just the constant.
            hash = hash + EqualityComparer<string>.Default.GetHashCode(SceneName);
            return hash;
        }
    }
}
