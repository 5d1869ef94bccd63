/*
 * A commentary player panel that slides up from below the screen when initialized. It shows which
 * developers speak, lists image buttons for the current commentary track, and passes play, pause
 * and rewind clicks to the music manager. Each LateUpdate recomputes a bottom-centre goal position
 * and snaps the panel there unless a coroutine is animating; the animating flag keeps the two from
 * fighting. Minimizing moves the panel toward a separate MinimizedTutorialBox while ShrinkBox
 * fades and shrinks it, then deactivates the panel; showing runs the same routine in reverse.
 * SetMinimizedBox must be called before any minimize or show, because MinimizeRoutine uses that
 * box.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;

namespace Wizards.UI
{
    public class CommentaryPlayerBox : MonoBehaviour
    {
        RectTransform myRectTra;
        Canvas myCanvas;

        public TextMeshProUGUI title;
        public Image icon;
        /// <summary>
        /// Duration in unscaled seconds of both the slide-up animation and the minimize animation,
        /// so they still run while game time is paused.
        /// </summary>
        public float slideTime;

        /// <summary>
        /// True while a coroutine drives the position. It stops LateUpdate from snapping to
        /// goalPosition and makes HideTutorialBox ignore repeat requests.
        /// </summary>
        bool animating;
        Vector3 goalPosition;

        VerticalLayoutGroup layoutGroup;
        ContentSizeFitter contentSizeFitter;
        public CanvasGroup contentGroup;
        public MinimizedTutorialBox minimizedBox { get; private set; }

        public GameObject tom;
        public GameObject dordevanR;
        public GameObject dordevanW;
        public GameObject altalix;
        public GameObject lorveza;

        public Image imageHolder;
        public Sprite currentImage { get { return imageHolder.sprite; } }

        public CommentaryPlayerButton rewindButton;
        public CommentaryPlayerButton playButton;
        public CommentaryPlayerButton minimizeButton;
        public Transform imageButtonContainer;
        public CommentaryPlayerImageButton imageButtonPrefab;
        public TextMeshProUGUI timeLabel;

        /// <summary>
        /// Only the y component is used: the panel's height above the screen bottom before it is
        /// multiplied by the parent's world scale.
        /// </summary>
        public Vector2 bottomOffset;

        void Awake()
        {
            myRectTra = GetComponent<RectTransform>();
            myCanvas = GetComponentInParent<Canvas>();

            layoutGroup = GetComponent<VerticalLayoutGroup>();
            contentSizeFitter = GetComponent<ContentSizeFitter>();

            rewindButton.AssignAction(OnRewindClick);
            playButton.AssignAction(OnPlayClick);
            minimizeButton.AssignAction(OnMinimizeClick);
        }

        void OnMinimizeClick()
        {
            HideTutorialBox();
        }

        void OnPlayClick()
        {
            Managers.Music.PlayOrPauseCommentary();
        }

        void OnRewindClick()
        {
            Managers.Music.RewindCommentary();
        }

        /// <summary>
        /// Rebuilds the panel for the level's current commentary: sets the title, activates one
        /// portrait object per developer listed for it, replaces the image buttons, clears the
        /// shown image and starts the slide-up.
        /// </summary>
        public void Initialize()
        {
            title.text = "Commentary: " + Managers.Level.commentaryName;
            tom.SetActive(Managers.Level.commentaryDevs.Contains(LevelManager.Developers.Tom));
            dordevanR.SetActive(Managers.Level.commentaryDevs.Contains(LevelManager.Developers.DordevanR));
            dordevanW.SetActive(Managers.Level.commentaryDevs.Contains(LevelManager.Developers.DordevanW));
            altalix.SetActive(Managers.Level.commentaryDevs.Contains(LevelManager.Developers.Altalix));
            lorveza.SetActive(Managers.Level.commentaryDevs.Contains(LevelManager.Developers.Lorveza));

            string _trackName = Managers.Music.musicData.GetCommentaryTrackForName(Managers.Level.commentaryName).name;
            var _imageData = Managers.Music.musicData.GetCommentaryImagesForTrackName(_trackName);
            int _count = Managers.Music.musicData.GetCommentaryImagesForTrackName(_trackName).Count();

            // Old image buttons are removed first, so calling Initialize again does not stack
            // duplicates.
            Dev.DestroyChildren(imageButtonContainer);

            for (int _image = 0; _image < _count; _image++)
            {
                CommentaryPlayerImageButton _go = Instantiate(imageButtonPrefab, imageButtonContainer);
                // Button numbers start at 1, so the image at index 2 is labelled 3.
                _go.Initialize(_imageData.ElementAt(_image), _image + 1, this);
            }

            imageHolder.sprite = null;

            StartCoroutine(SlideUpRoutine());
        }

        /// <summary>
        /// Works as a toggle. Clicking the button whose sprite is already shown clears it, and any
        /// other button replaces it. The image object stays active only while a sprite is set.
        /// </summary>
        public void ImageButtonClicked(Sprite _sprite)
        {
            if (imageHolder.sprite == _sprite) { imageHolder.sprite = null; }
            else { imageHolder.sprite = _sprite; }

            imageHolder.gameObject.SetActive(imageHolder.sprite != null);
        }

        /// <summary>
        /// Links the two boxes to each other and keeps the minimized box hidden until a minimize
        /// starts.
        /// </summary>
        public void SetMinimizedBox(MinimizedTutorialBox _min)
        {
            minimizedBox = _min;
            minimizedBox.SetPlayerBox(this);
            _min.gameObject.SetActive(false);
        }

        public void HideTutorialBox()
        {
            // Ignored while an animation runs, so repeated clicks do not start overlapping
            // coroutines.
            if (!animating) { StartCoroutine(MinimizeRoutine(false)); }
        }

        public void ShowTutorialBox()
        {
            gameObject.SetActive(true);
            StartCoroutine(MinimizeRoutine(true));
        }

        void Update()
        {
            // When the music manager reports the commentary finished, its commentaryCanComplete
            // flag is cleared and the panel minimizes.
            if (Managers.Music.CommentaryIsComplete())
            {
                Managers.Music.commentaryCanComplete = false;
                HideTutorialBox();
            }
        }

        void LateUpdate()
        {
            // Moving to the last sibling keeps the panel drawn above the other children of its
            // parent.
            transform.SetAsLastSibling();
            
            timeLabel.text = Dev.ToMinuteSecondString(Managers.Music.TimeRemaining()) + " Remaining";

            // The play button reads "Pause" and shows its alternate icon while commentary plays.
            playButton.myText.text = Managers.Music.CommentaryIsPlaying() ? "Pause" : "Play";
            playButton.ShowAltIcon(Managers.Music.CommentaryIsPlaying());

            // Centred horizontally. The bottom offset scales with the parent, so bottomOffset.y of
            // 100 under a parent lossy scale of 0.5 puts the panel 50 units up.
            goalPosition = new Vector3(Screen.width / 2f, bottomOffset.y * transform.parent.lossyScale.y, 0f);

            if (!animating) { transform.position = goalPosition; }
        }

        IEnumerator SlideUpRoutine()
        {
            animating = true;

            // Starts one full screen height below the goal and lerps up over slideTime. LateUpdate
            // refreshes goalPosition each frame, so the target follows changes in screen size.
            for (float _timer = 0f; _timer < slideTime; _timer += Time.unscaledDeltaTime)
            {
                float _value = _timer / slideTime;
                transform.position = Vector3.Lerp(goalPosition - Screen.height * Vector3.up, goalPosition, _value);
                yield return null;
            }

            animating = false;
        }

        /// <summary>
        /// With _reverse false the routine minimizes: _value runs from 0 to 1, moving the panel
        /// from goalPosition to the minimized box and shrinking it. With _reverse true it runs from
        /// 1 to 0 to restore the panel. The minimized box is active but at zero alpha during the
        /// move.
        /// </summary>
        IEnumerator MinimizeRoutine(bool _reverse)
        {
            animating = true;
            minimizedBox.gameObject.SetActive(true);
            minimizedBox.SetAlpha(0f);

            RectTransform _rect = GetComponent<RectTransform>();
            RectTransform _minBox = minimizedBox.GetComponent<RectTransform>();

            for (float _timer = 0f; _timer < slideTime; _timer += Time.unscaledDeltaTime)
            {
                float _value = _timer / slideTime;
                if (_reverse) { _value = 1f - _value; }

                // Target point: the minimized box position moved left by half its RealWidth, then
                // shifted by this panel's width times its pivot's offset from centre. It is
                // recomputed every frame because the panel's width changes while it shrinks.
                Vector3 _awayOffset = _minBox.position + _minBox.RealWidth() * Vector3.left * 0.5f + _rect.RealWidth() * (_rect.pivot.x - 0.5f) * Vector3.right;

                transform.position = Vector3.Lerp(goalPosition, _awayOffset, _value);

                ShrinkBox(_value);

                yield return null;
            }

            // The loop stops just short of its end value, so the final state is set here.
            // Restoring calls ShrinkBox(0) for full size and a re-enabled size fitter; minimizing
            // makes the minimized box opaque and deactivates the panel.
            if (_reverse)
            {
                minimizedBox.gameObject.SetActive(false);
                ShrinkBox(0f);
            }
            else
            {
                minimizedBox.SetAlpha(1f);

                gameObject.SetActive(false);
            }

            animating = false;
        }

        /// <summary>
        /// Top padding and size are captured on the first ShrinkBox call and used as the full-size
        /// values from then on.
        /// </summary>
        int layoutPaddingTop;
        float width;
        float height;
        bool savedDefaults;

        /// <summary>
        /// A _delta of 0 is full size and 1 is fully shrunk. The first 20% fades the content and
        /// removes the top padding at full size; the remaining 80% shrinks toward 200 by 30 and a
        /// scale of 0.6. The content size fitter is disabled while shrunk so that these explicit
        /// sizes hold.
        /// </summary>
        void ShrinkBox(float _delta)
        {
            if (!savedDefaults)
            {
                layoutPaddingTop = layoutGroup.padding.top;

                width = myRectTra.rect.width;
                height = myRectTra.rect.height;

                savedDefaults = true;
            }

            const float portionA = 0.2f;
            if (_delta <= 0f)
            {
                contentGroup.alpha = 1f;

                myRectTra.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
                myRectTra.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);

                layoutGroup.padding.top = layoutPaddingTop;
                contentSizeFitter.enabled = true;

                myRectTra.localScale = Vector3.one;
            }
            else
            {
                contentSizeFitter.enabled = false;

                if (_delta < portionA)
                {
                    // Example: a _delta of 0.1 gives _delta2 of 0.5, so content alpha is 0.5 and
                    // the top padding is half its saved value.
                    float _delta2 = 1f - Mathf.Clamp01(_delta / portionA);

                    contentGroup.alpha = _delta2;

                    myRectTra.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
                    myRectTra.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);

                    layoutGroup.padding.top = Mathf.RoundToInt(Mathf.Lerp(0, layoutPaddingTop, _delta2));

                    // Rebuilds at once so the changed padding takes effect in this same frame.
                    LayoutRebuilder.ForceRebuildLayoutImmediate(myRectTra);

                    myRectTra.localScale = Vector3.one;
                }
                else
                {
                    // Example: a _delta of 0.6 gives (0.6 - 0.2) / 0.8 = 0.5, so width is midway
                    // between the saved width and 200, height midway to 30, and scale 0.8.
                    float _delta2 = Mathf.Clamp01((_delta - portionA) / (1f - portionA));

                    contentGroup.alpha = 0f;

                    myRectTra.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Lerp(width, 200f, _delta2));
                    myRectTra.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Lerp(height, 30f, _delta2));

                    layoutGroup.padding.top = 0;

                    myRectTra.localScale = Mathf.Lerp(1f, 0.6f, _delta2) * Vector3.one;
                }
            }
        }
    }
}
