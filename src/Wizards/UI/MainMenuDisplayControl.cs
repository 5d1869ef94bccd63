/*
 * Shows or hides a control hint icon and picks its sprite from the current input mode. It has no
 * Update and changes only when a parent such as the control panel calls UpdateControlIcon.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Wizards.UI
{
	public class MainMenuDisplayControl : MonoBehaviour
	{
		public enum ShowMode
		{
			always,
			mouseKeyboardOnly,
			gamepadOnly
		}

		public Image icon;
		public string controlName;
		public Sprite overrideMouseSprite;
		public bool manual; // If true, it is the responsibility of an external script to set control display state
		public ShowMode showMode;


		public void UpdateControlIcon()
		{
			if (Managers.Input.GamepadMode && showMode == ShowMode.mouseKeyboardOnly) {
				gameObject.SetActive(false);
				return;
			} else if (!Managers.Input.GamepadMode && showMode == ShowMode.gamepadOnly) {
				gameObject.SetActive(false);
				return;
			}
			gameObject.SetActive(true);

			// Manual controls get only the show-mode visibility; their sprite is left to other
			// code.
			if (manual) {
				return;
			}

			var mainDevice = Controls.InputManager.Device.Mouse;
			var fallbackDevice = Controls.InputManager.Device.Keyboard;
			if (Managers.Input.GamepadMode) {
				mainDevice = Controls.InputManager.Device.Gamepad;
				fallbackDevice = Controls.InputManager.Device.Gamepad;
			}

			Sprite sprite = Managers.Input.GetBindingSprite(controlName, mainDevice);
			if (sprite == null && fallbackDevice != mainDevice) {
				sprite = Managers.Input.GetBindingSprite(controlName, fallbackDevice);
			}

			// In mouse and keyboard mode the override sprite wins even when a binding sprite was
			// found.
			if (!Managers.Input.GamepadMode && overrideMouseSprite != null) {
				sprite = overrideMouseSprite;
			}

			// With no sprite the icon hides; the next call re-shows it if a sprite is found.
			if (sprite == null) {
				gameObject.SetActive(false);
			} else {
				gameObject.SetActive(true);
				icon.sprite = sprite;
			}
		}
	}
}
