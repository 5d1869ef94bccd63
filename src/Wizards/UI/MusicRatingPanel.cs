/*
 * Collects a three-way music rating, with optional free text, while the menu is in music-rating
 * mode. The rating buttons only store 1, 0 or -1 in a nullable field. UpdatePanel reads that field
 * to highlight the matching button and to show the elaboration panel once any rating exists.
 * Submit does nothing until a rating is chosen. It then always sends an analytics event, sends a
 * feedback report only when text was typed and the current level has a metric name, clears the
 * choice and the text, and leaves the menu. Skip leaves the menu without sending anything and
 * without clearing the choice.
 */
using TMPro;
using UnityEngine;
using Wizards.SaveSystem;

namespace Wizards.UI
{
    public class MusicRatingPanel : AbstractMenuPanel
    {
        [Header("Music Ratings Panel")]
        public LevelRatingButton ratingPositiveButton;
        public LevelRatingButton ratingNeutralButton;
        public LevelRatingButton ratingNegativeButton;
        
        public MainMenuButton skipRatingButton;
        
        public TMP_InputField elaborateTextField;

        public MainMenuButton submitButton;

        public CanvasGroup elaboratePanel;
        
        /// <summary>
        /// Null means no rating has been chosen yet. While it is null, Submit is ignored, the
        /// elaboration panel stays invisible and no button is highlighted.
        /// </summary>
        private int? selectedRating;
        
        public override bool ShouldBeActive(MenuMode _mode)
        {
            return _mode == MenuMode.musicRating;
        }

        private void Awake()
        {
            ratingPositiveButton.AssignAction(OnRatingPositiveClicked);
            ratingNeutralButton.AssignAction(OnRatingNeutralClicked);
            ratingNegativeButton.AssignAction(OnRatingNegativeClicked);
            skipRatingButton.AssignAction(OnSkipRatingClicked);
            submitButton.AssignAction(OnSubmitClicked);
            selectedRating = null;
        }

        protected override void UpdatePanel()
        {
            base.UpdatePanel();
            // The panel is shown or hidden only through CanvasGroup alpha, recomputed on every
            // update from the current choice.
            elaboratePanel.alpha = selectedRating.HasValue ? 1 : 0;
            // Each button compares against its own fixed value, so at most one is highlighted. For
            // example, after Neutral is clicked the value is 0 and only the neutral button is
            // marked selected.
            ratingPositiveButton.isSelected = selectedRating.HasValue && selectedRating.Value == 1;
            ratingNeutralButton.isSelected = selectedRating.HasValue && selectedRating.Value == 0;
            ratingNegativeButton.isSelected = selectedRating.HasValue && selectedRating.Value == -1;
        }

        public override void OnActivatePanel()
        {
            base.OnActivatePanel();
            
            // Hidden on activation; the next UpdatePanel sets the alpha again from selectedRating.
            elaboratePanel.alpha = 0;
        }
        
        public void OnRatingPositiveClicked()
        {
            selectedRating = 1;
        }
        
        public void OnRatingNeutralClicked()
        {
            selectedRating = 0;
        }
        
        public void OnRatingNegativeClicked()
        {
            selectedRating = -1;
        }

        public void OnSkipRatingClicked()
        {
            Managers.InGameMenu.ExitMenu();
        }

        public void OnSubmitClicked()
        {
            // With no rating chosen the click is ignored and the panel stays open.
            if (selectedRating.HasValue)
            {
                SubmitRating(selectedRating.Value);
            }
        }

        private void SubmitRating(int _rating)
        {
            // The rating event goes out whether or not any text was written.
            Managers.Analytics.MusicRatingEvent(_rating);
            
            if (!string.IsNullOrWhiteSpace(elaborateTextField.text))
            {
                var musicMetricName = Managers.Analytics.GetMusicMetricName();
                var levelMetricName = Managers.Level.currentFile.MetricName;
                
                // When the current level has no metric name, the typed text is not sent; the
                // rating event has already gone out.
                if (levelMetricName != null)
                {
                    Managers.Feedback.SendMusicFeedbackReport(musicMetricName, levelMetricName, elaborateTextField.text, _rating);
                }
            }

            // Resetting before exit means the next visit starts with no selection and an empty
            // text box.
            selectedRating = null;
            elaborateTextField.text = "";
            Managers.InGameMenu.ExitMenu();
        }
    }
}
