/*
 * Concrete perk assets, plus extension helpers that decide when a perk is available. The
 * PurchasablePerkTools checks require the revealing stage to be complete. For purchasable perks
 * they also require every prerequisite to be acquired, in the permanent or temporary set chosen by
 * _temp. For purchasable perks that are also ability perks, the character must already have the
 * ability. SingleLevelAbilityPerk finds the matching ability instances on a person and hands each
 * to a per-ability ApplyPerk. The remaining types raise one value (knockback, starting mana), zero
 * the mana cost, add an ability, or change nothing when applied.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Wizards.Perks;
using Wizards.People;
using Wizards.SaveSystem;

namespace Wizards.Perks {
	[CreateAssetMenu(menuName = "Perks/Progress knockback")]
	public class ProgressKnockbackPerk : AbilityPerk, ProgressPerk {
		[Header("Progress knockback Perk")]
		public int knockbackIncrease;
		public string saveName;
		public AbilitySO applicableAbility;
		public CharacterNames applicableCharacter;
		public string acquireMessage;
		public override string SaveName => saveName;
		public override AbilitySO ApplicableAbility => applicableAbility;
		public override CharacterNames ApplicableCharacter => applicableCharacter;
		public string AcquireMessage => acquireMessage;
		protected override void ApplyPerk(AbilitySO _abilityInstance) {
			// Adds to the given instance: knockback 2 with knockbackIncrease 1 becomes 3.
			_abilityInstance.knockback += knockbackIncrease;
		}
	}
}

namespace Wizards.Perks {
	public static class PurchasablePerkTools {
		public static IEnumerable<CharacterPerk> GetPrereqs(this CharacterPerk _perk) {
			// Only purchasable perks have prerequisites; any other perk yields an empty sequence,
			// so callers can treat all perks alike.
			if (_perk is PurchasablePerk purchasable) {
				return purchasable.Prerequisites;
			}
			return Enumerable.Empty<CharacterPerk>();
		}
		public static IEnumerable<CharacterPerk> GetDependencies(this CharacterPerk _perk) {
			// Scans every perk for ones listing _perk as a prerequisite, so cost grows with the
			// total perk count.
			return Managers.Perks.AllPerks.Where(_child => _child.GetPrereqs().Contains(_perk));
		}
		public static bool PrereqsFulfilled(this PurchasablePerk _perk, bool _temp = false) {
			// Checked before the prerequisites: such a perk is unavailable while the character
			// lacks the ability.
			if (_perk is CharacterPerk charPerk && _perk is AbilityPerk abPerk) {
				// basically, handle case of not having ability yet
				IEnumerable<AbilitySO> actualAbs = Managers.Perks.GetCharacterAbilities(charPerk.ApplicableCharacter);
				if (!actualAbs.Contains(abPerk.ApplicableAbility)) {
					return false;
				}
			}
			// All over an empty prerequisite list is true.
			return _perk.Prerequisites.All(_prereq => {
				return Managers.Perks.IsAcquired(_prereq, _temp);
			});
		}
		public static bool PrereqsFulfilled(this CharacterPerk _perk, bool _temp = false) {
			// An empty stageThatRevealsIt means the stage check passes; otherwise the perk stays
			// hidden until that stage is completed.
			if (_perk.stageThatRevealsIt != "" && !Managers.Stage.IsStageCompleted(_perk.stageThatRevealsIt)) {
				return false;
			}
			// Perks that are not purchasable need only the stage check.
			if (_perk is PurchasablePerk perk) {
				return perk.PrereqsFulfilled(_temp);
			} else {
				return true;
			}
		}
		public static IEnumerable<CharacterPerk> GetDependentAcquiredPerks(this CharacterPerk _perk, bool _temp = false) {
			if (_temp) {
				// Searches only acquired perks, in the temporary set when _temp is true, for ones
				// that list _perk as a prerequisite.
				return Managers.Perks.TemporaryAcquiredPerks.Where(_acquired => _acquired.GetPrereqs().Contains(_perk));
			}
			return Managers.Perks.AcquiredPerks.Where(_acquired => _acquired.GetPrereqs().Contains(_perk));
		}
		public static bool IsPrereqOfAnyAcquiredPerk(this CharacterPerk _perk, bool _temp = false) {
			return _perk.GetDependentAcquiredPerks(_temp).Any();
		}
		public static string SortName(this CharacterPerk _perk) {
			if (_perk.PrereqsFulfilled()) {
				return _perk.displayName;
			} else {
				return "zz"; // make hard to unlock perks show up at the bottom of the list.
			}
		}

		public static bool PrereqsAndAbilityUnlocked(this CharacterPerk _perk) {
			// Perks of characters not yet unlocked always report false.
			if (Managers.Characters.UnlockedCharacterList.Contains(_perk.ApplicableCharacter)) {
				if (_perk is AbilityPerk perk) {
					// The ability check is repeated here because PrereqsFulfilled applies it only
					// to perks that are also purchasable.
					return _perk.PrereqsFulfilled() && Managers.Perks.GetCharacterAbilities(perk.ApplicableCharacter).Contains(perk.ApplicableAbility);
				} else {
					return _perk.PrereqsFulfilled();
				}
			} else {
				return false;
			}
		}
		public static bool IsPurchasable(this CharacterPerk _perk) {
			// True only for purchasable perks not granted in the campaign.
			if (_perk is PurchasablePerk && !_perk.grantedInCampaign) {
				return true;
			} else {
				return false;
			}
		}
	}
}

namespace Wizards.Perks {
	[CreateAssetMenuAttribute(menuName = "Perks/Remove ability mana cost")]
	public class RemoveAbilityManaCostPerk : PurchasableAbilityPerk {
		public string saveName;
		public CharacterNames applicableCharacter;
		public AbilitySO applicableAbility;
		public override string SaveName => saveName;
		public override AbilitySO ApplicableAbility => applicableAbility;
		public override CharacterNames ApplicableCharacter => applicableCharacter;
		protected override void ApplyPerk(AbilitySO _abilityInstance) {
			// Zeroes the instance's mana cost, whatever it was before.
			_abilityInstance.inspectorManaCost = 0;
		}
	}
}
namespace Wizards.Perks {
	[CreateAssetMenuAttribute(menuName = "Perks/Single Level Add Ability Perk")]
	public class SingleLevelAddAbilityPerk : SingleLevelCharacterPerk {
		[Header("Single Level Add Ability Perk")]
		public AbilitySO abilityMaster;
		protected override void ApplyPerk(Person _user) {
			// Adds the ability only when abilityMaster is not already in the list; otherwise it
			// warns, so applying twice adds nothing.
			if (!_user.abilityInstanceList.Contains(abilityMaster)) {
				_user.AddAbilityFromMasterAsset(abilityMaster);
			} else {
				Dev.LogWarning("Perks", "Duplicate ability added:", abilityMaster.AbilityClassName, "to", applicableCharacter);
			}
		}
	}
}
namespace Wizards.Perks {
	[CreateAssetMenuAttribute(menuName = "Perks/Single Level Special Perk")]
	public abstract class SingleLevelCharacterPerk : CharacterPerk {
		public CharacterNames applicableCharacter;
		public string saveName;
		public override string SaveName => saveName;
		public override CharacterNames ApplicableCharacter => applicableCharacter;
		protected SingleLevelCharacterPerk(){}
	}
}
namespace Wizards.Perks {
	public abstract class SingleLevelAbilityPerk : SingleLevelCharacterPerk, IAbilityPerk {
		public string infoPanelNameOverride = "";
		public bool showInInfoPanel;
		public bool doesNotIncreaseAbilityLevel;
		public bool ShowInInfoPanel => showInInfoPanel;
		public string InfoPanelNameOverride => infoPanelNameOverride;
		public string DisplayName => displayName;
		public string Description => description;
		public bool DoesNotIncreaseAbilityLevel => doesNotIncreaseAbilityLevel;
		public abstract AbilitySO ApplicableAbility { get; }
		/// <summary>
		/// Sealed so subclasses supply only the per-ability change. Every instance equal to
		/// ApplicableAbility is modified: two matches both change and log an error with count 2,
		/// while zero matches logs unless the person has skipPerkWarnings set.
		/// </summary>
		protected sealed override void ApplyPerk(Person _user) {
			int abilityCount = 0;
			foreach (AbilitySO instance in _user.abilityInstanceList) {
				if (instance == ApplicableAbility) {
					ApplyPerk(instance);
					abilityCount++;
				}
			}
			if (abilityCount == 0) {
				if (!_user.skipPerkWarnings) {
					Dev.LogError("Perks", "Perk", SaveName, "found no ability to apply to.");
				}
			} else if (abilityCount > 1) {
				Dev.LogError("Perks", "Perk", SaveName, "applied to too many abilities:", abilityCount);
			}
		}
		protected SingleLevelAbilityPerk(){}
		protected abstract void ApplyPerk(AbilitySO _abilityInstance);
	}
}
namespace Wizards.Perks {
	[CreateAssetMenuAttribute(menuName = "Perks/Single Level knockback")]
	public class SingleLevelKnockbackPerk : SingleLevelAbilityPerk {
		[Header("Single Level Knockback Perk")]
		public int knockbackIncrease;
		public AbilitySO applicableAbility;
		public override AbilitySO ApplicableAbility => applicableAbility;
		protected override void ApplyPerk(AbilitySO _abilityInstance) {
			// Adds knockbackIncrease to each matched instance once per application.
			_abilityInstance.knockback += knockbackIncrease;
		}
	}
}
namespace Wizards.Perks {
	[CreateAssetMenuAttribute(menuName = "Perks/SpecialCharacterPerk")]
	public class SpecialCharacterPerk : PurchasableCharacterPerk {
		public CharacterNames applicableCharacter;
		public string saveName;
		public override string SaveName => saveName;
		public override CharacterNames ApplicableCharacter => applicableCharacter;
		/// <summary>
		/// Applying changes nothing on the person.
		/// </summary>
		protected override void ApplyPerk(Person _user) {}
	}
}

namespace Wizards.Perks {
	[CreateAssetMenuAttribute(menuName = "Perks/SpecialPerk")]
	public class SpecialPerk : PurchasableAbilityPerk {
		public string saveName;
		public CharacterNames applicableCharacter;
		public AbilitySO applicableAbility;
		public override string SaveName => saveName;
		public override AbilitySO ApplicableAbility => applicableAbility;
		public override CharacterNames ApplicableCharacter => applicableCharacter;
		/// <summary>
		/// Applying changes nothing on the ability instance.
		/// </summary>
		protected override void ApplyPerk(AbilitySO _ab) {}
	}
}
namespace Wizards.Perks {

	[CreateAssetMenuAttribute(menuName = "Perks/SpecialProgressPerk")]
	public class SpecialProgressPerk : CharacterPerk, ProgressPerk {
		[Header("Progress Unlock Special Perk")]
		public string saveName;
		public CharacterNames applicableCharacter;
		[TextArea]
		public string acquireMessage;
		public override string SaveName => saveName;
		public override CharacterNames ApplicableCharacter => applicableCharacter;
		public string AcquireMessage => acquireMessage;
		/// <summary>
		/// Applying changes nothing on the person.
		/// </summary>
		protected override void ApplyPerk(Person _user) {}
	}
}

namespace Wizards.Perks {
	[CreateAssetMenuAttribute(menuName = "Perks/StartingManaPerk")]
	public class StartingManaPerk : PurchasableCharacterPerk {
		public int increase = 1;
		public CharacterNames applicableCharacter;
		public string saveName;
		public override string SaveName => saveName;
		public override CharacterNames ApplicableCharacter => applicableCharacter;
		protected override void ApplyPerk(Person _user) {
			// Adds increase, 1 by default, to the person's mana each time the perk is applied.
			_user.mana += increase;
		}
	}
}
