/*
 * Lets the player turn analytics data collection on or off, saving the choice with the options,
 * and opens the analytics privacy page. A flag set when that page opens makes the next regained
 * application focus force a remote settings update once.
 */
using TMPro;
using UnityEngine;
using Unity.Services.Analytics;
using Unity.Services.Core;

namespace Wizards.UI
{
    public class PrivacyMenuPanel : AbstractMenuPanel
    {
        public MainMenuButton dataCollectionToggle;
        public MainMenuButton dataPrivacyLinkButton;

        bool dataPrivacyPageOpened;

        void Awake()
        {
            dataPrivacyLinkButton.AssignAction(OnDataPrivacyClicked);
            dataCollectionToggle.AssignAction(OnDataCollectionToggleClicked);
        }

        protected override void UpdatePanel()
        {
            base.UpdatePanel();

            // Rebuilt on every update, so the label always matches the current setting.
            dataCollectionToggle.myText.text = $"Send Analytics Data: {(Managers.Analytics.DataCollectionEnabled ? "Enabled" : "Disabled")}";
        }

        public override bool ShouldBeActive(MenuMode _mode) => (_mode == MenuMode.privacy);

        public void OnDataCollectionToggleClicked()
        {
            // Inverts the current state; the options save runs after it, so the choice persists.
            bool enabled = Managers.Analytics.DataCollectionEnabled ? false : true;
            Managers.Analytics.EnableDataCollection(enabled);
            Managers.Save.SaveOptionsData();
        }

        public void OnDataPrivacyClicked()
        {
            OpenDataPrivacyURL(AnalyticsService.Instance.PrivacyUrl);
        }

        void OpenDataPrivacyURL(string url)
        {
            Application.OpenURL(url);
            // Marks that the browser was opened, so the focus handler knows to refresh when the
            // player returns.
            dataPrivacyPageOpened = true;
        }

        void OnApplicationFocus(bool hasFocus)
        {
            // Runs only on regaining focus after the page was opened, and resets the flag so it
            // runs once per opening.
            if (!hasFocus || !dataPrivacyPageOpened)
                return;
            dataPrivacyPageOpened = false;
            // Check if remote config value changed after focus back from data privacy page
            RemoteSettings.ForceUpdate();
        }
    }
}
