/*
 * A popup that fades in below a tracked RectTransform and switches to tutorial-popup mode while it
 * is visible. Each frame the fader is on only while the tracked element exists, is active in the
 * hierarchy and, if it has a CanvasGroup, has alpha of at least 0.1. Once the fader is off and
 * fully hidden, the mode returns to game mode. The dismiss button drops the tracked element and
 * sends tutorialPopupDismissed to the instruction manager.
 */
using UnityEngine;
using TMPro;

namespace Wizards.UI
{
    public class TutorialPopup : MonoBehaviour
    {
        public TextMeshProUGUI title;
        public TextMeshProUGUI description;
        public TutorialPopupButton button;
        CanvasGroup group;
        RectTransform tracking;
        CanvasGroup trackingGroup;
        Fader fader = new Fader(0.5f, 0.2f);
        float verticalOffset;
        public bool buttonEnabled;

        void Awake()
        {
            Dev.Log("PopupCalled", "object created");
            group = GetComponent<CanvasGroup>();
            group.alpha = 0;
            button.AssignAction(OnDismissed);
        }

        public void TrackThis(RectTransform _tracking, float _verticalOffset = -1f)
        {
            tracking = _tracking;
            trackingGroup = tracking.GetComponent<CanvasGroup>();
            // A negative offset, such as the default −1, means the tracked element's RealHeight is
            // used instead.
            verticalOffset = _verticalOffset;
        }

        void Update()
        {
            // While UI is off, the popup is hidden at once and the fader isn't updated.
            if(Managers.UI.on)
            {
                if(fader.Visible && !Mode.TutorialPopup())
                {
                    Mode.ChangeToTutorialPopup();
                }
                fader.on = tracking != null 
                        && tracking.gameObject.activeInHierarchy
                        && (trackingGroup == null || trackingGroup.alpha >= 0.1f);
                fader.Update();
                group.alpha = fader.progress;
            }
            else
            {
                group.alpha = 0;
            }

            if(!fader.on && !fader.Visible && Mode.TutorialPopup())
            {
                Mode.ChangeToGameMode();
            }
        }

        void OnDismissed()
        {
            tracking = null;
            trackingGroup = null;
            Managers.Instructions.HandleMessage(InstructionManager.tutorialPopupDismissed);
        }

        void LateUpdate()
        {
            if(tracking != null && fader.Visible)
            {
                float height = verticalOffset;
                if(verticalOffset < 0)
                {
                    height = tracking.RealHeight();
                }
                // Sits 40 units plus the height or offset below the tracked position: with offset
                // −1 and RealHeight 60, that is 100 units down.
                transform.position = tracking.transform.position + 40 * Vector3.down + height * Vector3.down;
            }
        }
    }
}
