/*
 * Main-menu button that is visible only in title card mode and while active in the hierarchy.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Wizards.UI
{
    public class TitleCardButton : MainMenuButton
    {
        protected override bool ShouldBeVisible()
        {
            return Mode.TitleCard() && gameObject.activeInHierarchy;
        }
    }
}
