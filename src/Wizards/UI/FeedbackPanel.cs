using TMPro;

namespace Wizards.UI
{
	/// <summary>
	/// The form behind the pause menu's Feedback and Bug Report buttons: a title, a description,
	/// the feedback type or bug severity, and whether a screenshot and the logs go with it. Send
	/// posts it through FeedbackManager, which refuses while the board is not ready or busy.
	/// </summary>
	public class FeedbackPanel : AbstractMenuPanel
	{
		/// <summary>
		/// The types FeedbackManager.FeedbackTypeString describes, in the order the type button
		/// steps through them.
		/// </summary>
		private static readonly TrelloService.FeedbackType[] feedbackTypes = {
			TrelloService.FeedbackType.Like, TrelloService.FeedbackType.Dislike,
			TrelloService.FeedbackType.Confused, TrelloService.FeedbackType.Other };

		public TMP_InputField titleField;
		public TMP_InputField descriptionField;
		public MainMenuButton typeButton;
		public CheckboxButton screenshotCheckbox;
		public CheckboxButton logsCheckbox;
		public MainMenuButton sendButton;

		private bool bugReport;
		private int feedbackType;
		private TrelloService.BugSeverity severity;

		public override bool ShouldBeActive(MenuMode _mode)
		{
			return _mode == MenuMode.feedback || _mode == MenuMode.bugReport;
		}

		private void Awake()
		{
			typeButton.AssignAction(OnTypeClick);
			sendButton.AssignAction(OnSendClick);
		}

		public override void OnActivatePanel()
		{
			base.OnActivatePanel();

			bugReport = Managers.InGameMenu.MenuMode == MenuMode.bugReport;
			titleField.text = "";
			descriptionField.text = "";
			feedbackType = 0;
			severity = TrelloService.BugSeverity.Minor;
			screenshotCheckbox.isChecked = true;
			logsCheckbox.isChecked = true;

			// The menu hides while the screenshot is pending, so it shows what the player saw
			// before opening the menu.
			Managers.Screenshot.TakeScreenshot();
		}

		protected override void UpdatePanel()
		{
			typeButton.SetLabel(bugReport ? "Severity: " + severity : Managers.Feedback.FeedbackTypeString(feedbackTypes[feedbackType]));

			// A report needs a title, the card's name on the board.
			sendButton.SetButtonEnabled(!Managers.Feedback.Busy && !string.IsNullOrWhiteSpace(titleField.text));
		}

		public void OnTypeClick()
		{
			if (bugReport)
			{
				severity = severity == TrelloService.BugSeverity.Serious ? TrelloService.BugSeverity.Minor : severity + 1;
			}
			else
			{
				feedbackType = (feedbackType + 1) % feedbackTypes.Length;
			}
		}

		public void OnSendClick()
		{
			bool sent = bugReport
				? Managers.Feedback.SendBugReport(titleField.text, descriptionField.text, screenshotCheckbox.isChecked, logsCheckbox.isChecked, severity, true)
				: Managers.Feedback.SendFeedback(titleField.text, descriptionField.text, screenshotCheckbox.isChecked, logsCheckbox.isChecked, feedbackTypes[feedbackType], true);
			if (sent)
			{
				MenuHelper.Back();
			}
		}
	}
}
