/*
 * Lets the player replace a level's wizards before playing. On activation it builds one selection
 * slot per replaceable wizard, numbered from 1 and preset to that wizard's character, or plays the
 * level straight away when there are none. OnStart pairs slot i with replaceable wizard i and
 * records a prefab replacement for each pair where both prefab names exist. It then tags the
 * replacements with the level's save string and starts the level.
 */
using System.Linq;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Wizards.People;
using Wizards.SaveSystem;

namespace Wizards.UI
{
	public class MissionCharacterSelectPanel : AbstractMenuPanel
	{
        public Transform characterSelectContainer;
		public MainMenuButton StartButton;
		public GameObject characterSelectPrefab;

		private List<MissionCharacterSelectSlot> selectionSlots;

		public override bool ShouldBeActive(MenuMode _mode)
		{
			return _mode == MenuMode.missionCharacterSelect;
		}

		/// <summary>
		/// A wizard is replaceable unless it is flagged as not replaceable in flashbacks, dead at
		/// the start of the level, or ignoring hard starting mana. Slots and wizards are paired by
		/// index, which relies on OnActivatePanel and OnStart enumerating the same wizards in the
		/// same order.
		/// </summary>
		public static IEnumerable<Wizard> ReplaceableWizards => Lists.Wizards.Where(_wiz => !_wiz.flashbackCannotReplace && !_wiz.deadAtStartOfLevel && !_wiz.ignoreHardStartingMana);

		public override void OnActivatePanel()
		{
			base.OnActivatePanel();

			this.selectionSlots = new List<MissionCharacterSelectSlot>();
			this.StartButton.AssignAction(this.OnStart);
			Dev.DestroyChildren(this.characterSelectContainer);

			int i = 1;
			foreach(Wizard _buildingWizard in ReplaceableWizards)
			{
				var level = GameObject.Instantiate(this.characterSelectPrefab, this.characterSelectContainer)
						.GetComponent<MissionCharacterSelectSlot>();
				
				level.Initialize(i++, Managers.Characters.GetCharacterName(_buildingWizard));
				this.selectionSlots.Add(level);
			}

			if(this.selectionSlots.Count() == 0)
			{
				Managers.Level.PlayCurrentLevel();
			}
			else
			{
				// Replacements from an earlier run are cleared only when slots exist; with no
				// slots the level has already started.
				Managers.Level.replacements.Clear();
				Managers.Level.replacementLevelName = "";
			}
		}

		public void OnStart()
		{
			var builtInWizards = new List<Wizard>((ReplaceableWizards));
			var builtInNames = new HashSet<CharacterNames>(builtInWizards.Select(_wiz => _wiz.classSO.character));
			var newNames = new HashSet<CharacterNames>();
			Managers.Level.replacements.Clear();
			for(int i = 0; i < this.selectionSlots.Count; i++)
			{
				if(i >= builtInWizards.Count)
				{
					throw new System.IndexOutOfRangeException($"More Selection Slots:{this.selectionSlots.Count} than wizards:{builtInWizards.Count}");
				}
				var prefabName = builtInWizards[i].GetComponent<PrefabSaveBehaviour>()?.prefabName;
				
				Person _prefab = Managers.Characters.GetCharacterPrefab(this.selectionSlots[i].selectedCharacter);
				
				newNames.Add(_prefab.classSO.character);
				var replacementPrefabName = _prefab.GetComponent<PrefabSaveBehaviour>()?.prefabName;
				
				if(!string.IsNullOrEmpty(prefabName) && !string.IsNullOrEmpty(replacementPrefabName))
				{
					Managers.Level.replacements.Add(new LevelManager.CharacterReplacement(prefabName, replacementPrefabName));
				}
			}
			Managers.Level.replacementLevelName = Managers.Level.currentFile.GetSaveDataString();
			// In a campaign flashback, the achievement is set only when no chosen character
			// matches any of the level's own characters, for example when every wizard is swapped
			// for a different class.
			if(Managers.Level.InCampaignFlashback &&
			   !builtInNames.Intersect(newNames).Any())
			{
				Managers.Steam.SetAchievement("ACH_REVISION");
			}
			
			Managers.Level.PlayCurrentLevel();
		}
	}
}
