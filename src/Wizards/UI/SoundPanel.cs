/*
 * Shows six volume sliders, fills them from the sound manager's stored settings on activation, and
 * writes them back on every refresh. Every slider change also saves the options data. The
 * commentary slider is hidden on activation, and UpdatePanel shows it only when the commentary DLC
 * is available.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Wizards.UI
{
    public class SoundPanel : AbstractMenuPanel
    {
        public SliderButton master;
        public SliderButton gameplay;
        public SliderButton ambient;
        public SliderButton dialog;
        public SliderButton music;
        public SliderButton commentary;

        public override bool ShouldBeActive(MenuMode _mode)
        {
            return _mode == MenuMode.soundOptions;
        }

        public override void OnActivatePanel()
        {
            base.OnActivatePanel();
            
            // All sliders share one handler, so any change copies all six values and saves.
            master.AssignChangeAction(OnChanged);
            gameplay.AssignChangeAction(OnChanged);
            ambient.AssignChangeAction(OnChanged);
            dialog.AssignChangeAction(OnChanged);
            music.AssignChangeAction(OnChanged);
            commentary.AssignChangeAction(OnChanged);

            // Setting Value does not call the change action, so showing the stored volumes saves
            // nothing.
            master.Value = Managers.Sound.masterVolumeSetting;
            gameplay.Value = Managers.Sound.effectVolumeSetting;
            ambient.Value = Managers.Sound.ambientVolumeSetting;
            dialog.Value = Managers.Sound.dialogueVolumeSetting;
            music.Value = Managers.Sound.musicVolumeSetting;
            commentary.Value = Managers.Sound.commentaryVolumeSetting;

            // Hidden at first; UpdatePanel shows it on its next run if the DLC check passes.
            commentary.gameObject.SetActive(false);
        }

        /// <summary>
        /// Copies every slider into the sound manager, including the commentary one even while it
        /// is hidden.
        /// </summary>
        void GetValuesFromUI()
        {
            Managers.Sound.masterVolumeSetting = master.Value;
            Managers.Sound.effectVolumeSetting = gameplay.Value;
            Managers.Sound.ambientVolumeSetting = ambient.Value;
            Managers.Sound.dialogueVolumeSetting = dialog.Value;
            Managers.Sound.musicVolumeSetting = music.Value;
            Managers.Sound.commentaryVolumeSetting = commentary.Value;
        }

        protected override void UpdatePanel()
        {
            // Runs on each refresh without saving; saving happens only in OnChanged.
            GetValuesFromUI();
            commentary.gameObject.SetActive(Managers.Steam.CommentaryDlcAvailable());
        }

        public void OnChanged()
        {
            GetValuesFromUI();
            Managers.Save.SaveOptionsData();
        }
    }
}
