/*
 * Builds one row for a rebindable action. SetControl stores the action name, shows its display
 * name, and passes the same action to three RebindButtons, one each for mouse, keyboard and
 * gamepad. UpdateBindings later asks all three buttons to refresh what they display.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Wizards.Controls;

namespace Wizards.UI {
    public class ControlBindingEntry : MonoBehaviour {
        public TextMeshProUGUI controlNameText;
        public string controlName {
            get; private set;
        }
        public RebindButton mouseBinding;
        public RebindButton keyboardBinding;
        public RebindButton GamepadBinding;

        public void SetControl(string _actionName) {
            controlName = _actionName;
            controlNameText.text = Managers.Input.GetActionDisplayName(_actionName);
            // Each button is given its own device, so it looks up, displays and rebinds only that
            // device's binding for the action.
            mouseBinding.SetControl(_actionName, InputManager.Device.Mouse);
            keyboardBinding.SetControl(_actionName, InputManager.Device.Keyboard);
            GamepadBinding.SetControl(_actionName, InputManager.Device.Gamepad);
        }

        public void UpdateBindings() {
            mouseBinding.UpdateBindingText();
            keyboardBinding.UpdateBindingText();
            GamepadBinding.UpdateBindingText();
        }
    }

}
