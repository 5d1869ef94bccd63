/*
 * Resets the camera and restores full UI visibility. It is shown only when the full UI is on and
 * no turn transition, turn number panel or outcome panel is showing.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Wizards;


public class ResetCameraPositionButton : Button
{
    protected override void OnClicked()
    {
        base.OnClicked();
        Managers.Camera.ResetCamera(false);
        Managers.UI.FullVisibility();
    }

    protected override bool ShouldShowBorder()
    {
        // The border shows only while the button is clickable and hovered.
        return clickable && isHovering;
    }

    protected override bool ShouldBeVisible()
    {
        if(Managers.UI.turnNumberPanel.visible || Managers.UI.turnButtonArea.Transitioning || Managers.Turn.ShouldShowOutcomePanel())  
        {
            return false;
        }

        if (Managers.UI.visibility != UIManager.Visibility.allOn)
        {
            return false;
        }

        // Never shown in the level editor.
        if (Mode.LevelEditor())
        {
            return false;
        }

        return base.ShouldBeVisible();
    }
}
