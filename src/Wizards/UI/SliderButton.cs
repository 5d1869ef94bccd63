/*
 * A percentage slider that reveals its bar and arrows on hover. It takes mouse or gamepad drags
 * through the click priority manager and steps by tenths with its arrows. The change callback runs
 * when a drag ends or an arrow is pressed.
 */
using UnityEngine;
using TMPro;
using Wizards.Controls;

namespace Wizards.UI
{
    public class SliderButton : MonoBehaviour
    {
        public GameObject sliderBar;
        public SliderArrowButton leftButton;
        public SliderArrowButton rightButton;
        public RoundedPanel textBackground;
        public TextMeshProUGUI text;
        
        bool dragging;
        bool hovering;
        /// <summary>
        /// A SliderButtonGamepadAnchor sets this while it is the nearest anchor, and Update clears
        /// it at the end of every frame, so it has to be set again each frame.
        /// </summary>
        public bool gamepadAnchorHover;

        public RectTransform sliderTransform { get; private set; }
        System.Action onChanged;
        RectTransform barTransform;

        float value;
        public float Value
        {
            get { return value; }
            // The property clamps to 0 to 1; the arrows and drag code also clamp.
            set { this.value = Mathf.Clamp01(value); }
        }

        RectTransform myRectTra;
        Canvas myCanvas;

        void Awake()
        {
            hovering = false;
            gamepadAnchorHover = false;

            leftButton.AssignAction(OnLeft);
            rightButton.AssignAction(OnRight);

            sliderTransform = textBackground.GetComponent<RectTransform>();
            barTransform = sliderBar.GetComponent<RectTransform>();

            myRectTra = GetComponent<RectTransform>();
            myCanvas = GetComponentInParent<Canvas>();

            // Sliders start full at 100%.
            value = 1f;
        }

        public void AssignChangeAction(System.Action _onChanged)
        {
            onChanged = _onChanged;
        }

        void Update()
        {
            hovering = MouseInRectTransform(myRectTra) || gamepadAnchorHover || leftButton.isHovering || rightButton.isHovering;

            bool _gamepadHover = false;
            if (!hovering && gamepadAnchorHover)
            {
                hovering = true;
                _gamepadHover = true;
            }

            bool _showSlider = (hovering && !Managers.ClickPriority.CurrentlyDraggingSomething()) || dragging;
            leftButton.parentVisible = _showSlider;
            rightButton.parentVisible = _showSlider;
            textBackground.enabled = _showSlider;
            sliderBar.SetActive(_showSlider);

            // Pulls the bar's right edge in by the unfilled share. Example: a width of 300 and
            // value 0.25 give an offset of -225, so 75 units of bar show.
            if (_showSlider) { barTransform.offsetMax = new Vector2(sliderTransform.rect.width * (value - 1f), 0f); }
            
            Vector2? _mousePos = GetRelativeMousePosition(sliderTransform);
            // -1 marks an unknown cursor position, which fails the 0 to 1 range check below, so no
            // drag starts.
            float _mouseX = -1f;
            if (_mousePos != null) { _mouseX = _mousePos.Value.x; }

            if (hovering)
            {
                bool _clickingCondition = Managers.Input.ControlDown("MenuSelect") || Managers.Input.ControlDown("MenuClick");

                if (_gamepadHover)
                {
                    // On gamepad hover only MenuSelect from a gamepad device starts a drag.
                    _clickingCondition = Managers.Input.ControlDown("MenuSelect") && 
                        Managers.Input.CurrentControlIsDevice("MenuSelect", InputManager.Device.Gamepad);
                }

                if (_clickingCondition && 
                    !Managers.ClickPriority.CurrentlyDraggingSomething() && _mouseX >= 0f && _mouseX <= 1f) { dragging = true; }
            }
            
            bool _wasDragging = dragging;
            // dragging is passed by ref, so the manager may change it before this block runs.
            if (Managers.ClickPriority.GetDraggingState(ref dragging))
            {
                // Claims the panning priority so other UI does not react to the same drag.
                Managers.ClickPriority.Request(ClickPriority.alreadyPanningPriority);

                hovering = true;
                // The value follows the cursor's relative x within the slider rectangle, clamped
                // to 0 to 1.
                value = Mathf.Clamp01((float)_mouseX);

                if (!(Managers.Input.ControlIsPressed("MenuSelect") || Managers.Input.ControlIsPressed("MenuClick")))
                {
                    dragging = false;
                    hovering = false;
                }
            }

            // onChanged fires once when a drag ends, not on every frame of the drag.
            if (_wasDragging && !dragging) { onChanged(); }

            gamepadAnchorHover = false;

            // Example: a value of 0.456 rounds to "46%".
            text.text = Mathf.RoundToInt(value * 100f) + "%";
        }

        /// <summary>
        /// Returns the cursor position scaled to the rectangle, where (0,0) is its bottom-left
        /// corner and (1,1) its top-right, or null if the conversion fails. Example: a cursor 75
        /// units right of rect.min in a width of 300 gives x 0.25.
        /// </summary>
        Vector2? GetRelativeMousePosition(RectTransform _transform)
        {
            Camera _cam = null;

            // Only a World Space canvas uses the main camera; otherwise use null here.
            if (myCanvas != null && myCanvas.renderMode == RenderMode.WorldSpace)
            {
                _cam = Camera.main;
            }

            Vector2 _localMouse;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(_transform, Managers.Input.CursorPosition, _cam, out _localMouse))
            {
                return (_localMouse - _transform.rect.min) / _transform.rect.size;
            }

            return null;
        }

        bool MouseInRectTransform(RectTransform _transform)
        {
            Vector2? _relativePosition = GetRelativeMousePosition(_transform);
            return _relativePosition != null && (
                _relativePosition.Value.x >= 0f && _relativePosition.Value.x <= 1f &&
                _relativePosition.Value.y >= 0f && _relativePosition.Value.y <= 1f);
        }

        /// <summary>
        /// Steps down by 0.1, then snaps to the nearest tenth. Example: 0.57 becomes 0.47, which
        /// rounds to 0.5.
        /// </summary>
        public void OnLeft()
        {
            value -= 0.1f;

            value = Mathf.Clamp01(Mathf.Round(value * 10f) / 10f);

            onChanged();
        }

        /// <summary>
        /// Steps up by 0.1 and snaps the same way, so from 0.95 the value becomes 1.05, rounds to
        /// 1.1 and clamps to 1.
        /// </summary>
        public void OnRight()
        {
            value += 0.1f;

            value = Mathf.Clamp01(Mathf.Round(value * 10f) / 10f);

            onChanged();
        }

        void OnDisable()
        {
            hovering = false;
        }
    }
}
