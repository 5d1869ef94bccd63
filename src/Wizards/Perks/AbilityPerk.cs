/*
 * Base for perks that change one ability rather than the person directly. The sealed person-level
 * ApplyPerk walks the user's ability instance list and hands each instance equal to
 * ApplicableAbility to the subclass's ability-level ApplyPerk. It then logs an error if nothing
 * matched or more than one instance did.
 */
using UnityEngine;
using Wizards.People;

namespace Wizards.Perks {
    public abstract class AbilityPerk : CharacterPerk, IAbilityPerk {
        public bool doesNotIncreaseAbilityLevel = false;
        public bool showInInfoPanel = true;
        public string infoPanelNameOverride = "";
        public abstract AbilitySO ApplicableAbility { get; }
        public bool ShowInInfoPanel { get => showInInfoPanel; }
        public string InfoPanelNameOverride { get => infoPanelNameOverride; }

        public string DisplayName {
            get { return displayName; }
        }
        public string Description {
            get { return description; }
        }
        public bool DoesNotIncreaseAbilityLevel { get => doesNotIncreaseAbilityLevel; }

        protected abstract void ApplyPerk(AbilitySO _abilityInstance);

        protected sealed override void ApplyPerk(Person _user) {
            int numAppliedTo = 0;
            foreach (AbilitySO _ability in _user.abilityInstanceList) {
                if (_ability == ApplicableAbility) {
                    ApplyPerk(_ability);
                    numAppliedTo++;
                }
            }
            // No match is reported only when the user's skipPerkWarnings is false. Several matches
            // are always reported, but by then every one of them has already been modified.
            if (numAppliedTo == 0) {
                if (!_user.skipPerkWarnings) Dev.LogError("Perks", "Perk", SaveName, "found no ability to apply to.");
            } else if (numAppliedTo > 1) {
                Dev.LogError("Perks", "Perk", SaveName, "applied to too many abilities:", numAppliedTo);
            }
        }
    }
}
