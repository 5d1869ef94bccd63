/*
 * Refreshes the tutorial box's control hints every frame for the current input mode: gamepad
 * bindings in gamepad mode, otherwise mouse bindings with the keyboard as fallback. When
 * MenuSelect and Select resolve to different binding strings, a separate unit-select hint appears
 * and the two are labelled Menu and Unit. Otherwise only the menu-select hint shows, with plain
 * selectText. The cursor hint is active only in gamepad mode.
 */
using UnityEngine;
using TMPro;
using UnityEngine.InputSystem;
using Wizards.Controls;

namespace Wizards.UI
{
    public class TutorialBoxControls : MonoBehaviour
    {
        public DisplayControl cursor;
        public DisplayControl menuSelect;
        public DisplayControl unitSelect;
        public DisplayControl issueOrder;
        public DisplayControl openMenu;

        public string selectText;

        void Update()
        {
            InputManager.Device mainDevice, fallbackDevice;
            if(Managers.Input.GamepadMode)
            {
                mainDevice = InputManager.Device.Gamepad;
                fallbackDevice = InputManager.Device.Gamepad;
            }
            else
            {
                mainDevice = InputManager.Device.Mouse;
                fallbackDevice = InputManager.Device.Keyboard;
            }
            // Two nulls compare equal, so when neither control has a binding the hints are merged
            // into one.
            bool showTexts = (GetBindingString("MenuSelect", mainDevice, fallbackDevice) != GetBindingString("Select", mainDevice, fallbackDevice));
            if(showTexts)
            {
                Debug.Log("MenuSelect: " + GetBindingString("MenuSelect", mainDevice, fallbackDevice) + " Select: " + GetBindingString("Select", mainDevice, fallbackDevice));
            }

            cursor.gameObject.ChangeActive(Managers.Input.GamepadMode);
            cursor.UpdateDisplay("VirtualCursor", mainDevice, fallbackDevice);

            menuSelect.UpdateDisplay("MenuSelect", mainDevice, fallbackDevice, showTexts ? selectText + " (Menu)" : selectText);

            unitSelect.gameObject.SetActive(showTexts);
            unitSelect.UpdateDisplay("Select", mainDevice, fallbackDevice, selectText + " (Unit)");

            issueOrder.UpdateDisplay("IssueOrder", mainDevice, fallbackDevice);

            openMenu.UpdateDisplay("MenuOpen", mainDevice, fallbackDevice);
        }

        // Returns the string representation of the input that activates the intended control
        string GetBindingString(string control, InputManager.Device mainDevice, InputManager.Device fallbackDevice)
        {
            InputBinding? controlBinding = Managers.Input.GetBindingForDevice(control, mainDevice);
            if(controlBinding != null)
            {
                return ((InputBinding)controlBinding).ToDisplayString();
            }
            else if(mainDevice != fallbackDevice)
            {
                controlBinding = Managers.Input.GetBindingForDevice(control, fallbackDevice);
                if(controlBinding != null)
                {
                    return ((InputBinding)controlBinding).ToDisplayString();
                }
            }
            return null;
        }
    }
}
