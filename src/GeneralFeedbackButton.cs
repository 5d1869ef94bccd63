/*
 * A button that, after the base click handling, opens the feedback form address in the browser and
 * is visible whenever active.
 */
using UnityEngine;

public class  GeneralFeedbackButton : Button
{
    protected override void OnClicked()
    {
        base.OnClicked();

        Application.OpenURL(Managers.Feedback.feedbackLink);
    }

    protected override bool ShouldBeVisible()
    {
        return gameObject.activeInHierarchy;
    }
}
