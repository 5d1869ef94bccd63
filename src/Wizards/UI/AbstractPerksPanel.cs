/*
 * Perk screen for the unlocked characters. On activation it builds hidden, set-up copies of each
 * character under a shared scene container, then fills the character button strip and selects a
 * starting character. The hidden copies are read back by GetCharacterStats and GetAbilityStats for
 * the info panel. Subclasses supply the read-only rule and the commit/rewind handling, and may
 * change which characters appear or which button prefab is used. When perks change, OnPerksChanged
 * rebuilds the copies and reselects the same character, so the displayed stats include the new
 * perks.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using Wizards.People;
using Wizards.Perks;
using UnityEngine.Serialization;

namespace Wizards.UI
{
	public abstract class AbstractPerksPanel : AbstractMenuPanel
	{
		public string perkWord = " Attunements";

		[Header("Prefabs")]
		public GameObject perkCharacterButtonPrefab;
		public GameObject perkButtonPrefab;
		public Sprite defaultAbilityIcon;

		[Header("UI Components")]
		public GameObject characterButtonPanel;
		[FormerlySerializedAs("abilityButtonPanel")]
		public GameObject perksByAbilityList;
		public TextMeshProUGUI perkPanelTitle;
		public TextMeshProUGUI abilityPanelTitle;
		public TextMeshProUGUI abilityPanelDescription;
		public TextMeshProUGUI abilityPanelStats;
		[FormerlySerializedAs("abilityPanel")]
		public GameObject abilityInfoPanel;
		public GameObject perkDescriptionPanel;
		public TextMeshProUGUI perkDescriptionText;
		/// <summary>
		/// One-update signal: set by ShowPerkDescription and cleared on each UpdatePanel.
		/// </summary>
		private bool showPerkDescriptionSignal = false;
		public MainMenuButton perkCommitButton;
		public MainMenuButton perkBackButton;
		public MainMenuButton perkRewindButton;
		protected PerkScene sceneCharacters;
		#region PerkScene Resources
		private static readonly string characterContainerName = "PerksPanel Character Container";
		private Transform characterContainer;
		#endregion

		[Header("Configuration")]
		public float spaceBetweenStatusItems;

		#region Abstracts

		public abstract bool PerksReadOnly { get; }

		public abstract void OnPerkRewindClick();
		public abstract void OnPerkCommitClick();

		#endregion

		protected virtual GameObject PerkCharacterButtonPrefab
		{
			get
			{
				return perkCharacterButtonPrefab;
			}
		}
		public CharacterNames selectedCharacter { get; private set; }
		public HashSet<CharacterPerk> pendingPerks { get; private set; } = new HashSet<CharacterPerk>();
		/// <summary>
		/// Hidden character instances made by RecreateCharacters, keyed by name; the stat readouts
		/// use these rather than the prefabs.
		/// </summary>
		private Dictionary<CharacterNames, Person> characterMap = new Dictionary<CharacterNames, Person>();
		protected virtual IEnumerable<CharacterNames> charactersToShow
		{
			get
			{ 
				// Builds a fresh array on every read. This getter is enumerated several times per
				// initialisation.
				return Managers.Characters.UnlockedCharacterList.ToArray();
			}
		}

		protected virtual void Awake()
		{
			perkCommitButton.AssignAction(OnPerkCommitButtonClick);
			perkRewindButton.AssignAction(OnPerkRewindClick);
			selectedCharacter = CharacterNames.None;
			sceneCharacters = FindObjectOfType<PerkScene>();
		}

		protected override void UpdatePanel()
		{
			// The description panel is visible only for the update after a ShowPerkDescription
			// call, so a caller must keep calling it each frame to keep the panel shown.
			perkDescriptionPanel.SetActive(showPerkDescriptionSignal);
			showPerkDescriptionSignal = false;
		}

		public void ShowPerkDescription(string _desc)
		{
			perkDescriptionText.text = _desc;
			showPerkDescriptionSignal = true;
		}

		public override void OnActivatePanel()
		{
			// The base call collects buttons and sets everActivated. The copies must exist before
			// InitializePerksPanel selects a character, because selection and stats read them.
			base.OnActivatePanel();
			RecreateCharacters();
			InitializePerksPanel();
		}

		/// <summary>
		/// Moves every button whose character matches to the last or first slot among the strip's
		/// children.
		/// </summary>
		protected void MoveCharacterButton(CharacterNames _name, bool _toEnd = true)
		{
			foreach(Transform t in characterButtonPanel.transform)
			{
				if (t.GetComponent<IPerkCharacterButton>().character == _name)
				{
					if (_toEnd)
					{
						t.SetAsLastSibling();
					}
					else
					{
						t.SetAsFirstSibling();
					}
				}
			}
		}

		protected virtual void InitializePerksPanel()
		{
			Dev.DestroyChildren(characterButtonPanel.transform);

			CharacterNames startingCharacter = CharacterNames.None;
			// None entries get no button. After the loop, startingCharacter is the last real
			// character listed, or None if there were none.
			foreach (CharacterNames character in charactersToShow)
			{
				if (character == CharacterNames.None)
				{
					continue;
				}
				GameObject newCharacterButton = Instantiate(PerkCharacterButtonPrefab, characterButtonPanel.transform);
				newCharacterButton.GetComponent<IPerkCharacterButton>().AssignCharacter(character);

				startingCharacter = character;
			}

			// WitchCop overrides that default whenever it is among the characters shown.
			if (charactersToShow.Contains(CharacterNames.WitchCop))
			{
				startingCharacter = CharacterNames.WitchCop;
			}

			// Each call pushes its button to the end, so these five finish in this order after all
			// other buttons, whose relative order is unchanged. A name with no button is simply
			// skipped.
			MoveCharacterButton(CharacterNames.NavySeer);
			MoveCharacterButton(CharacterNames.WitchCop);
			MoveCharacterButton(CharacterNames.NecroMedic);
			MoveCharacterButton(CharacterNames.RiotPriest);
			MoveCharacterButton(CharacterNames.Druid);

			SelectPerkCharacter(startingCharacter);

			pendingPerks.Clear();

			if (sceneCharacters != null)
			{
				sceneCharacters.Initialize(startingCharacter);
			}
		}

		/// <summary>
		/// Reuses a container found by name in the scene, or creates one. Old copies under it are
		/// destroyed before new ones are made.
		/// </summary>
		private void RecreateCharacters()
		{
			if (characterContainer == null)
			{
				GameObject container = GameObject.Find(characterContainerName);
				if (container != null)
				{
					characterContainer = container.transform;
				}
			}
			if (characterContainer == null)
			{
				characterContainer = new GameObject(characterContainerName).transform;
			}
			else
			{
				Dev.DestroyChildren(characterContainer);
			}
			characterMap.Clear();
			foreach (CharacterNames name in charactersToShow)
			{
				// Characters whose prefab has no Wizard component are skipped and get no map
				// entry.
				Wizard wizard = Managers.Characters.GetCharacterPrefab(name).GetComponent<Wizard>();
				if(wizard == null)
				{
					Dev.LogWarning("PerksPanel", "Prefab for character", name, "is NOT a Wizard, skipping");
					continue;
				}
				Person me = Instantiate(Managers.Characters.GetCharacterPrefab(name), characterContainer);
				// Dictionary.Add throws on a repeated key, so each name may appear only once in
				// charactersToShow.
				characterMap.Add(name, me);
				// The instance is set up for play, then deactivated, so it stays in the scene only
				// as a data source. Its class panel is removed.
				me.StartOfLevel();

				me.gameObject.SetActive(false);

				if (me is Wizard meWiz)
				{
					meWiz.DestroyClassPanel();
				}
				else
				{
					Dev.LogError("PerksPanel", "Created Person from CharacterName, but wasn't Wizard.  Cannot Destroy Class Panel.");
				}
			}
		}

		public virtual void SelectPerkCharacter(CharacterNames _character)
		{
			selectedCharacter = _character;

			Dev.DestroyChildren(perksByAbilityList.transform);
			Dev.Log("PerkPanels", "Detroychildren");

			if (sceneCharacters != null)
			{
				sceneCharacters.SelectCharacter(_character);
			}
		}

		public virtual void OnPerksChanged()
		{
			// Recreate Characters and Build new Perk Panel
			RecreateCharacters();
			// Reselecting the unchanged character rebuilds the perk list against the new copies.
			SelectPerkCharacter(selectedCharacter);
		}

		private void OnPerkCommitButtonClick()
		{
			OnPerkCommitClick();
		}

		public void ShowAbilityInfo(AbilitySO _ability)
		{
			if (abilityInfoPanel != null)
			{
				abilityPanelTitle.text = _ability.displayName;
				abilityPanelDescription.text = _ability.description;
				abilityPanelStats.text = GetAbilityStats(_ability);
				abilityInfoPanel.SetActive(true);
			}
		}

		public void ShowCharacterInfo(CharacterNames _character)
		{
			if (abilityInfoPanel != null)
			{
				// The title is the personal name tinted in the class signature colour, followed by
				// the class name.
				ClassData currentCharacter = Managers.Characters.GetClassData(selectedCharacter);
				abilityPanelTitle.text = Dev.TextInColour(currentCharacter.personalName, currentCharacter.signatureColour) + "  " + currentCharacter.className;
				abilityPanelDescription.text = currentCharacter.description;
				abilityPanelStats.text = GetCharacterStats(selectedCharacter);
				abilityInfoPanel.SetActive(true);
			}
		}

		public virtual void HideAbilityInfo()
		{
			if (abilityInfoPanel != null)
			{
				abilityInfoPanel.SetActive(false);
			}
		}

		/// <summary>
		/// Expects the name to have a map entry from RecreateCharacters. Health is always shown,
		/// while armour and stability appear only when above zero, each with a fixed half-em gap.
		/// </summary>
		private string GetCharacterStats(CharacterNames _name)
		{
			Person character = characterMap[_name];
			if (character != null)
			{
				// Health
				string retVal = Managers.StatusItems["Health"].GetHeader(character.currentHealth);

				// Armour - Only if present
				if (character.currentArmour > 0)
				{
					retVal += Dev.SpaceTagEm(0.5f) + Managers.StatusItems["Armour"].GetHeader(character.currentArmour);
				}

				// Stability - Only if present
				if (character.stability > 0)
				{
					retVal += Dev.SpaceTagEm(0.5f) + Managers.StatusItems["Stability"].GetHeader(character.stability);
				}
				return retVal;
			}
			return "";
		}

		/// <summary>
		/// Finds the entry in the selected character's abilityInstanceList that compares equal to
		/// _master and lists only its positive stats. It returns an empty string if there is no
		/// character or no match. A spacer is added only once something precedes it: for damage 0,
		/// knockback 2 and mana 3 you get the knockback header, a spacer, then the mana header.
		/// </summary>
		protected string GetAbilityStats(AbilitySO _master)
		{
			string retVal = "";
			if (characterMap.ContainsKey(selectedCharacter))
			{
				Dev.Log("PerksPanel", "Found Character:", selectedCharacter);
				// Find Ability Instance on Character with MasterAbility.ID (or worst-case is master itself, but may not have all attributes)
				Person character = characterMap[selectedCharacter];
				if (character != null)
				{
					// Find Instance with same ID.
					AbilitySO instance = character.abilityInstanceList.FirstOrDefault(_instance => _instance == _master);
					if (instance != null)
					{
						// Damage
						if (instance.damage > 0)
						{
							retVal += Managers.StatusItems["Damage"].GetHeader(instance.damage);
						}

						// Knockback
						if (instance.knockback > 0)
						{
							retVal += retVal == "" ? "" : Dev.SpaceTagEm(spaceBetweenStatusItems);
							retVal += Managers.StatusItems["Knockback"].GetHeader(instance.knockback);
						}

						// Mana
						if (instance.ManaCost > 0)
						{
							retVal += retVal == "" ? "" : Dev.SpaceTagEm(spaceBetweenStatusItems);
							retVal += Managers.StatusItems["Mana"].GetHeader(instance.ManaCost);
						}

						// Action Points
						if (instance.actionPointCost > 0)
						{
							retVal += retVal == "" ? "" : Dev.SpaceTagEm(spaceBetweenStatusItems);
							retVal += Managers.StatusItems["ActionPoints"].GetHeader(instance.actionPointCost);
						}
					}
				}
			}
			else
			{
				Dev.Log("PerksPanel", name, "Missing Character: ", selectedCharacter, " keys: ", characterMap.Keys);
			}
			return retVal;
		}
	}
}
