/*
 * An outfit entry button that colours its background, cost label and text by the owning costume
 * entry's state. A click equips an owned costume or previews one that is not locked.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using TMPro;

namespace Wizards.UI
{
    public class OutfitSelectButton : Button
    {
        public TextMeshProUGUI costLabel;
        public Color unaffordableColor;
        public Color unownedBackgroundColour;

        OutfitCostumeEntry parent;

        public AudioClip previewSound;
        public Color wornTextColour;
        [FormerlySerializedAs("costColourIfWorn")]
        public Color costColourIfOwned;
        public Color costColourIfAffordable;
        public Color costColourIfUnaffordable;

        public void AssignParent(OutfitCostumeEntry _parent)
        {
            parent = _parent;
        }

        /// <summary>
        /// The background is set before base.Update. The cost label then turns "Equipped", "Locked"
        /// or blank, in that order of priority, and otherwise keeps whatever text it already holds.
        /// </summary>
        protected override void Update()
        {
            bool _unlocked = parent.Unlocked;

            bool _isLocked = parent.IsLocked();

            bool _affordable = parent.CanAfford;

            newBackground.color = _unlocked ? Color.black : unownedBackgroundColour;

            base.Update();

            // Owned costumes count as affordable here, so their cost colour never shows as
            // unaffordable.
            costLabel.color = _unlocked || _affordable ? costColourIfAffordable : costColourIfUnaffordable;

            if (parent.IsSelected)
            {
                costLabel.text = "Equipped";
                costLabel.color = wornTextColour;
            }
            else if (_isLocked == true)
            {
                costLabel.text = "Locked";
            }
            else if (_unlocked == true)
            {
                costLabel.text = "";
            }
        }

        /// <summary>
        /// Checks in priority order: currently shown, owned, locked, available or affordable, and
        /// otherwise unaffordable. An outfit that is both owned and shown takes the active colour.
        /// </summary>
        protected override void UpdateTextColour()
        {
            if (myText != null)
            {
                if (parent.IsBeingShown)
                {
                    myText.color = activeColour;
                }
                else if (parent.Unlocked)
                {
                    myText.color = costColourIfOwned;
                }
                else if (parent.IsLocked())
                {
                    myText.color = costColourIfUnaffordable;
                }
                else if (IsAvailable() || parent.CanAfford)
                {
                    myText.color = textColor;
                }
                else
                {
                    myText.color = unaffordableColor;
                }
            }
        }

        protected override bool ShouldShowBorder()
        {
            return isHovering;
        }

        /// <summary>
        /// Owned costumes are equipped through the base click and OnCostumeClick. Unowned but not
        /// locked costumes are previewed with a sound. Locked costumes ignore the click.
        /// </summary>
        protected override void OnClicked()
        {
            if (parent.Unlocked)
            {
                base.OnClicked();

                parent.OnCostumeClick();
            }
            else if (!parent.IsLocked())
            {
                parent.PreviewCostume();
                Managers.Sound.PlaySound(previewSound, SoundType.Gameplay);
            }
        }

        /// <summary>
        /// Calls OnHover(false) in place of the base enter handler.
        /// </summary>
        protected override void OnHoverEnter()
        {
            base.OnHover(false);
        }

        protected override void OnHoverExit()
        {
            base.OnHoverExit();
        }

        protected override bool ShouldBeVisible()
        {
            return gameObject.activeInHierarchy;
        }

        public override bool IsAvailable()
        {
            return base.IsAvailable();
        }
    }
}
