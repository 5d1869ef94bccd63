/*
 * Shows the binding icon for a named control, trying the main device first and the fallback device
 * only when it differs, and replaces the label only when a description is given.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Wizards.Controls;

namespace Wizards.UI
{
	public class DisplayControl : MonoBehaviour
	{
		public Image icon;
		public TextMeshProUGUI text;

		public void UpdateDisplay(string _controlName, InputManager.Device mainDevice, InputManager.Device fallbackDevice, string description = null)
		{
			Sprite sprite = Managers.Input.GetBindingSprite(_controlName, mainDevice);
			if (sprite == null && fallbackDevice != mainDevice)
			{
				sprite = Managers.Input.GetBindingSprite(_controlName, fallbackDevice);
			}

			icon.sprite = sprite;
			if (!string.IsNullOrEmpty(description))
			{
				text.text = description;
			}
		}
	}
}
