/*
 * Gamepad anchor attached to the parent Button. In gamepad mode it shows a controller prompt icon
 * when it is not the virtual cursor's nearest anchor, and greys the icon while the button is
 * unavailable. Its visibility also depends on the button.
 */
using UnityEngine;
using UnityEngine.Serialization;
using Wizards;
using Wizards.Controls;
using Wizards.UI;


public class ButtonGamepadAnchor : GamepadAnchor
{
    public Button button { get; private set; }

    [Tooltip("Alt Binding is always on, represents a gamepad button that can be pressed instead of the UI button")]
    [FormerlySerializedAs("inputBinding")]
    public string altBinding;

    [Tooltip("Allows gamepad anchor to be active when button is hidden but still enabled in scene")]
    public bool activeWhenButtonInvisible;

    static Color unavailableColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);

    protected override void AssignRectTransform()
    {
        button = GetComponentInParent<Button>();
        // The anchor rect is the button's, so the prompt is placed on the button rather than on
        // this object.
        myRectTra = button.GetComponent<RectTransform>();
    }

    override protected void Update()
    {
        base.Update();

        if (this != Managers.VirtualCursor.NearestAnchor && Managers.Input.GamepadMode)
        {
            MainMenuButton mmb = button as MainMenuButton;
            // Back and cancel main-menu buttons always show the menu-back prompt, taking
            // precedence over any alt binding.
            if (mmb != null && (mmb.actionType == MainMenuButton.ButtonAction.Back || mmb.isCancelButton))
            {
                icon.sprite = Managers.Input.GetBindingSprite("MenuBack", InputManager.Device.Gamepad);
                icon.enabled = true;
            }
            else if (!string.IsNullOrWhiteSpace(altBinding))
            {
                Sprite tgpIcon = Managers.Input.GetBindingSprite(altBinding, InputManager.Device.Gamepad);
                // If no gamepad sprite exists for the alt binding, the icon is left unchanged.
                if (tgpIcon != null)
                {
                    icon.sprite = tgpIcon;
                    icon.enabled = true;
                }
            }
        }

        if (button != null && !button.IsAvailable())
        {
            // Unavailable buttons get a half-transparent grey icon and skip the reset to white.
            icon.color = unavailableColor;
            return;
        }

        icon.color = Color.white;
    }

    bool ButtonVisible()
    {
        // With activeWhenButtonInvisible set, a hidden button still counts while its object is
        // active in the hierarchy.
        return button != null && (button.visible || (activeWhenButtonInvisible && button.gameObject.activeInHierarchy));
    }

    override public bool IsVisible()
    {
        return base.IsVisible() && ButtonVisible();
    }
}
