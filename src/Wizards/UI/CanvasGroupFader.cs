/*
 * Each frame, copies the assigned fade source's FadeValue into this object's CanvasGroup alpha, so
 * the group's opacity follows the source.
 */
using UnityEngine;

namespace Wizards.UI
{
    [RequireComponent(typeof(CanvasGroup))]
    public class CanvasGroupFader : MonoBehaviour
    {
        private CanvasGroup canvasGroup;
        public FadeSourceBehaviour fader;

        private void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }

        private void Update()
        {
            // With no source assigned, alpha keeps its last value.
            if (fader != null && canvasGroup != null)
            {
                canvasGroup.alpha = fader.FadeValue;
            }
        }
    }
}
