/*
 * Base asset for perks granted to a character, holding the display, reveal and grant data the
 * menus use. Callers go through AddPerkToWizard, which records the perk on the person and then
 * runs the subclass's ApplyPerk once. A second add of the same perk only logs a warning and
 * changes nothing.
 */
using UnityEngine;
using Wizards;

namespace Wizards.Perks {
    public abstract class CharacterPerk : ScriptableObject {
        [Header("Character Perk")]
        public string displayName;
        [TextArea]
        public string description;
        public Sprite sprite;
        public bool disabled = false;
        /// <summary>
        /// unlocks itself after the given stage has succeeded
        /// </summary>
        public string stageThatRevealsIt;
        public bool grantedInCampaign = false;
        public bool hideUntilUnlocked = false;
        [Tooltip("Hides dummy perks in QuickPerks menu, shows them in Perks stages")]
        public bool hideInQuickPerks = false;
        [TextArea]
        public string autoGrantMessage;

        public abstract Wizards.People.CharacterNames ApplicableCharacter { get; }

        /// <summary>
        /// Defaults to the concrete class name. The subclasses here override it with an inspector
        /// field, so several assets of one class can still save under distinct names.
        /// </summary>
        public virtual string SaveName {
            get { return this.GetType().Name; }
        }

        public void AddPerkToWizard(Wizards.People.Person _user) {
            if (!_user.HasPerk(this)) {
                _user.AddPerk(this);
                this.ApplyPerk(_user);
            } else {
                Dev.LogWarning("Perks", "Added the same perk twice:", this.SaveName);
            }
        }

        protected abstract void ApplyPerk(Wizards.People.Person _user);

        public override string ToString() {
            return this.SaveName;
        }
    }
}
