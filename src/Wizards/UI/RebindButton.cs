/*
 * A button tied to one action on one device. It shows the current binding as a sprite icon when
 * one is available, or as text otherwise, and asks the input manager to rebind that action for its
 * device when clicked. SetControl must run first to set the action name and device that the other
 * methods use.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Wizards.Controls;

namespace Wizards.UI {
    public class RebindButton : Button {
        public Image icon;
        private string controlNameText;
        private InputManager.Device device;
        private int bindingIndex;

        public void SetControl(string _name, InputManager.Device _device) {
            controlNameText = _name;
            device = _device;
            bindingIndex = Managers.Input.GetBindingIndexForDevice(_name, _device);
            UpdateBindingText();
        }

        public void UpdateBindingText() {
            // The binding index is read again on every refresh instead of relying on the value
            // stored by SetControl.
            bindingIndex = Managers.Input.GetBindingIndexForDevice(controlNameText, device);

            Sprite bindingSprite = Managers.Input.GetBindingSprite(controlNameText, bindingIndex);
            // The icon and the text are mutually exclusive: whichever one is used is activated and
            // the other is hidden.
            if (bindingSprite != null) {
                icon.sprite = bindingSprite;
                myText.gameObject.SetActive(false);
                icon.gameObject.SetActive(true);
            }
            else {
                string bindingCode = Managers.Input.GetBinding(controlNameText, bindingIndex);
                if (bindingCode == "<none>") {
                    bindingCode = "<color=#999999><none></color>";
                }
                myText.text = bindingCode;
                icon.gameObject.SetActive(false);
                myText.gameObject.SetActive(true);
            }
        }

        protected override void Update() {
            base.Update();
            // Every frame, the background is fully opaque while hovered and 30 percent opaque
            // otherwise.
            newBackground.SetAlpha(isHovering ? 1f : 0.3f);
        }

        protected override void OnClicked() {
            base.OnClicked();
            Managers.Input.RebindControl(controlNameText, device);
        }

        protected override bool ShouldBeVisible() {
            // The button counts as visible whenever its GameObject is active in the hierarchy.
            return gameObject.activeInHierarchy;
        }
    }
}
