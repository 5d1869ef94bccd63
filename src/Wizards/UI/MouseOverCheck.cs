/*
 * Measures a UI element's RectTransform against the cursor position from the input manager.
 * MouseOverCheck answers whether the cursor is inside the rect or how far outside it is.
 * RectDistanceFadeSource turns cursor distance into a fade value from 0 to 1, with separate
 * distances for switching on and off.
 */
using UnityEngine;

namespace Wizards.UI {
    public class MouseOverCheck {

        Canvas canvas;
        RectTransform rectTra;
        readonly Component component;

        public MouseOverCheck(Component _component) {
            canvas = null;
            rectTra = null;
            component = _component;
        }

        /// <summary>
        /// The parent Canvas and the RectTransform are looked up lazily and cached. A missing
        /// RectTransform throws, and a disabled canvas counts as not hovered. Only world-space
        /// canvases use Camera.main for the projection; other modes pass no camera.
        /// </summary>
        public bool Check() {

            if(canvas == null) {

                canvas = component.GetComponentInParent<Canvas>();
            }
            if(rectTra == null) {

                rectTra = component.GetComponent<RectTransform>();
                if(rectTra == null) {

                    throw new System.NullReferenceException("Tried to check MouseOver of an object without a RectTransform: " + component.name);
                }
            }
            if(canvas != null && !canvas.enabled) {

                return false;
            }

            Camera _camera = null;
            if(canvas != null && canvas.renderMode == RenderMode.WorldSpace) {

                _camera = Camera.main;
            }

            // The cursor is converted into the rect's local space, so the containment test
            // accounts for pivot and rotation.
            if(RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTra, Managers.Input.CursorPosition, _camera, out Vector2 _rectPos)) {

                return rectTra.rect.Contains(_rectPos);
            } else {

                return false;
            }
        }

        /// <summary>
        /// Same setup as Check, but returns float.MaxValue wherever Check returns false.
        /// </summary>
        public float Distance() {

            if(canvas == null) {

                canvas = component.GetComponentInParent<Canvas>();
            }
            if(rectTra == null) {

                rectTra = component.GetComponent<RectTransform>();
                if(rectTra == null) {

                    throw new System.NullReferenceException("Tried to check MouseOver of an object without a RectTransform: " + component.name);
                }
            }
            if(canvas != null && !canvas.enabled) {

                return float.MaxValue;
            }

            Camera _camera = null;
            if(canvas != null && canvas.renderMode == RenderMode.WorldSpace) {

                _camera = Camera.main;
            }

            if(RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTra, Managers.Input.CursorPosition, _camera, out Vector2 _rectPos)) {

                // The gaps outside the rect on each axis are scaled to world size and combined.
                // For a rect spanning -50 to 50 in x, with the cursor at local x 80, y inside and
                // lossyScale 2, the result is 30 * 2 = 60; inside the rect it is 0.
                Vector2 _dimensionalDistance = new Vector2(DimensionalDistance(_rectPos.x, rectTra.rect.xMin, rectTra.rect.xMax) * rectTra.lossyScale.x,
                                                        DimensionalDistance(_rectPos.y, rectTra.rect.yMin, rectTra.rect.yMax) * rectTra.lossyScale.y);
                return _dimensionalDistance.magnitude;
            } else {

                return float.MaxValue;
            }
        }

        /// <summary>
        /// Gap from _value to the closed range from _min to _max, and 0 inside it or on an edge.
        /// </summary>
        float DimensionalDistance(float _value, float _min, float _max) {

            if(_value < _min) {

                return _min - _value;
            } else if(_value > _max) {

                return _value - _max;
            } else {
                return 0;
            }
        }
    }

    public class RectDistanceFadeSource : FadeSourceBehaviour {
        RectTransform rectTra;

        public bool on { get; private set; }
        public float fadeInDistance;
        public float fadeOutDistance;

        #pragma warning disable 0649
        public float fadeTime = 0.5f;
        #pragma warning restore 0649

        float fadeValue;
        [System.NonSerialized]
        public bool? overrideOn;

        public override float FadeValue {
            get {
                return fadeValue;
            }
        }

        void Awake() {
            rectTra = GetComponent<RectTransform>();
        }

        /// <summary>
        /// on becomes true within fadeInDistance and false at or beyond fadeOutDistance, and keeps
        /// its last value in between.
        /// </summary>
        void Update() {

            float _distance = Dev.DistanceFromRectTransform(rectTra, Managers.Input.CursorPosition);
            if(_distance <= fadeInDistance) {

                on = true;
            } else if(_distance >= fadeOutDistance) {

                on = false;
            }

            if(overrideOn != null) {

                if((bool)overrideOn) {

                    // Each frame moves the value by deltaTime / fadeTime, so with fadeTime 0.5 a
                    // full fade takes half a second before the clamp holds it at 0 or 1.
                    fadeValue += Time.deltaTime / fadeTime;
                } else {

                    fadeValue -= Time.deltaTime / fadeTime;
                }
            } else if(on) {

                fadeValue += Time.deltaTime / fadeTime;
            } else {

                fadeValue -= Time.deltaTime / fadeTime;
            }
            fadeValue = Mathf.Clamp01(fadeValue);
        }
    }
}
