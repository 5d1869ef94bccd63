/*
 * Option button for one gamepad stick mode. Its background is opaque while that mode is selected
 * or the button is hovered, and half transparent otherwise. A click applies the mode, refreshes
 * the control helper panel if one exists, and saves options.
 */
using Wizards.Controls;

namespace Wizards.UI
{
  public class GamepadControlPresetButton : Button
  {
    public InputManager.StickMode   stickMode;

    protected override void Update()
    {
      base.Update();

      float alpha = ( Managers.Input.GetStickMode() == stickMode || isHovering ) ? 1f : 0.5f;
      newBackground.SetAlpha(alpha);
    }

    protected override void OnClicked()
    {
      base.OnClicked();

      Managers.Input.SetStickMode(stickMode);
      MenuHelper.controlOptionsPanel?.UpdateControlButtonHelper();
      Managers.Save.SaveOptionsData();
    }

    protected override bool ShouldShowBackground() => true;
    protected override bool ShouldBeVisible() => gameObject.activeInHierarchy;
  }
}
