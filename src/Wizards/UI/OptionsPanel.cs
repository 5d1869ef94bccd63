/*
 * Options menu panel that, on every update, shows the privacy options button only when analytics
 * is enabled in the build.
 */
using UnityEngine;

namespace Wizards.UI
{
    public class OptionsPanel : AbstractMenuPanel
    {
        public MainMenuButton privacyOptionsButton;

        protected override void UpdatePanel()
        {
            base.UpdatePanel();
            
            privacyOptionsButton.gameObject.ChangeActive(Analytics.AnalyticsManager.analyticsEnabledInBuild);
        }

        public override bool ShouldBeActive(MenuMode _mode)
        {
            return _mode == MenuMode.options;
        }
    }
}
