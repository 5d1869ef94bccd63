/*
 * Each frame, sets an icon to the sprite bound to one named control on the current input device.
 */
using UnityEngine;
using UnityEngine.UI;
using Wizards.Controls;

namespace Wizards.UI
{
    public class ControlIcon : MonoBehaviour
    {
        public Image icon;
        public string controlName;

        void Update()
        {
            Sprite _binding = null;

            // In gamepad mode only the gamepad binding is used. Otherwise the mouse binding is
            // tried first and the keyboard binding is the fallback, so the icon is left empty if
            // neither exists.
            if (Managers.Input.GamepadMode) { _binding = Managers.Input.GetBindingSprite(controlName, InputManager.Device.Gamepad); }
            else
            {
                _binding = Managers.Input.GetBindingSprite(controlName, InputManager.Device.Mouse);
                if (_binding == null) { _binding = Managers.Input.GetBindingSprite(controlName, InputManager.Device.Keyboard); }
            }

            icon.sprite = _binding;
        }
    }
}
