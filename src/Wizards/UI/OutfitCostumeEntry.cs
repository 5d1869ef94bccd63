/*
 * Represents one costume row for one character in the outfits list; OutfitsPanel creates it and
 * fills it through AssignCostume. Its flags are recomputed on every read from the
 * confidence-point, character, menu and progress managers. This lets Update show the unlock button
 * only for a costume that is not unlocked, not held back by progress, and affordable. Clicking an
 * unlocked costume assigns it to the character and previews it. Unlocking spends the cost,
 * refreshes the meta menu counts and then goes through the same click path.
 */
using System.Linq;
using TMPro;
using Wizards.SaveSystem;
using UnityEngine;

namespace Wizards.UI
{
    public class OutfitCostumeEntry : MonoBehaviour
    {
        public OutfitSelectButton costumeButton;
        public OutfitUnlockButton unlockButton;

        public Costume costume { get; private set; }
        public People.CharacterNames character { get; private set; }

        public bool Unlocked
        {
            // A costume counts as unlocked if it was bought, is currently worn, or costs nothing.
            // For example, a costume with unlockCost 0 is unlocked without any purchase.
            get => Managers.ConfidencePoints.IsCostumeUnlocked(character, costume.saveName) || IsSelected || costume.unlockCost <= 0;
        }

        public bool CanAfford
        {
            // IsLocked is checked first, so a costume held back by progress is never affordable.
            // Otherwise, for example, 30 points against a cost of 40 gives false, and 40 against
            // 40 gives true.
            get => !IsLocked() && !(Managers.ConfidencePoints.GetPoints(character) < costume.unlockCost);
        }

        public bool IsSelected
        {
            get => Managers.Characters.GetAssignedCostume(character) == costume.saveName;
        }

        public bool IsBeingShown
        {
            get => Managers.InGameMenu.outfitsPanel.shownCostume == costume.saveName;
        }

        private void Awake()
        {
            unlockButton.AssignParent(this);
            costumeButton.AssignParent(this);
        }

        private void Update()
        {
            // Re-evaluated every frame, so the button appears or disappears as soon as points,
            // progress or the assigned costume change.
            unlockButton.gameObject.SetActive(!Unlocked && CanAfford && !IsLocked());
        }

        public void PreviewCostume()
        {
            Managers.InGameMenu.outfitsPanel.AssignCostume(character, costume.saveName);
        }

        /// <summary>
        /// Locked means not unlocked and listed among the unlockable costumes whose progress unlock
        /// has not happened. A costume missing from that list is never locked and is only gated by
        /// its price.
        /// </summary>
        public bool IsLocked()
        {
            if (Unlocked)
            {
                return false;
            }

            var maybeUnlockable = Managers.Progress.AllUnlockableCostumes.FirstOrDefault(
                _unlockable => _unlockable.characterName == character && _unlockable.costumeName == costume.saveName);
            return maybeUnlockable != null && !maybeUnlockable.unlocked;
        }

        public void AssignCostume(Costume _costume, People.CharacterNames _character)
        {
            costume = _costume;
            character = _character;
            costumeButton.myText.text = _costume.displayName;
            costumeButton.costLabel.text = _costume.unlockCost.ToString();
        }

        public void OnCostumeClick()
        {
            // Clicks on locked costumes are ignored. SelectCharacter also calls this to re-apply
            // the costume the character already wears.
            if (!IsLocked())
            {
                Managers.Characters.AssignCostume(character, costume.saveName);
                Managers.InGameMenu.outfitsPanel.AssignCostume(character, costume.saveName);
            }
        }

        public void OnUnlockClick()
        {
            // The cost is spent here; the click path below still checks IsLocked before assigning
            // the costume.
            Managers.ConfidencePoints.UnlockCostume(character, costume.saveName, costume.unlockCost);
            
            if(Managers.MetaMenu != null)
                Managers.MetaMenu.UpdateButtonCounts();
            
            OnCostumeClick();
        }
    }
}
