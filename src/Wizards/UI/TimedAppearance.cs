/*
 * An abstract base that hides its CanvasGroup at Awake. It shows the group either after
 * appearanceDelay real-time seconds, playing appearanceSound as a gameplay sound, or at once
 * through AppearInstant. Disappear sets alpha back to 0, and subclasses may override the two
 * appear methods.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Wizards.UI
{
    [RequireComponent(typeof(CanvasGroup))]
    public abstract class TimedAppearance : MonoBehaviour, IAppearanceRoutine
    {
        [Header("Appearance")]
        public float appearanceDelay;
        public AudioClip appearanceSound;
        protected CanvasGroup canvasGroup;

        void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
            canvasGroup.alpha = 0;
        }

        public virtual IEnumerator AppearanceRoutine()
        {
            yield return new WaitForSecondsRealtime(appearanceDelay);
            Managers.Sound.PlaySound(appearanceSound, SoundType.Gameplay);
            canvasGroup.alpha = 1;
        }

        public virtual void AppearInstant()
        {
            canvasGroup.alpha = 1;
        }

        public void Disappear()
        {
            canvasGroup.alpha = 0;
        }
    }
}
