/*
 * Keeps two per-character maps: the class data found on Person prefabs in the save system's
 * saveable list, and the costume chosen for each character. Awake creates both maps and Start
 * fills characterMap, so GetClassData and GetCharacterName give real answers only after Start has
 * run. AssignCostume records a choice and can apply it to the live person. The SetCostumeArtPrefab
 * overloads resolve a character name and push that stored costume onto an art prefab, falling back
 * to the default costume when the stored name is not valid there. Save and load keep only the
 * costume map, one "costume<Name>" entry per character.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wizards.Perks;
using Wizards.SaveSystem;

namespace Wizards.People {
	public class CharacterManager : PermanentProgressBehaviour, ISaveableComponent {
		public override string SaveName => "CharacterManager";

		/// <summary>
		/// Filled once in Start; each list holds distinct ClassData assets in saveablesList order,
		/// and None is never a key.
		/// </summary>
		Dictionary<CharacterNames, List<ClassData>> characterMap;
		/// <summary>
		/// Holds only characters with an assigned or loaded costume; any other character falls back
		/// to GetDefaultCostume.
		/// </summary>
		Dictionary<CharacterNames, string> costumeMap;

		/// <summary>
		/// The read-only wrapper stops callers from adding to or removing from this fixed set of
		/// five.
		/// </summary>
		public static readonly IEnumerable<CharacterNames> PlayableCharacterList = new List<CharacterNames> {
			CharacterNames.NavySeer,
			CharacterNames.WitchCop,
			CharacterNames.NecroMedic,
			CharacterNames.RiotPriest,
			CharacterNames.Druid,
		}.AsReadOnly();

		public Person NavySeer => FindCharacterInGameplay(CharacterNames.NavySeer);
		public Person WitchCop => FindCharacterInGameplay(CharacterNames.WitchCop);
		/// <summary>
		/// Every enum value except None, ordered by underlying value, rebuilt on each enumeration.
		/// </summary>
		public IEnumerable<CharacterNames> CharacterList => Enum.GetValues(typeof(CharacterNames)).Cast<CharacterNames>().Where(_name => _name != CharacterNames.None);
		/// <summary>
		/// Filtered lazily, so each enumeration asks the progress manager again.
		/// </summary>
		public IEnumerable<CharacterNames> UnlockedCharacterList => CharacterList.Where(_name => Managers.Progress.IsCharacterUnlocked(_name));

		/// <summary>
		/// Both maps are created here, before Start, LoadData or ClearSaveData can touch them.
		/// </summary>
		protected override void Awake() {
			base.Awake();
			characterMap = new Dictionary<CharacterNames, List<ClassData>> ();
			costumeMap = new Dictionary<CharacterNames, string>();
		}
		void Start() {
			// Several prefabs can share one ClassData; the set keeps it to one entry, so two
			// prefabs using the same asset add it once.
			HashSet<ClassData> found = new HashSet<ClassData>();
			foreach (PrefabSaveBehaviour behaviour in Managers.Save.saveablesList) {
				Person person = behaviour.GetComponent<Person>();
				if (person != null) {
					ClassData data = person.classSO;
					if (data.character != CharacterNames.None && !found.Contains(data)) {
						found.Add(data);
						if (!characterMap.ContainsKey(data.character)) {
							characterMap.Add(data.character, new List<ClassData>());
						}
						characterMap[data.character].Add(data);
					}
				}
			}
		}
		public ClassData GetClassData(CharacterNames _name) {
			if (characterMap.ContainsKey(_name)) {
				// The first ClassData registered for the character, in saveablesList order.
				return characterMap[_name][0];
			}
			Dev.LogWarning("Characters", "No ClassData for CharacterName:", _name);
			// Also reached for every name before Start has filled the map.
			return null;
		}
		public Person GetCharacterPrefab(CharacterNames _name) {
			// Scans the prefab list on every call rather than using characterMap; returns null
			// when no prefab's class data names this character.
			return Managers.Save.saveablesList.Select(_saveable => _saveable.GetComponent<Person>()).Where(_person => _person != null).Where(_person => _person.classSO.character == _name).FirstOrDefault();
		}
		public CharacterNames GetCharacterName(ClassData _class) {
			// Linear reverse lookup over every list; a ClassData not gathered in Start yields
			// None.
			foreach (var classList in characterMap) {
				foreach (ClassData classData in classList.Value) {
					if (classData == _class) {
						return classList.Key;
					}
				}
			}
			return CharacterNames.None;
		}
		public CharacterNames GetCharacterName(Person _person) {
			if (_person != null && _person.classSO != null) {
				return GetCharacterName(_person.classSO);
			}
			return CharacterNames.None;
		}
		public string GetCharacterDisplayName(CharacterNames _name) {
			return GetCharacterPrefab(_name).displayName;
		}
		public Person FindCharacterInGameplay(CharacterNames _name) {
			// Searches only active Person components under the level's people container, taking
			// the first one that matches the character and is AliveAndReal, or null.
			Person refToReturn = Managers.Level.peopleContainer.GetComponentsInChildren<Person>().FirstOrDefault(p => p.classSO.character == _name && p.AliveAndReal());
			Dev.Log("ForeseeLiv", "result for", _name, "is", refToReturn);
			if (refToReturn != null && !refToReturn.Alive()) {
				Dev.LogError("Think we've found someone but they're not alive.", refToReturn);
			}
			return refToReturn;
		}
		public void TurnCharacterToFaceCharacter(CharacterNames _looker, CharacterNames _target) {
			Person lookPerson = FindCharacterInGameplay(_looker);
			Person targetPerson = FindCharacterInGameplay(_target);
			if (lookPerson != null && targetPerson != null) {
				lookPerson.TurnToFacePosition(targetPerson.gridPosition);
			}
		}
		public static CharacterNames StringToCharacterName(string _name) {
			foreach (CharacterNames enumValue in Enum.GetValues(typeof(Wizards.People.CharacterNames))) {
				// Case-insensitive match on the enum name: "navyseer" gives NavySeer, while an
				// unknown string logs an error and returns None.
				if (enumValue.ToString().ToLower() == _name.ToLower()) {
					return enumValue;
				}
			}
			Dev.LogError("Characters", "No CharacterName matching string:", _name);
			return CharacterNames.None;
		}

		public IEnumerable<Costume> GetCharacterCostumes(CharacterNames _name) {
			return GetCharacterPrefab(_name).myArtPrefab.costumeList;
		}

		/// <summary>
		/// By default only the choice is stored; with _updateArt the living person's art is changed
		/// at once.
		/// </summary>
		public void AssignCostume(CharacterNames _name, string _costumeName, bool _updateArt = false) {
			if (_name == CharacterNames.None) {
				Dev.LogError("Costume", "Cannot assign costume for character \"None\"");
				return;
			}
			// The indexer overwrites any earlier choice for this character.
			costumeMap[_name] = _costumeName;
			if (_updateArt) {
				Person person = FindCharacterInGameplay(_name);
				if (person != null) {
					SetCostumeArtPrefab(person);
				} else {
					Dev.LogError("Costume", "Cannot find person to assign costume:", _name);
				}
			}
		}
		public string GetDefaultCostume(CharacterNames _name) {
			// The first costume with unlockCost of 0 or less; null when none is free.
			return GetCharacterCostumes(_name).FirstOrDefault(_costume => _costume.unlockCost <= 0)?.saveName;
		}
		public string GetAssignedCostume(CharacterNames _name) {
			// An explicit assignment wins over the default.
			if (costumeMap.ContainsKey(_name)) {
				return costumeMap[_name];
			}
			return GetDefaultCostume(_name);
		}
		public void SetCostumeArtPrefab(Person _person) {
			CharacterNames name = GetCharacterName(_person.classSO);
			SetCostumeArtPrefab(_person.myArtPrefab, name);
		}
		public void SetCostumeArtPrefab(DialogWizard _wizard) {
			CharacterNames name = GetCharacterName(_wizard.classSO);
			SetCostumeArtPrefab(_wizard.myArtPrefab, name);
		}
		public void SetCostumeArtPrefab(Wizards.Perks.PerkSceneCharacter _character) {
			SetCostumeArtPrefab(_character.GetComponentInChildren<PersonArtPrefab>(), _character.character);
		}
		public void SetCostumeArtPrefab(PersonArtPrefab _artPrefab, CharacterNames _name) {
			// With no assigned costume this does nothing, and the art keeps its current look.
			if (_artPrefab != null && costumeMap.ContainsKey(_name)) {
				// A stored name may not exist on this art prefab, for example after a load; the
				// free default is used then.
				if (_artPrefab.IsValidCostumeName(costumeMap[_name])) {
					_artPrefab.ChangeToCostume(costumeMap[_name]);
				} else {
					_artPrefab.ChangeToCostume(GetDefaultCostume(_name));
				}
			}
		}
		/// <summary>
		/// Only costumes are reset; characterMap comes from prefabs and stays.
		/// </summary>
		public override void ClearSaveData() {
			costumeMap.Clear();
		}
		public void SaveData(IDataBlockRecorder _writer) {
			// When nothing is assigned, not even the section comment is written.
			if(costumeMap.Count > 0) {
				_writer.WriteComment("Costumes");
				foreach (KeyValuePair<CharacterNames, string> pair in costumeMap) {
					// Key example: a WitchCop entry is stored under "costumeWitchCop", the form
					// LoadData probes for.
					_writer.WriteData("costume" + pair.Key.ToString(), pair.Value);
				}
			}
		}
		public void LoadData(DataBlock _data) {
			// Cleared first so the loaded block replaces earlier choices rather than merging with
			// them.
			costumeMap.Clear();
			// Probes one key per enum value, None included; characters without a key go back to
			// the default costume.
			foreach (CharacterNames characterName in Enum.GetValues(typeof(CharacterNames))) {
				string key = "costume" + characterName.ToString();
				if (_data.ContainsKey(key)) {
					costumeMap.Add(characterName, _data.GetValueOrDefault(key, ""));
				}
			}
		}
		/// <summary>
		/// Loaded costumes stay in the map until AssignCostume or SetCostumeArtPrefab applies them.
		/// </summary>
		public void FinishLoadingData() {
		}
	}
}
