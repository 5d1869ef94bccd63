/*
 * A menu URL button that, after the base Start, takes its link from the feedback manager.
 */
using UnityEngine;
using UnityEngine.UI;
using Steamworks;
using TMPro;

public class FeedbackURLButton : MenuURLButton
{
    protected override void Awake() {
        base.Awake();
    }

    protected override void Start() {
        base.Start();
        url = Managers.Feedback.feedbackLink;
    }
}
