/*
 * A gamepad anchor for a Toggle. It takes its rect from the nearest parent Toggle. While it is the
 * virtual cursor's nearest anchor, a gamepad MenuSelect press that wins button click priority
 * releases the anchor lock and flips the toggle.
 */
using UnityEngine;
using UnityEngine.UI;
using Wizards.Controls;

namespace Wizards.UI
{
    public class ToggleGamepadAnchor : GamepadAnchor
    {
        public Toggle toggle { get; private set; }
        protected override void AssignRectTransform()
        {
            toggle = GetComponentInParent<Toggle>();
            myRectTra = toggle.GetComponent<RectTransform>();
        }

        protected override void Update()
        {
            base.Update();

            // The 'as' cast gives null for a nearest anchor of any other type, so only this
            // instance passes.
            if(this == Managers.VirtualCursor.NearestAnchor as ToggleGamepadAnchor)
            {
                bool request = Managers.ClickPriority.Request(ClickPriority.buttonPriority);
                bool press = Managers.Input.ControlDown("MenuSelect") && Managers.Input.CurrentControlIsDevice("MenuSelect", InputManager.Device.Gamepad);
                if(request && press)
                {
                    Managers.VirtualCursor.LockAnchor(null);
                    toggle.isOn = !toggle.isOn;
                }
            }
        }
    }
}
