using System.Collections.Generic;
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Wizards.UI
{
	/// <summary>
	/// Rating form shown after the dialogue end button is clicked once. It stays hidden while that
	/// click is unset or the conversation skips rating.
	/// </summary>
	public class DialogRatingPanel : MonoBehaviour
	{
		// Give this list all values used for rating feedback
		private static readonly string[] primaryFields = new string[] { "Like", "Dislike", "Neutral" };

		public TMP_InputField textField;
		public MainMenuButton submitButton;
		public MainMenuButton cancelButton;
		public GameObject elaboratePanel;
		public GameObject textPanel;
		public DialogueEndButton endButton;

		// These values are populated upon awakening
		private List<NamedCheckboxButton> primaryCheckboxes;
		private List<NamedCheckboxButton> elaborateCheckboxes;

		// Useful fields
		private CanvasGroup group;
		private bool pendingSubmit;
		private bool submitCompleted;
		private bool showPanel; // For graceful startup timing
		private bool showElaborate;

		public bool active { get; private set; }

		/// <summary>
		/// Sending needs at least one primary choice, and only one send can start per showing.
		/// </summary>
		private bool CanSend { get { return !pendingSubmit && !submitCompleted && primaryCheckboxes.Any(_check => _check.isChecked); } }


		private void Awake()
		{
			submitButton.AssignAction(OnSubmitClicked);
			cancelButton.AssignAction(OnCancelClicked);

			group = GetComponent<CanvasGroup>();
			pendingSubmit = false;
			submitCompleted = false;
			showPanel = false;
			

			// Grab primary checkboxes based on the fields populated above
			primaryCheckboxes = new List<NamedCheckboxButton>();
			elaborateCheckboxes = new List<NamedCheckboxButton>();
			// Inactive children are included so checkboxes under the hidden elaborate panel are
			// collected as well.
			foreach (var c in GetComponentsInChildren<NamedCheckboxButton>(true)) {
				// Check for primary checkbox
				if (primaryFields.Contains(c.fieldName)) {
					primaryCheckboxes.Add(c);
					// Primary checkboxes act as a radio group through OnPrimaryCheckboxClicked.
					c.AssignAdditionalClickAction(new System.Action<CheckboxButton>(OnPrimaryCheckboxClicked));
					continue;
				}
				// Populate check boxes to be applied to elaboration
				elaborateCheckboxes.Add(c);
			}
		}


		private void Update()
		{
			// When end button is clicked once do rating routine
			if (endButton.ClickedOnce && !Managers.Conversation.SkipRating)
			{
				// The first qualifying frame only sets showPanel, so the panel appears one frame
				// after the click.
				if (showPanel)
				{
					group.alpha = 1f;
					active = true;
					// Read before the pending send is checked for completion, so the labels still
					// reflect the state at the start of the frame.
					bool started = CanSend;

					// Cache whether or not a primary checkbox is checked (used for final checkbox/input interactability
					bool primaryCheckboxChecked = primaryCheckboxes.Any(_checkbox => _checkbox.isChecked);
					// Cancel is blocked during and after a send. Once the end button has
					// completed, cancel also needs a sendable choice.
					cancelButton.SetButtonEnabled(!pendingSubmit && !submitCompleted &&
						(!endButton.IsCompleted() || CanSend));
					
					if (!submitCompleted)
					{
						// Handle text field activation and labels
						if (started) // Ready to Send
						{
							submitButton.SetLabel("Send & Continue");
							cancelButton.SetLabel("Cancel");
						}
						else if (pendingSubmit) // In the middle of a send
						{
							cancelButton.SetLabel("Sending");
							submitButton.SetLabel("Continue");
						} 
						else
						{
							submitButton.SetLabel("Skip Rating");
							cancelButton.SetLabel("Cancel");
						}

						// Check for complete submission
						if (pendingSubmit && !Managers.Feedback.Busy)
						{
							pendingSubmit = false;
							submitCompleted = true;
							cancelButton.SetLabel("Submitted");
							// This is where we actually end the loop
							Managers.Conversation.EndConversation();
							submitButton.SetButtonEnabled(false);
						}
					}

					// Submit on enter if the button is active
					if (Managers.Input.ControlDown("EndTurn")) {
						submitButton.SimulateClick();
					}

					// Elaboration panel and text field are shown after making a selection
					if (primaryCheckboxChecked)
					{
						// Once set, showElaborate stays true until the panel hides, even if the
						// primary choice is cleared.
						showElaborate = true;
					}
					elaboratePanel.SetActive(showElaborate);

					// Elaborate checkboxes and feedback text
					foreach (var c in elaborateCheckboxes)
					{
						c.interactible = primaryCheckboxChecked;
					}
					textField.interactable = primaryCheckboxChecked;

					// Unselect the text field if the panel is fading
					if (group.alpha < 0.01f && EventSystem.current.currentSelectedGameObject == textField.gameObject)
					{
						EventSystem.current.SetSelectedGameObject(null);
					}
				}
				else
				{
					showPanel = true;
				}
			} else
			{
				group.alpha = 0f;
				active = false;
				showPanel = false;
				showElaborate = false;
				pendingSubmit = false;
				submitCompleted = false;
				submitButton.SetButtonEnabled(true);
			}
		}


		/// <summary>
		/// Unchecks every other primary box when one is checked. Unchecking a box leaves the others
		/// alone.
		/// </summary>
		public void OnPrimaryCheckboxClicked (CheckboxButton _button)
		{
			if (_button != null && _button.isChecked) {
				foreach (NamedCheckboxButton checkbox in primaryCheckboxes) {
					if (checkbox != _button) {
						checkbox.isChecked = false;
					}
				}
			}
		}


		public void OnSubmitClicked()
		{
			if (CanSend)
			{
				HashSet<string> fields = new HashSet<string>();
				// Field names are lowercased and deduplicated before they are reported.
				foreach (var button in primaryCheckboxes.Union(elaborateCheckboxes))
				{
					if (button.isChecked)
					{
						fields.Add(button.fieldName.ToLowerInvariant());
					}
				}
				if (fields.Any()) {
					Managers.Analytics.DialogFeedbackEvent(fields);
					// A text report is sent only when there is text and a metric name. Checkbox
					// fields are always logged to analytics.
					if (!string.IsNullOrWhiteSpace(textField.text)) {
						var metric = Managers.Analytics.GetDialogMetricName();
						if (metric != null) {
							Managers.Feedback.SendDialogFeedbackReport(metric, textField.text, fields);
						}
					}
				}
				
				ClearForm();

				pendingSubmit = true;
			}
			else
			{
				// With nothing to send, or a send already made, the conversation ends at once and
				// no feedback is sent.
				Managers.Conversation.EndConversation();
				submitCompleted = true;
			}
		}


		public void OnCancelClicked()
		{
			if (active) {
				StartCoroutine(CancelRoutine());
			}
		}


		/// <summary>
		/// Waits one frame, then clears the form and resets the end button's click unless it has
		/// completed.
		/// </summary>
		private IEnumerator CancelRoutine()
		{
			yield return null;
			ClearForm();
			if (!endButton.IsCompleted())
			{
				endButton.OverrideClickedOnce(false);
			}
		}



		private void ClearForm()
		{
			foreach (var button in primaryCheckboxes.Union(elaborateCheckboxes))
			{
				button.isChecked = false; ;
			}
			textField.text = "";
		}
	}
}
