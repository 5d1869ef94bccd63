/*
 * Gamepad anchor for a SliderButton that uses the slider's text background as its target area and
 * marks the slider hovered while it is the virtual cursor's nearest anchor.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Wizards.UI
{
    public class SliderButtonGamepadAnchor : GamepadAnchor
    {
        public SliderButton sliderButton { get; private set; }

        protected override void AssignRectTransform()
        {
            // Takes the slider from a parent object; the slider must be set up with its
            // textBackground, since its rect becomes this anchor's area.
            sliderButton = GetComponentInParent<SliderButton>();
            myRectTra = sliderButton.textBackground.GetComponent<RectTransform>();
        }

        protected override void Update()
        {
            base.Update();

            // Sets the flag every frame it is nearest. SliderButton clears the flag after each
            // Update, so hover ends once another anchor becomes nearest.
            if (this == Managers.VirtualCursor.NearestAnchor) { sliderButton.gamepadAnchorHover = true; }
        }

        public override bool IsVisible()
        {
            return base.IsVisible() && sliderButton != null;
        }
    }
}
