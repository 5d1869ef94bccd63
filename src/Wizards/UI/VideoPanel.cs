/*
 * Lets the player choose the resolution, quality level, fullscreen mode, VSync and a frame limit,
 * and holds those choices until Apply is pressed. OnActivatePanel fills the resolution and quality
 * lists and copies the live fullscreen, VSync and frame rate settings into fields. The click
 * handlers change only those fields, and UpdatePanel relabels the buttons and enables Apply
 * whenever anything differs from the live settings. OnApplyClick pushes everything to Unity and
 * saves the options one frame later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Wizards.UI
{
    public class VideoPanel : AbstractMenuPanel
    {
        /// <summary>
        /// Resolutions smaller than 1000 by 700, for example 800 x 600, are left out of the list.
        /// </summary>
        static readonly int minWidth = 1000;
        static readonly int minHeight = 700;

        public MainMenuButton fullscreenButton;
        public MainMenuButton vsyncButton;
        public MainMenuButton frameLimitButton;
        public MainMenuButton applyButton;
        public ListButton resolutionList;
        public ListButton qualityList;

        /// <summary>
        /// Pending choices, which take effect only in OnApplyClick.
        /// </summary>
        FullScreenMode selectedFullscreen;
        int selectedVSync;
        int selectedFrameLimit;

        void Awake()
        {
            fullscreenButton.AssignAction(OnFullscreenClick);
            vsyncButton.AssignAction(OnVSyncClick);
            frameLimitButton.AssignAction(OnFrameLimitClick);
            applyButton.AssignAction(OnApplyClick);
        }

        public override bool ShouldBeActive(MenuMode _mode)
        {
            return _mode == MenuMode.videoSettings;
        }

        public override void OnActivatePanel()
        {
            base.OnActivatePanel();

            // Distinct uses ScreenResolution equality on width and height only, so one size at two
            // refresh rates, such as 1920 x 1080 at 60 and 144 Hz, becomes a single entry.
            var validResolutions = Screen.resolutions.Select(_res => ScreenResolution.FromResolution(_res))
                .Distinct().Where(_res => _res.width >= minWidth && _res.height >= minHeight);
            var currentResolution = ScreenResolution.GetCurrent();

            bool currentResolutionIsValid = false;
            var entries = new List<ListButton.ListEntry>();
            foreach (var res in validResolutions)
            {
                entries.Add(new ListButton.ListEntry(res.ToString(), res));
                if (res == currentResolution) currentResolutionIsValid = true;
            }
            // A current size missing from the filtered list, such as a resized window, is appended
            // so the list can still show it.
            if (!currentResolutionIsValid)
            {
                // custom game window size
                entries.Add(new ListButton.ListEntry(currentResolution.ToString(), currentResolution));
            }

            resolutionList.SetEntries(entries);
            resolutionList.Value = ScreenResolution.GetCurrent();
            var qualityEntries = new List<ListButton.ListEntry>();
            for (int i = 0; i < QualitySettings.names.Count(); i++)
            {
                // Each quality entry's value is its index, which is what SetQualityLevel takes on
                // apply.
                qualityEntries.Add(new ListButton.ListEntry(QualitySettings.names[i], i));
            }
            qualityList.SetEntries(qualityEntries);
            qualityList.Value = QualitySettings.GetQualityLevel();

            selectedFullscreen = Screen.fullScreenMode;
            selectedVSync = QualitySettings.vSyncCount;
            // A value of -1 means no frame limit and is shown as "unlimited".
            selectedFrameLimit = Application.targetFrameRate;
        }

        protected override void UpdatePanel()
        {
            fullscreenButton.SetLabel(selectedFullscreen.HumanReadable());
            vsyncButton.SetLabel("VSync: " + (selectedVSync == 0 ? "Disabled" : "Enabled"));
            string frameLimitText;
            // With VSync on, the frame limit button reads "VSync" and is disabled.
            if (selectedVSync != 0) 
                frameLimitText = "VSync";
            else if (selectedFrameLimit == -1)
                frameLimitText = "unlimited";
            else 
                frameLimitText = selectedFrameLimit.ToString();

            frameLimitButton.SetLabel("Frame Limit: " + frameLimitText);
            frameLimitButton.SetButtonEnabled(selectedVSync == 0);

            applyButton.SetButtonEnabled(AnythingChanged());
        }

        public void OnFullscreenClick()
        {
            selectedFullscreen = selectedFullscreen.NextMode();
        }

        public void OnVSyncClick()
        {
            selectedVSync = selectedVSync == 0 ? 1 : 0;
        }

        public void OnFrameLimitClick()
        {
            // IndexOf gives -1 for a value that is not an option, so the next index is 0 and the
            // cycle restarts at the first option; the last option also wraps to 0.
            var index = Array.IndexOf(VideoSaveSettings.frameLimitOptions, selectedFrameLimit);
            index = (index + 1) % VideoSaveSettings.frameLimitOptions.Length;
            selectedFrameLimit = VideoSaveSettings.frameLimitOptions[index];
        }

        public void OnApplyClick()
        {
            Screen.SetResolution(resolutionList.ValueAs<ScreenResolution>().width, resolutionList.ValueAs<ScreenResolution>().height, selectedFullscreen);
            QualitySettings.SetQualityLevel(qualityList.ValueAs<int>());
            QualitySettings.vSyncCount = selectedVSync;
            
            if (selectedVSync == 0) // VSync overrides frame target
            {
                Application.targetFrameRate = selectedFrameLimit;
            }
            else
            {
                // The pending limit is also set to -1 so that AnythingChanged matches the live
                // value after applying with VSync on.
                Application.targetFrameRate = -1;
                selectedFrameLimit = -1;
            }

            StartCoroutine(SaveRoutine());
            Managers.Analytics.OptionsEvent();

            // Clearing the flags leaves AnythingChanged comparing only the other fields until a
            // list changes again.
            resolutionList.hasChanged = false;
            qualityList.hasChanged = false;
        }

        /// <summary>
        /// Waits one frame before saving so the save follows the settings applied in OnApplyClick;
        /// Screen.SetResolution takes effect at the end of the frame.
        /// </summary>
        IEnumerator SaveRoutine()
        {
            yield return null;
            Managers.Save.SaveOptionsData();
        }

        bool AnythingChanged()
        {
            // The lists report changes through their own flags, while the other three fields are
            // compared with the live Unity values.
            return resolutionList.hasChanged || qualityList.hasChanged ||
                   selectedFullscreen != Screen.fullScreenMode ||
                   selectedVSync != QualitySettings.vSyncCount ||
                   selectedFrameLimit != Application.targetFrameRate;
        }

        /// <summary>
        /// A screen size without refresh rate, used as the resolution list value and compared by
        /// width and height alone.
        /// </summary>
        public struct ScreenResolution : IEquatable<ScreenResolution>
        {
            public int width;
            public int height;

            public static ScreenResolution GetCurrent()
            {
                return new ScreenResolution() { width = Screen.width, height = Screen.height };
            }

            public static ScreenResolution FromResolution(Resolution _res)
            {
                return new ScreenResolution() { width = _res.width, height = _res.height };
            }

            public bool IsCurrent()
            {
                return Equals(GetCurrent());
            }

            public override bool Equals(object obj)
            {
                if (obj is ScreenResolution other)
                    return Equals(other);
                return false;
            }

            public bool Equals(ScreenResolution other)
            {
                return width == other.width && height == other.height;
            }

            public static bool operator ==(ScreenResolution a, ScreenResolution b)
            {
                return a.Equals(b);
            }

            public static bool operator !=(ScreenResolution a, ScreenResolution b)
            {
                return !(a.Equals(b));
            }

            public override int GetHashCode()
            {
                // Combines width and then height by multiply-and-add; unchecked lets overflow wrap
                // instead of throwing.
                unchecked
                {
                    var hashCode = 1263118649;
                    hashCode = hashCode * -1521134295 + width.GetHashCode();
                    hashCode = hashCode * -1521134295 + height.GetHashCode();
                    return hashCode;
                }
            }
            public override string ToString()
            {
                // Example: a width of 1920 and a height of 1080 is shown as "1920 x 1080".
                return width + " x " + height;
            }
        }
    }
}
