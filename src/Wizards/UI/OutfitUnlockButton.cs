/*
 * A button that unlocks the costume of its assigned OutfitCostumeEntry and always draws its text
 * in the UI manager's friendly health colour.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Wizards.UI
{
    public class OutfitUnlockButton : Button
    {
        OutfitCostumeEntry parent;

        protected override Color textColor
        {
            get { return Managers.UI.friendlyHealthColour; }
        }

        /// <summary>
        /// Must be called before a click, since OnClicked calls the parent's OnUnlockClick.
        /// </summary>
        public void AssignParent(OutfitCostumeEntry _parent)
        {
            parent = _parent;
        }

        protected override void OnClicked()
        {
            base.OnClicked();

            parent.OnUnlockClick();
        }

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
    }
}
