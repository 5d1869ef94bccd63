/*
 * Shows a short-lived on-screen note made of a background, an optional icon and text that fades
 * in, stays for lifetime seconds, then fades out and destroys its GameObject. SetContent fills the
 * parts, and FadeOut starts the fade early. LateUpdate counts down the lifetime and drives the
 * fade, and when slideRight is set it slides the note toward the canvas's right edge.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Wizards.UI
{
    public class Annotation : MonoBehaviour
    {
        public Image icon;
        public Image background;
        public TextMeshProUGUI text;

        public float backgroundAlpha;
        public float lifetime;

        private Fader fader;
        private float lifetimeRemaining;
        RectTransform myRectTra;
        Canvas myCanvas;

        // Set externally, for slide right annotations
        public float slideRightStartTime;
        /// <summary>
        /// Both values are seconds of elapsed lifetime; the slide runs from slideRightStartTime to
        /// slideRightStartTime plus slideRightDuration.
        /// </summary>
        public float slideRightDuration;
        [System.NonSerialized]
        public bool slideRight = false;

        void Awake()
        {
            // A fader is created for each note. Unless UI visibility is allOn, the
            // lifetime is set to 0 and the fader starts at zero, so the note is removed on its
            // first LateUpdate.
            fader = new Fader(0.1f, 0.5f);
            myRectTra = GetComponent<RectTransform>();
            myCanvas = GetComponentInParent<Canvas>();
            if(Managers.UI.visibility == UIManager.Visibility.allOn)
            {
                fader.on = true;
            }
            else
            {
                lifetime = 0f;
                fader.progress = 0f;
            }
        }

        void Start()
        {
            // Read in Start rather than Awake, so a lifetime changed between instantiation and the
            // first frame still takes effect; a zero set in Awake gives zero here.
            lifetimeRemaining = lifetime;
        }

        public void SetContent(string _message)
        {
            // Defaults to a black background and no icon.
            SetContent(_message, Color.black, null, Color.white);
        }

        public void SetContent(string _message, Color _background)
        {
            SetContent(_message, _background, null, Color.white);
        }

        public void SetContent(string _message, Color _background, Sprite _iconSprite, Color _spriteColor)
        {
            text.text = _message;
            background.color = _background;

            if(_iconSprite == null)
            {
                icon.enabled = false;
            }
            else
            {
                icon.sprite = _iconSprite;
                icon.color = _spriteColor;
                icon.enabled = true;
            }
        }

        public void SetContent(string _message, Color _background, StatusData _statusData)
        {
            // A null status is logged and the previous content stays unchanged.
            if(_statusData == null)
            {
                Dev.LogError("passed null status data for message", _message);
                return;
            }

            SetContent(_message, _background, _statusData.icon, _statusData.colour);
        }

        public void FadeOut()
        {
            // Only the fade is stopped, and the fader is not switched back on; the object is
            // destroyed once the lifetime has also run out.
            fader.on = false;
        }

        void LateUpdate()
        {
            if(lifetimeRemaining > 0f)
            {
                lifetimeRemaining -= Time.deltaTime;
            }
            else
            {
                fader.on = false;
            }

            UpdateFading();

            // Both the countdown and the fade must be finished before destruction.
            if(lifetimeRemaining <= 0f && fader.progress <= 0f)
            {
                gameObject.SetActive(false);
                Destroy(gameObject);
                return;
            }

            if(slideRight)
            {
                // Example: lifetime 5 with 3 seconds remaining, start 1 and duration 2 give
                // elapsed 2 and normalized time 0.5, so SmoothStep places the note halfway between
                // the parent's x and slideX.
                float totalElapsedTime = lifetime - lifetimeRemaining;
                float normalizedTime = (totalElapsedTime - slideRightStartTime) / slideRightDuration;
                var width = myCanvas.GetWidth();
                // slideX lines up the note's right edge with the canvas's right edge.
                var slideX = width - myRectTra.rect.width;

                if(normalizedTime > 0f && normalizedTime < 1f)
                {
                    // Each frame interpolates from the parent's position, not from the note's
                    // current x.
                    var startPos = myRectTra.parent.AsRectTransform().GetScaledPosition(myCanvas);
                    var newX = Mathf.Lerp(startPos.x, slideX, Mathf.SmoothStep(0f, 1f, normalizedTime));
                    myRectTra.SetScaledX(newX, myCanvas);
                }
                else if (normalizedTime >= 1f)
                {
                    // After the slide ends, the note is held at slideX.
                    myRectTra.SetScaledX(slideX, myCanvas);
                }
            }
        }

        void UpdateFading()
        {
            fader.Update();
            // Target alphas are backgroundAlpha for the background and 1 for the icon and text.
            background.color = fader.LerpColorAlpha(background.color, backgroundAlpha);
            icon.color = fader.LerpColorAlpha(icon.color, 1.0f);
            text.color = fader.LerpColorAlpha(text.color, 1.0f);
        }
    }
}
