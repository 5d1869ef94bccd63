/*
 * Lists every named control as a ControlBindingEntry, rebuilt on each activation, and lets the
 * player reset all bindings to their defaults. While the input manager reports a rebind in
 * progress, UpdatePanel shows an overlay naming the control, the device and the cancel icon.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Wizards.UI
{
    public class RebindControlsPanel : AbstractMenuPanel
    {
        /// <summary>
        /// Placeholder {0} takes the rebind name and {1} the rebind device, each shown in white.
        /// </summary>
        static string RebindFormat = "Binding <color=white>{0}</color> for <color=white>{1}</color>";

        public ControlBindingEntry entryPrefab;
        public Transform bindingEntryContainer;

        public MainMenuButton resetButton;

        public GameObject rebindOverlay;
        public TMPro.TextMeshProUGUI rebindMessage;
        public Image cancelIcon;

        public override bool ShouldBeActive(MenuMode _mode)
        {
            return _mode == MenuMode.controlRebind;
        }

        public override void OnActivatePanel()
        {
            base.OnActivatePanel();

            resetButton.AssignAction(OnResetClicked);

            // Old entries are destroyed first so repeated activations do not stack duplicates.
            Dev.DestroyChildren(bindingEntryContainer);

            foreach (string controlName in Managers.Input.ControlNames)
            {
                ControlBindingEntry newOption = Instantiate(entryPrefab, bindingEntryContainer);
                newOption.SetControl(controlName);
            }
        }

        public void OnResetClicked()
        {
            Managers.Input.ResetControls();
            UpdateAllBindings();
        }

        public void UpdateAllBindings()
        {
            // GetComponentsInChildren skips inactive objects by default, so only active entries
            // are refreshed.
            foreach (ControlBindingEntry entry in GetComponentsInChildren<ControlBindingEntry>())
            {
                entry.UpdateBindings();
            }
        }

        protected override void UpdatePanel()
        {
            base.UpdatePanel();

            if (Managers.Input.RebindInProgress)
            {
                rebindMessage.text = string.Format(RebindFormat, Managers.Input.RebindName, Managers.Input.RebindDevice);
                cancelIcon.sprite = Managers.Input.CancelRebindSprite;
                if (!rebindOverlay.gameObject.activeInHierarchy)
                {
                    rebindOverlay.gameObject.SetActive(true);
                    // The layout is rebuilt when the overlay first appears so the new message is
                    // sized correctly in that frame.
                    LayoutRebuilder.ForceRebuildLayoutImmediate(rebindOverlay.GetComponent<RectTransform>());
                }
            }
            else
            {
                rebindOverlay.gameObject.SetActive(false);
            }
        }
    }
}
