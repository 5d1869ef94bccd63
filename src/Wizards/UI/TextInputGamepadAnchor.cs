/*
 * A gamepad anchor for a text field. It takes its rect from the TextInputHelper above it. While it
 * is the virtual cursor's nearest anchor, a gamepad MenuSelect press that wins button click
 * priority releases the anchor lock and hands selection to the helper's GamepadSelect.
 */
using UnityEngine;
using Wizards.Controls;

namespace Wizards.UI
{
    public class TextInputGamepadAnchor : GamepadAnchor
    {
        public TextInputHelper textInput { get; private set; }
        protected override void AssignRectTransform()
        {
            textInput = GetComponentInParent<TextInputHelper>();
            myRectTra = textInput.GetComponent<RectTransform>();
        }

        protected override void Update()
        {
            base.Update();

            // The 'as' cast gives null when the nearest anchor is of another type, so only this
            // instance passes.
            if(this == Managers.VirtualCursor.NearestAnchor as TextInputGamepadAnchor)
            {
                bool request = Managers.ClickPriority.Request(ClickPriority.buttonPriority);
                bool press = Managers.Input.ControlDown("MenuSelect") && Managers.Input.CurrentControlIsDevice("MenuSelect", InputManager.Device.Gamepad);
                if(request && press)
                {
                    Managers.VirtualCursor.LockAnchor(null);
                    textInput.GamepadSelect();
                }
            }
        }
    }
}
