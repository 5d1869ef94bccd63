/*
 * Runs the control options menu. On activation it wires up the two confirm buttons and the preset
 * toggle, refreshes their labels and the helper graphics for click and stick modes, and picks
 * which preset group to show. The confirm buttons flip flags on the input manager, relabel
 * themselves and save the options. The preset toggle switches between the mouse and gamepad preset
 * containers, which are never active together after ShowGamepadPresets runs.
 */
using TMPro;
using UnityEngine;
using Wizards.Controls;

namespace Wizards.UI {
    public class ControlOptionsPanel : AbstractMenuPanel {

        public MainMenuButton presetToggleButton;
        public GameObject mousePresetsContainer;
        public GameObject rightOrderHelper;
        public GameObject leftDelesectHelper;
        public GameObject leftOrderHelper;
        public GameObject gamepadPresetsContainer;
        public GameObject leftCursorHelper;
        public GameObject rightCursorHelper;

        public MainMenuButton endTurnConfirmButton;
        public MainMenuButton skipDialogConfirmButton;

        public override void OnActivatePanel() {
            base.OnActivatePanel();
            endTurnConfirmButton.AssignAction(OnEndTurnConfirmClick);
            skipDialogConfirmButton.AssignAction(OnSkipDialogConfirmClick);
            presetToggleButton.AssignAction(OnPresetToggleClick);
            UpdateConfirmButtonText();
            UpdateControlButtonHelper();

            // The panel opens on gamepad presets when the current control for the MenuSelect
            // action is a gamepad, and on mouse presets otherwise.
            ShowGamepadPresets(Managers.Input.CurrentControlIsDevice("MenuSelect", InputManager.Device.Gamepad));
        }

        public void OnPresetToggleClick() {
            // Passing the mouse container's active state flips the view: if mouse presets are
            // showing, gamepad presets come next, and the reverse.
            ShowGamepadPresets(mousePresetsContainer.activeSelf);
        }

        private void ShowGamepadPresets(bool _showGamepad) {
            if (_showGamepad) {
                gamepadPresetsContainer.SetActive(true);
                mousePresetsContainer.SetActive(false);
                // The toggle label names the group the next click will switch to, not the group
                // currently on screen.
                presetToggleButton.myText.text = "Mouse Presets";
            }
            else {
                gamepadPresetsContainer.SetActive(false);
                mousePresetsContainer.SetActive(true);
                presetToggleButton.myText.text = "Gamepad Presets";
            }
        }

        public void OnEndTurnConfirmClick() {
            // The flag is toggled first, so both the relabel and the saved options reflect the new
            // value.
            Managers.Input.endTurnConfirm = !Managers.Input.endTurnConfirm;
            UpdateConfirmButtonText();
            Managers.Save.SaveOptionsData();
        }

        public void OnSkipDialogConfirmClick() {
            // Works the same way as the end-turn toggle, but for the skip-dialog confirmation
            // flag.
            Managers.Input.skipDialogConfirm = !Managers.Input.skipDialogConfirm;
            UpdateConfirmButtonText();
            Managers.Save.SaveOptionsData();
        }

        public void UpdateControlButtonHelper() {
            Dev.Log("PresetsSelect", "UpdateControlButtonHelper", Managers.Input.GetClickMode());
            // At most one of the three click helpers is active, the one matching the current click
            // mode; if the mode matches none of these values, all three are hidden.
            rightOrderHelper.gameObject.SetActive(Managers.Input.GetClickMode() == InputManager.ClickMode.rightOrders);
            leftDelesectHelper.gameObject.SetActive(Managers.Input.GetClickMode() == InputManager.ClickMode.leftDeselect);
            leftOrderHelper.gameObject.SetActive(Managers.Input.GetClickMode() == InputManager.ClickMode.leftOrders);

            // The two stick helpers follow the same rule for the two stick modes.
            leftCursorHelper.gameObject.SetActive(Managers.Input.GetStickMode() == InputManager.StickMode.leftCursor);
            rightCursorHelper.gameObject.SetActive(Managers.Input.GetStickMode() == InputManager.StickMode.rightCursor);
        }

        public void UpdateConfirmButtonText() {
            // For example, when endTurnConfirm is true the label reads "Confirm End Turn: Yes",
            // and "No" when it is false.
            endTurnConfirmButton.myText.text = "Confirm End Turn: " + (Managers.Input.endTurnConfirm ? "Yes" : "No");
            skipDialogConfirmButton.myText.text = "Confirm Skip Dialog: " + (Managers.Input.skipDialogConfirm ? "Yes" : "No");
        }

        public override bool ShouldBeActive(MenuMode _mode) {
            return _mode == MenuMode.controlOptions;
        }
    }

}
