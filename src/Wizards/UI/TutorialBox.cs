/*
 * A clickable tutorial box that positions itself each frame over a world object, under a UI
 * element, or at the screen centre. It animates between its full form and a small minimized box.
 * Setting a target starts a slide up from one screen height below. A click shrinks the box into
 * the minimized box and dismisses its tutorialID with the tutorial manager, and ShowTutorialBox
 * plays that animation in reverse. The followed object is also remembered by its save instance ID,
 * so it can be found again among the level's saveables after the reference is lost.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Wizards.Controls;
using Wizards.SaveSystem;

namespace Wizards.UI
{
    public class TutorialBox : Button
    {
        public TextMeshProUGUI title;
        public TextMeshProUGUI content;
        public Image icon;
        public Image arrow;
        public RoundedPanel buttonPanel;
        Transform following;
        /// <summary>
        /// Save instance ID of the followed object, or -1 when there is none or it has no
        /// PrefabSaveBehaviour; RestoreFollowing uses it to find the object again.
        /// </summary>
        int followingInstanceID;
        RectTransform uiTarget;

        public Vector3 worldOffset;
        public float slideTime;
        public override ClickPriority clickPriority {get{return ClickPriority.tutorialBoxPriority;}}
        [System.NonSerialized]public string tutorialID;
        /// <summary>
        /// True while a slide or minimize routine owns the position; LateUpdate still refreshes
        /// goalPosition but doesn't move the box.
        /// </summary>
        bool animating;
        /// <summary>
        /// Screen-space point the box sits at or slides toward, recomputed every LateUpdate.
        /// </summary>
        Vector3 goalPosition;

        VerticalLayoutGroup layoutGroup;
        ContentSizeFitter contentSizeFitter;
        public CanvasGroup contentGroup;
        public MinimizedTutorialBox minimizedBox{get; private set;}
        RoundedPanel[] panels;
        /// <summary>
        /// Set by the first ShrinkBox call once it records the full padding, width and height, so
        /// later calls restore to those values rather than to a shrunken size.
        /// </summary>
        bool savedDefaults;
        int layoutPaddingTop;
        float width, height;

        protected override void Awake()
        {
            base.Awake();
            layoutGroup = GetComponent<VerticalLayoutGroup>();
            contentSizeFitter = GetComponent<ContentSizeFitter>();
            panels = GetComponentsInChildren<RoundedPanel>();
        }

        public void SetFollowing(Transform _follow)
        {
            following = _follow;
            // Only targets with a PrefabSaveBehaviour can be restored later; others get -1.
            PrefabSaveBehaviour follower = _follow.GetComponent<PrefabSaveBehaviour>();
            if(follower != null)
            {
                followingInstanceID = follower.instanceID;
            }
            else
            {
                followingInstanceID = -1;
            }
            // Each setter clears the other target kinds, because LateUpdate checks following
            // first, then uiTarget, then falls back to the centre.
            uiTarget = null;
            StartCoroutine(SlideUpRoutine());
        }

        public void SetUITarget(RectTransform _uiTarget)
        {
            uiTarget = _uiTarget;
            following = null;
            followingInstanceID = -1;
            StartCoroutine(SlideUpRoutine());
        }

        public void SetCentered()
        {
            uiTarget = null;
            following = null;
            followingInstanceID = -1;
            StartCoroutine(SlideUpRoutine());
        }

        protected override void SetVisible(bool _visible)
        {
            base.SetVisible(_visible);

            if(!_visible)
            {
                // Hiding mid-animation stops every coroutine and resets the box to full size, so a
                // later show doesn't start from a half-shrunk layout.
                if(animating)
                {
                    StopAllCoroutines();
                    ShrinkBox(0);
                    animating = false;
                }
                contentGroup.alpha = 0;
                panels?.ForEach(p => p.enabled = false);
            }
            else
            {
                panels?.ForEach(p => p.enabled = true);
                // During an animation the routine controls the content alpha, so it is left alone
                // here.
                if(!animating)
                {
                    contentGroup.alpha = 1;
                }
            }
        }

        public void SetMinimizedBox(MinimizedTutorialBox _min)
        {
            minimizedBox = _min;
            minimizedBox.SetFullBox(this);
            // The minimized box starts inactive; MinimizeRoutine activates it.
            _min.gameObject.SetActive(false);
        }

        public void HideTutorialBox()
        {
            StartCoroutine(MinimizeRoutine(false));
            Managers.TutorialBox.DismissTutorial(tutorialID);
        }

        public void ShowTutorialBox()
        {
            gameObject.SetActive(true);
            StartCoroutine(MinimizeRoutine(true));
            // Runs before the check so that a lost reference can be found again before its
            // position is passed to CenterOnPosition.
            RestoreFollowing();
            if(following != null)
            {
                Managers.TutorialBox.CenterOnPosition(following.transform.position);
            }
        }

        void LateUpdate()
        {
            RestoreFollowing();
            if(following != null)
            {
                goalPosition = Managers.Camera.camera.WorldToScreenPoint(following.position + worldOffset);
            }
            else if(uiTarget != null)
            {
                // Targets the element's bottom edge, its position minus RealHeight times pivot.y:
                // with pivot.y 0.5 and RealHeight 100, that is 50 units below the position.
                goalPosition = uiTarget.transform.position - uiTarget.RealHeight() * uiTarget.pivot.y * Vector3.up;
            }
            else
            {
                goalPosition = new Vector3(Screen.width / 2f, Screen.height / 2f);
            }
            if(!animating)
            {
                transform.position = goalPosition;
            }
        }

        IEnumerator SlideUpRoutine()
        {
            animating = true;

            // Unscaled time keeps the slide running when the time scale is 0. The start point
            // moves with goalPosition, so the box tracks a moving target while sliding. If
            // slideTime is 0 or less, the loop is skipped and the next LateUpdate places the box.
            for(float _timer = 0; _timer < slideTime; _timer += Time.unscaledDeltaTime)
            {
                float t = _timer/slideTime;
                transform.position = Vector3.Lerp(goalPosition - Screen.height * Vector3.up, goalPosition, t);
                yield return null;
            }

            animating = false;
        }

        IEnumerator MinimizeRoutine(bool _reverse)
        {
            animating = true;
            // Active but transparent during the animation; it only becomes visible at the end of a
            // minimize.
            minimizedBox.gameObject.SetActive(true);
            minimizedBox.SetAlpha(0);
            RectTransform rect = GetComponent<RectTransform>();
            RectTransform minBoxRect = minimizedBox.GetComponent<RectTransform>();

            for(float _timer = 0; _timer < slideTime; _timer += Time.unscaledDeltaTime)
            {
                float t = _timer/slideTime;
                if(_reverse)
                {
                    // Reversed, t runs from 1 down toward 0, so the box grows out of the minimized
                    // box back to goalPosition.
                    t = 1f - t;
                }
                // The target is the minimized box's position moved left by half its RealWidth,
                // then shifted by this box's RealWidth times (pivot.x − 0.5). It is recomputed
                // every frame, so it follows the minimized box.
                Vector3 minBoxPosition = minBoxRect.position + minBoxRect.RealWidth() * Vector3.left * 0.5f + rect.RealWidth() * (rect.pivot.x - 0.5f) * Vector3.right;
                transform.position = Vector3.Lerp(goalPosition, minBoxPosition, t);
                ShrinkBox(t);

                yield return null;
            }
            if(_reverse)
            {
                minimizedBox.gameObject.SetActive(false);
                // The loop stops before t reaches 0, so the full size is restored here.
                ShrinkBox(0);
            }
            else
            {
                minimizedBox.SetAlpha(1);
                gameObject.SetActive(false);
            }
            animating = false;
        }

        /// <summary>
        /// Maps _delta from 0 (full box) to 1 (button size) in two phases split at minThreshhold
        /// 0.2. Below the split, the content fades and the top padding shrinks at full size. Above
        /// it, the box shrinks toward 200 by 30 and its scale toward 0.6. For _delta 0.1, the alpha
        /// and padding factor are 0.5. For _delta 0.6, t is (0.6−0.2)/0.8 = 0.5, so the width is
        /// halfway to 200 and the scale is 0.8.
        /// </summary>
        void ShrinkBox(float _delta)
        {
            if(!savedDefaults)
            {
                layoutPaddingTop = layoutGroup.padding.top;
                width = myRectTra.rect.width;
                height = myRectTra.rect.height;
                savedDefaults = true;
            }
            // How far into the button form animation till we switch to button
            float minThreshhold = 0.2f;

            // Zero or less restores the saved size and re-enables the ContentSizeFitter, which is
            // turned off for any positive delta so it can't resize the box against the manual
            // sizes.
            if(_delta <= 0)
            {
                contentGroup.alpha = 1;
                myRectTra.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
                myRectTra.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
                layoutGroup.padding.top = layoutPaddingTop;
                contentSizeFitter.enabled = true;
                myRectTra.localScale = Vector3.one;
            }
            else
            {
                contentSizeFitter.enabled = false;
                if(_delta < minThreshhold)
                {
                    // Remove content, Compress height
                    float t = 1 - Mathf.Clamp01(_delta/minThreshhold);
                    contentGroup.alpha = t;
                    myRectTra.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
                    myRectTra.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
                    layoutGroup.padding.top = Mathf.RoundToInt(Mathf.Lerp(0, layoutPaddingTop, t));
                    // Forces the layout to apply the new padding within this frame.
                    LayoutRebuilder.ForceRebuildLayoutImmediate(myRectTra);
                    myRectTra.localScale = Vector3.one;
                }
                else
                {
                    // Shrink to button size
                    float t = Mathf.Clamp01((_delta - minThreshhold)/(1 - minThreshhold));
                    contentGroup.alpha = 0;
                    myRectTra.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Lerp(width, 200, t));
                    myRectTra.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Lerp(height, 30, t));
                    layoutGroup.padding.top = 0;
                    myRectTra.localScale = Mathf.Lerp(1, 0.6f, t) * Vector3.one;
                }
            }
        }

        void RestoreFollowing()
        {
            // When the followed transform is gone but an ID remains, the level's saveables are
            // searched for that ID. If none match, the ID is dropped so the search doesn't repeat
            // every frame.
            if(following == null && followingInstanceID != -1)
            {
                PrefabSaveBehaviour saveBehaviour = Managers.Level.GetSaveables().FirstOrDefault(s => 
                    s.instanceID == followingInstanceID
                );
                if(saveBehaviour == null)
                {
                    followingInstanceID = -1;
                    return;
                }
                following = saveBehaviour.transform;
            }
        }

        protected override void SetBorderVisible(bool _visible)
        {
            buttonPanel.HasBorder = _visible;
        }

        protected override void OnClicked()
        {
            base.OnClicked();
            // A click runs the base button behaviour, then minimizes and dismisses the tutorial.
            HideTutorialBox();
        }
        
    }
}
