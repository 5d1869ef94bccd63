/*
 * A click raises the turn manager's rewind signal. Each frame the button updates the
 * remaining-rewind dots, swaps its label in failure mode, and shows the gamepad binding icon when
 * it is usable in gamepad mode. Its hover text depends on failure mode and game over.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Wizards;
using Wizards.Controls;

public class RewindButton : Button
{
    public ButtonCountDots buttonCountDots;
    public Image gamepadIcon;

    protected override void Update()
    {
        base.Update();
        // The dots mirror the saved rewind count and follow this button's own visibility.
        buttonCountDots.SetDotCount(Managers.Save.RewindCount);
        buttonCountDots.SetVisible(ShouldBeVisible());
        Dev.Log("RewindBorder", this.clickable);

        if(Managers.Instructions.FailureMode)
        {
            myText.text = "REGRET";
        }
        else
        {
            myText.text = "REWIND";
        }

        // The icon shows only when rewinding is available and input is in gamepad mode; its sprite
        // is fetched from the Rewind binding each frame.
        if(IsAvailable() && Managers.Input.GamepadMode)
        {
            gamepadIcon.sprite = Managers.Input.GetBindingSprite("Rewind", Wizards.Controls.InputManager.Device.Gamepad);
            gamepadIcon.gameObject.ChangeActive(true);
        }
        else
        {
            gamepadIcon.gameObject.ChangeActive(false);
        }
    }

    protected override void OnClicked()
    {
        base.OnClicked();
        Managers.Turn.rewindSignal = true;
    }

    protected override void OnHover(bool _anchorHovering)
    {
        base.OnHover(_anchorHovering);
        Dev.Log("RewindBorder", "Button hovered");
        if(Managers.Instructions.FailureMode)
        {
            Managers.UI.ShowInfoPanel("<color=orange>Regret</color>", "Much as we'd all like to, you cannot undo 1989.");
        }
        else if (Managers.Turn.gameOver)
        {
            Managers.UI.ShowInfoPanel("Rewind", "Go back to the start of your last turn");
        }
        else
        {
            Managers.UI.ShowInfoPanel("Rewind", "Undo the last action");
        }
        Managers.UI.ShowHealthSignal();
    }

    public override bool IsAvailable()
    {
        // Both the turn manager's rewind check and the base availability must pass.
        return Managers.Turn.CanRewind() && base.IsAvailable();
    }

    protected override bool ShouldBeVisible()
    {
        return base.ShouldBeVisible() &&
               Managers.Turn != null &&
               Managers.Turn.CanShowTurnButtons();
    }
}
