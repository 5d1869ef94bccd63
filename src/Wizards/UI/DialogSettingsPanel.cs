/*
 * Drives the dialogue settings panel: each frame it rewrites the auto-advance and speed labels
 * from the shared dialogue speed settings, and each button handler changes a setting and saves
 * options at once. Minimizing is a handoff with the fade source: the click marks the setting, the
 * panel forces the fade off until it reports off, then stops overriding it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Wizards.UI
{
	public class DialogSettingsPanel : MonoBehaviour
	{
		public DialogSettingButton speedUp;
		public DialogSettingButton speedDown;
		public DialogSettingButton toggleAutoAdvance;
		public DialogSettingButton minimizeButton;
		public TextMeshProUGUI speedLabel;

		/// <summary>
		/// Driven through overrideOn, which this panel sets to true, false or null depending on the
		/// minimize state.
		/// </summary>
		private RectDistanceFadeSource fade;
		private bool minimizeClicked;


		private void Awake()
		{
			speedUp.AssignAction(OnSpeedUp);
			speedDown.AssignAction(OnSpeedDown);
			toggleAutoAdvance.AssignAction(OnToggleAutoAdvance);
			minimizeButton.AssignAction(OnMinimize);

			fade = GetComponent<RectDistanceFadeSource>();
			minimizeClicked = false;
		}


		private void Update()
		{
			// Autoadvance
			string autoText = Managers.DialogSpeed.AutoAdvance ? "<color=green>on</color>" : "<color=red>off</color>";
			// At instant speed auto-advance is shown as off in another colour, whatever the stored
			// AutoAdvance value, which is left unchanged.
			if (Managers.DialogSpeed.InstantDialogSpeed) { autoText = "<color=#666666>off</color>"; } // Disable autoadvance when on instant speed
			toggleAutoAdvance.myText.text = "Auto-Advance " + autoText;

			// Speed
			string speedValue = Managers.DialogSpeed.InstantDialogSpeed ? "Instant" : Managers.DialogSpeed.SelectedSpeed.ToString();
			speedLabel.text = "<color=white>Speed</color> " + speedValue;

			// Minimize
			minimizeButton.gameObject.SetActive(!Managers.DialogSpeed.minimizeSettings);
			if (!Managers.DialogSpeed.minimizeSettings) {
				fade.overrideOn = true;
			} else if (minimizeClicked) {
				fade.overrideOn = false;
				if (!fade.on) {
					minimizeClicked = false;
				}
			} else {
				fade.overrideOn = null;
			}
		}
		

		public void OnSpeedUp()
		{
			Managers.DialogSpeed.SelectedSpeed = Managers.DialogSpeed.SelectedSpeed + 1;
			Managers.Save.SaveOptionsData();
			Managers.Analytics.OptionsEvent();
		}


		public void OnSpeedDown()
		{
			Managers.DialogSpeed.SelectedSpeed = Managers.DialogSpeed.SelectedSpeed - 1;
			Managers.Save.SaveOptionsData();
			Managers.Analytics.OptionsEvent();
		}


		public void OnToggleAutoAdvance()
		{
			Managers.DialogSpeed.AutoAdvance = !Managers.DialogSpeed.AutoAdvance;
			Managers.Save.SaveOptionsData();
			Managers.Analytics.OptionsEvent();
		}


		public void OnMinimize()
		{
			Managers.DialogSpeed.minimizeSettings = true;
			Managers.Save.SaveOptionsData();
			minimizeClicked = true;
		}
	}
}
