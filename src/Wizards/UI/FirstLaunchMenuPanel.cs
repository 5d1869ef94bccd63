using UnityEngine;
using TMPro;

namespace Wizards.UI
{
    /// <summary>
    /// Shown only in the privacy first-launch mode; opening it turns data collection on and saves
    /// that choice to the options data.
    /// </summary>
    public class FirstLaunchMenuPanel : PrivacyMenuPanel
    {
        public MainMenuButton playButton;

        public override void OnActivatePanel()
        {
            base.OnActivatePanel();

            //Set button text like a normal map node button
            playButton.myText.text = "OK";
            playButton.actionType = MainMenuButton.ButtonAction.Code;
            playButton.AssignAction(OnResumeClick);

            // Set initial value for data collection now that we have asked the player
            Managers.Analytics.EnableDataCollection( true );
            Managers.Save.SaveOptionsData();
        }

        public override bool ShouldBeActive(MenuMode _mode)
        {
            return _mode == MenuMode.privacyFirstLaunch;
        }

        public void OnResumeClick()
        {
            // Stamping the version and saving progress is what marks the first launch as done
            // before returning to the main menu.
            Managers.Progress.SetVersion();
            Managers.Save.SaveProgressData();
            MenuHelper.mainMenu.SetMenuMode(MenuMode.main, true);
        }
    }
}
