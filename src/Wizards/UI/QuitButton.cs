/*
 * Main-menu quit button whose context message shows when the game was last saved.
 */
using UnityEngine;

namespace Wizards.UI
{
    public class QuitButton : MainMenuButton
    {
        public override string ContextMessage
        {
            get
            {
                // The format is 24-hour time followed by year-month-day under a fixed en-US
                // culture, so output does not vary with the machine's locale. Returns null before
                // any save.
                return Managers.TotalTime.hasSaved ? "Last Saved " + Managers.TotalTime.lastSavedTime.ToString("H:mm yyyy-MM-dd", new System.Globalization.CultureInfo("en-US")) : null;
            }
        }
    }
}
