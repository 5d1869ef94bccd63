/*
 * Serializable pair of a dialog text asset and a scene reference, compared by value so entries
 * holding the same asset and scene are equal and hash alike.
 */
using System.Collections.Generic;
using UnityEngine;
using Wizards.Stages;

namespace Wizards.Dialog {
    [System.Serializable]
    public class ChatEntry : System.IEquatable<ChatEntry> {
        public TextAsset dialogFile;
        public SceneReference scene;

        public override bool Equals(object obj) {
            // A non-ChatEntry argument becomes null here, so the null check below returns false.
            return Equals(obj as ChatEntry);
        }

        public bool Equals(ChatEntry other) {
            return other != null &&
                   EqualityComparer<TextAsset>.Default.Equals(dialogFile, other.dialogFile) &&
                   EqualityComparer<SceneReference>.Default.Equals(scene, other.scene);
        }

        public override int GetHashCode() {
            var hashCode = -2098968630;
            // Multiply-then-add mixes both field hashes in order; null fields contribute zero, and
            // overflow wraps.
            hashCode = hashCode * -1521134295 + EqualityComparer<TextAsset>.Default.GetHashCode(dialogFile);
            hashCode = hashCode * -1521134295 + EqualityComparer<SceneReference>.Default.GetHashCode(scene);
            return hashCode;
        }
    }
}
