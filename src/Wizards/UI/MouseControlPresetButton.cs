/*
 * Option button for one mouse click mode. It is opaque while that mode is selected or the button
 * is hovered, and half transparent otherwise. A click applies the mode, refreshes the control
 * helper panel or logs an error when none exists, and then saves options.
 */
using UnityEngine;
using Wizards.Controls;

namespace Wizards.UI
{
  public class MouseControlPresetButton : Button
  {
    public InputManager.ClickMode   clickMode;

    protected override void Update()
    {
      base.Update();

      float alpha = ( Managers.Input.GetClickMode() == clickMode || isHovering ) ? 1f : 0.5f;
      newBackground.SetAlpha(alpha);
    }

    protected override void OnClicked()
    {
      base.OnClicked();

      Managers.Input.SetClickMode(clickMode);
      if (MenuHelper.controlOptionsPanel == null)
      {
        Dev.LogError("Managers.InGameMenu.controlOptionsPanel == null");
      }
      else { MenuHelper.controlOptionsPanel.UpdateControlButtonHelper(); }
      Managers.Save.SaveOptionsData();
    }

    protected override bool ShouldShowBackground() => true;
    protected override bool ShouldBeVisible() => gameObject.activeInHierarchy;
  }
}
