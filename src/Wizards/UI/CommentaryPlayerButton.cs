/*
 * A main-menu button for the commentary player that can swap between two icons, stays visible
 * while active in the hierarchy, and draws its border only when clickable.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Wizards.UI
{
    public class CommentaryPlayerButton : MainMenuButton
    {
        public Image mainIcon;
        public Image altIcon;

        /// <summary>
        /// Does nothing unless both icons are assigned. Otherwise exactly one of the two is active,
        /// with the alternate shown when _show is true.
        /// </summary>
        public void ShowAltIcon(bool _show)
        {
            if (altIcon != null && mainIcon != null)
            {
                if (_show)
                {
                    altIcon.gameObject.SetActive(true);
                    mainIcon.gameObject.SetActive(false);
                }
                else
                {
                    altIcon.gameObject.SetActive(false);
                    mainIcon.gameObject.SetActive(true);
                }
            }
        }

        protected override bool ShouldBeVisible()
        {
            return gameObject.activeInHierarchy;
        }

        protected override bool ShouldShowBorder()
        {
            return clickable;
        }
    }
}
