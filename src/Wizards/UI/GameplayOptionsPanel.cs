/*
 * Drives the gameplay options menu, where each button flips one setting held by a manager and
 * saves the options data at once. UpdatePanel rebuilds every button label from the current manager
 * values, so the labels follow the toggles without extra state. The developer commentary button is
 * shown only while the commentary DLC is reported available. Toggling commentary during a gameplay
 * stage raises a popup at most once per panel activation, and while that popup is active every
 * option button and the Back button are disabled until its OK button closes it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Wizards.UI
{
    public class GameplayOptionsPanel : AbstractMenuPanel
    {
        public MainMenuButton screenshakeButton;
        public MainMenuButton highVisLaserButton;
        public MainMenuButton readableFontButton;
        public MainMenuButton devCommentaryButton;
        public MainMenuButton backButton;

        public GameObject commentaryPopup;
        public MainMenuButton popupOkButton;

        /// <summary>
        /// True once the commentary popup has been shown since the panel was last activated; it
        /// stops the popup reappearing on repeated toggles.
        /// </summary>
        bool hasShownPopup;

        void Awake()
        {
            screenshakeButton.AssignAction(OnScreenshakeClick);
            highVisLaserButton.AssignAction(OnHighVisLaserClick);
            readableFontButton.AssignAction(OnReadableFontClick);
            devCommentaryButton.AssignAction(OnDevCommentaryClick);
            // Starts hidden; UpdatePanel decides its visibility from DLC availability.
            devCommentaryButton.gameObject.SetActive(false);
            popupOkButton.AssignAction(OnPopupOkClick);

            hasShownPopup = false;
            commentaryPopup.SetActive(false);
        }

        public override bool ShouldBeActive(MenuMode _mode)
        {
            return _mode == MenuMode.gameplayOptions;
        }

        public override void OnActivatePanel()
        {
            base.OnActivatePanel();

            // Cleared on each activation, so every visit to the panel can show the popup once
            // more.
            hasShownPopup = false;
        }

        protected override void UpdatePanel()
        {
            screenshakeButton.SetLabel(Managers.Camera.enableScreenshake ? "Screenshake: enabled" : "Screenshake: disabled");
            highVisLaserButton.SetLabel(Managers.Options.highVisLaserSights ? "Laser sights: white" : "Laser sights: red");
            readableFontButton.SetLabel(Managers.Font.useReadableFont ? "Dialog font: plain" : "Dialog font: typewriter");
            if ( Managers.Steam.CommentaryDlcAvailable() )
            {
                devCommentaryButton.gameObject.SetActive(true);
                devCommentaryButton.SetLabel(Managers.Options.CommentaryEnabled ? "Developer Commentary: enabled" : "Developer Commentary : disabled");
            }
            else
            {
                devCommentaryButton.gameObject.SetActive(false);
            }

            //Disable buttons while the Commentary popup is up
            bool buttonsEnabled = !commentaryPopup.activeInHierarchy;
            // popupOkButton is not in this list, so it stays usable and is the way to close the
            // popup and re-enable the rest.
            screenshakeButton.SetButtonEnabled(buttonsEnabled);
            highVisLaserButton.SetButtonEnabled(buttonsEnabled);
            readableFontButton.SetButtonEnabled(buttonsEnabled);
            devCommentaryButton.SetButtonEnabled(buttonsEnabled);
            backButton.SetButtonEnabled(buttonsEnabled);
        }

        public void OnScreenshakeClick()
        {
            // Each toggle flips the value, saves straight away and sends an analytics event; the
            // font toggle below sends no event.
            Managers.Camera.enableScreenshake = !Managers.Camera.enableScreenshake;
            Managers.Save.SaveOptionsData();
            Managers.Analytics.OptionsEvent();
        }

        public void OnHighVisLaserClick()
        {
            Managers.Options.highVisLaserSights = !Managers.Options.highVisLaserSights;
            Managers.Save.SaveOptionsData();
            Managers.Analytics.OptionsEvent();
        }

        public void OnSkipDialogClick()
        {
            Managers.Options.skipAllDialog = !Managers.Options.skipAllDialog;
            Managers.Save.SaveOptionsData();
            Managers.Analytics.OptionsEvent();
        }

        public void OnReadableFontClick()
        {
            Managers.Font.useReadableFont = !Managers.Font.useReadableFont;
            Managers.Save.SaveOptionsData();
            TextMeshFontAssigner.ReassignFonts();
        }

        #region Commentary DLC stuff

        void OnDevCommentaryClick()
        {
            Managers.Options.developerCommentary = !Managers.Options.developerCommentary;
            Managers.Save.SaveOptionsData();

            // Fires whether the toggle turned commentary on or off; for example, toggling twice
            // during gameplay shows the popup only on the first click.
            if ( !hasShownPopup && Managers.Stage.loadedStageType==Stages.StageType.Gameplay )
            {
                commentaryPopup.gameObject.SetActive(true);
                hasShownPopup = true;
            }
        }

        void OnPopupOkClick()
        {
            // Also set here so a popup closed with OK does not come back until the panel is
            // activated again.
            hasShownPopup = true;
            commentaryPopup.gameObject.SetActive(false);
        }

        #endregion
    }
}
