/*
 * Drives the outfits menu. On activation it rebuilds one button per unlocked character, or per
 * playable character in developer mode outside the outfit scene. It then moves five named
 * characters' buttons to the end in a fixed order and selects a character. Selecting a character
 * rebuilds the costume list sorted by cost, skips special costumes when the costume DLC is
 * unavailable, and re-clicks the costume already assigned so the scene shows it. An OutfitScene
 * located in Awake, if one exists, mirrors selections and costume changes, but AssignCostume only
 * reaches it while inOutfitScene is set. Rewind reloads the saved outfits and rebuilds both the
 * scene and the list.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Wizards.People;
using Wizards.People.Outfits;
using Wizards.SaveSystem;
using UnityEngine;

namespace Wizards.UI
{
    public class OutfitsPanel : AbstractMenuPanel
    {
        [Header("Prefabs")]
        public GameObject outfitCharacterButtonPrefab;
        public GameObject outfitButtonPrefab;
        
        [Header("UI Components")]
        public GameObject characterButtonPanel;
        public GameObject outfitButtonPanel;

        public TextMeshProUGUI confidenceLabel;

        public MainMenuButton rewindButton;

        /// <summary>
        /// Null when the loaded scene contains no OutfitScene; each use below checks for that
        /// first.
        /// </summary>
        private OutfitScene sceneCharacters;

        public float secondsTilRevertCostume = 0f;
        
        public CharacterNames selectedCharacter { get; private set; }

        public bool inOutfitScene { get; set; }
        /// <summary>
        /// Save name of the costume last sent to the scene. OutfitCostumeEntry.IsBeingShown
        /// compares its own costume against it.
        /// </summary>
        public string shownCostume;
            
        /// <summary>
        /// True only while the menu is in outfits mode and the outfit scene flag is set.
        /// </summary>
        public bool TimeShouldProgress => Managers.InGameMenu.MenuMode == MenuMode.outfits && inOutfitScene;

        private void Awake()
        {
            rewindButton.AssignAction(OnOutfitRewindClick);
            sceneCharacters = FindObjectOfType<OutfitScene>();
        }

        public override void OnActivatePanel()
        {
            base.OnActivatePanel();
            
            // Existing character buttons are removed before rebuilding, so repeated activations
            // don't stack extra buttons.
            characterButtonPanel.transform.DestroyChildren();

            // Ends as the last non-None character in list order, unless WitchCop is unlocked and
            // overrides it. With no characters it stays None, and SelectCharacter then builds no
            // costume list.
            CharacterNames lastUnlock = CharacterNames.None;
            IEnumerable<CharacterNames> characterList = Managers.Characters.UnlockedCharacterList;
            if (Managers.Debug.DeveloperMode() && !inOutfitScene)
            {
                // This list ignores unlock state, so in developer mode every playable character
                // gets a button.
                characterList = CharacterManager.PlayableCharacterList;
            }

            foreach (var unlockedCharacter in characterList)
            {
                if (unlockedCharacter != CharacterNames.None)
                {
                    var button = Instantiate(outfitCharacterButtonPrefab, characterButtonPanel.transform).GetComponent<OutfitCharacterButton>();
                    button.AssignCharacter(unlockedCharacter);
                    lastUnlock = unlockedCharacter;
                }
            }

            // This checks the real unlocked list, not characterList, so in developer mode WitchCop
            // is preselected only if it is actually unlocked.
            if (Managers.Characters.UnlockedCharacterList.Contains(CharacterNames.WitchCop))
            {
                lastUnlock = CharacterNames.WitchCop;
            }

            // reorder this character button to be at the end of the list
            MoveCharacterButton(CharacterNames.WitchCop);
            // Each call moves a button to the last position, so the row ends WitchCop, NavySeer,
            // NecroMedic, RiotPriest, Druid; a character without a button is simply skipped.
            MoveCharacterButton(CharacterNames.NavySeer);
            MoveCharacterButton(CharacterNames.NecroMedic);
            MoveCharacterButton(CharacterNames.RiotPriest);
            MoveCharacterButton(CharacterNames.Druid);
            SelectCharacter(lastUnlock);
            if (sceneCharacters != null)
            {
                sceneCharacters.Initialize( lastUnlock);
            }
        }

        protected override void UpdatePanel()
        {
            base.UpdatePanel();
            confidenceLabel.text = "Confidence " + Dev.TextInColour(Managers.ConfidencePoints.GetPoints(selectedCharacter).ToString(), Managers.UI.friendlyHealthColour);
        }

        private void OnOutfitRewindClick()
        {
            // set their outfits back to whats in the save
            Managers.Save.LoadOutfitData();
            
            // tell the scene to update all their clothes based on what we set
            if (sceneCharacters != null)
            {
                sceneCharacters.UpdateAllCostumes();
            }
            
            // rebuilds this panel to show the changes we made
            SelectCharacter(selectedCharacter);
            
            if (Managers.MetaMenu != null)
            {
                Managers.MetaMenu.UpdateButtonCounts();
            }
        }

        /// <summary>
        /// Visits every child button and moves each match to the end, or to the start when _toEnd
        /// is false. Calling it for several names in turn leaves them at the end in call order.
        /// </summary>
        private void MoveCharacterButton(CharacterNames _name, bool _toEnd = true)
        {
            foreach (Transform buttonObject in characterButtonPanel.transform)
            {
                OutfitCharacterButton characterButton = buttonObject.GetComponent<OutfitCharacterButton>();
                if (characterButton == null)
                {
                    Debug.Log("IsNull:" + buttonObject.name);
                }
                if (characterButton.character == _name)
                {
                    if (_toEnd)
                    {
                        buttonObject.SetAsLastSibling();
                    }
                    else
                    {
                        buttonObject.SetAsFirstSibling();
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns the first button whose character matches, or null when none was built, for
        /// example for a character that isn't unlocked.
        /// </summary>
        public OutfitCharacterButton GetButtonForChar(CharacterNames _name)
        {
            foreach (Transform child in characterButtonPanel.transform)
            {
                OutfitCharacterButton charButton = child.GetComponent<OutfitCharacterButton>();
                if (charButton.character == _name)
                {
                    return charButton;
                }
            }

            return null;
        }
        
        public void SelectCharacter(CharacterNames _character)
        {
            selectedCharacter = _character;
            // The costume list is rebuilt on every selection, so the selection also acts as a
            // refresh; None leaves it empty.
            outfitButtonPanel.transform.DestroyChildren();
            if (sceneCharacters != null)
            {
                sceneCharacters.SelectCharacter(_character);
            }

            if (selectedCharacter != CharacterNames.None)
            {
                string assignedCostume = Managers.Characters.GetAssignedCostume(_character);
                // Sorted cheapest first. LINQ OrderBy is stable, so costumes with equal cost keep
                // the manager's order.
                foreach (var costume in Managers.Characters.GetCharacterCostumes(selectedCharacter).OrderBy(c => c.unlockCost))
                {
                    // Special costumes are left out entirely, not shown as locked, when the
                    // costume DLC is unavailable.
                    if (costume.special && !Managers.Steam.CostumeDlcAvailable())
                    {
                        continue;
                    }
                    var costumeButton = Instantiate(outfitButtonPrefab, outfitButtonPanel.transform).GetComponent<OutfitCostumeEntry>();
                    costumeButton.AssignCostume(costume, _character);
                    if (costume.saveName == assignedCostume)
                    {
                        // Re-clicking the worn costume's entry assigns it again and previews it in
                        // the scene, which also updates shownCostume.
                        costumeButton.OnCostumeClick();
                    }
                }
            }
        }
        
        public void AssignCostume(CharacterNames _name, string _costumeName)
        {
            // Outside the outfit scene, or with no scene object, nothing is previewed and
            // shownCostume keeps its old value.
            if (inOutfitScene && sceneCharacters != null)
            {
                sceneCharacters.ChangeCostume( _name, _costumeName );
                shownCostume = _costumeName;
            }
        }

        public override bool ShouldBeActive(MenuMode _mode)
        {
            return _mode == MenuMode.outfits;
        }

        private void Update()
        {
        }
    }
}
