/*
 * Shows mission generation progress as a whole percentage while the generator reports it is in
 * progress, and "Complete" once it is not; activation resets the display to 0%.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Wizards.UI
{
    public class GeneratorProgressPanel : AbstractMenuPanel
    {
        public TextMeshProUGUI progressText;

        public override bool ShouldBeActive(MenuMode _mode)
        {
            return _mode == MenuMode.generatorProgress;
        }

        public override void OnActivatePanel()
        {
            base.OnActivatePanel();

            SetText(0f);
        }

        protected override void UpdatePanel()
        {
            base.UpdatePanel();

            if ( Managers.MissionGen.InProgress )
            {
                SetText(Managers.MissionGen.Progress);
            }
            else
            {
                progressText.text = "Complete";
            }
        }

        void SetText( float _progress )
        {
            // Clamped and then floored, so 0.456 shows 45%, 1.3 shows 100% and -0.2 shows 0%.
            var progressVal = Mathf.FloorToInt(Mathf.Clamp01(_progress) * 100).ToString();
            progressText.text = "Progress: "+progressVal+"%";
        }
    }
}
