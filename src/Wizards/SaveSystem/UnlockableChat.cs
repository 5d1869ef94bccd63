/*
 * A chat asset that ProgressManager registers as an unlockable, holding display text, the two
 * characters shown and a list of chat entries, plus an editor check of that list. Its saveName is
 * "Chat" followed by the normalized asset name.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wizards.Dialog;
using Wizards.People;

namespace Wizards.SaveSystem
{
    [CreateAssetMenu(menuName = "Unlocks/Unlockable Chat")]
    public class UnlockableChat : Unlockable
    {
        public override string saveName => "Chat" + Dev.NormalizeStringNoWhitespace(name, false);
        public override string displayName => _displayName;


        [SerializeField] string _displayName;

        public string description;
        public CharacterNames leftCharacter;
        public CharacterNames rightCharacter;

        public List<ChatEntry> chats;
        /// <summary>
        /// Fails on a missing or empty list, then on the first entry that appears more than once
        /// under ChatEntry's default equality.
        /// </summary>
        public bool Validate(out string _message)
        {
            _message = "All Chats Valid";

            if (chats == null || chats.Count == 0)
            {
                _message = "Chat List is empty";
                return false;
            }

            //no duplicates
            ChatEntry foundDuplicate = chats.GroupBy(_folder => _folder).Where(_group => _group.Count() > 1).Select(_group => _group.Key).FirstOrDefault();
            if (foundDuplicate != null)
            {
                _message = $"Duplicate chat: \"{foundDuplicate}\"";
                return false;
            }

            return true;

        }
    }
}
