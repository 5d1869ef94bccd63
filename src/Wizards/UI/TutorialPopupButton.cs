/*
 * A tutorial popup button that runs an assigned action when clicked. It hides by fading its
 * CanvasGroup alpha rather than becoming invisible, and it shows only while the current popup has
 * its button enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Wizards.UI
{
    public class TutorialPopupButton : Button
    {
        System.Action action;
        CanvasGroup canvas;

        protected override void Awake()
        {
            // The CanvasGroup is fetched before base.Awake, so it is ready if the base class calls
            // SetVisible there.
            canvas = GetComponent<CanvasGroup>();

            base.Awake();
        }

        public void AssignAction(System.Action _action)
        {
            action = _action;
        }

        protected override void OnClicked()
        {
            // The base click handling runs even when no action is assigned; the missing action is
            // then logged and skipped.
            base.OnClicked();

            if (action == null)
            {
                Dev.LogError("TutorialPopupButton", name, "clicked, but no action has been assigned!");
                return;
            }

            action();
        }

        protected override bool ShouldBeVisible()
        {
            // Requires tutorial popup mode, an active object, an existing UI manager and
            // buttonEnabled on the current popup.
            return Mode.TutorialPopup() &&
                gameObject.activeInHierarchy && Managers.UI != null && Managers.UI.currentTutorialPopup.buttonEnabled;
        }

        protected override void SetVisible(bool _visible)
        {
            // This button needs to update even when it's not visible.
            base.SetVisible(true);

            // Set fade here instead
            canvas.alpha = _visible ? 1f : 0f;
        }
    }
}
