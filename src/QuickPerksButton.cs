/*
 * Opens the in-game menu in quick perks mode. It is shown only during a flashback in a gameplay
 * stage, and only when turn buttons may show.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Wizards;
using Wizards.Perks;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using Wizards.People;
using Wizards.UI;

public class QuickPerksButton : Button
{
    string defaultText;

    protected override void Update()
    {
        base.Update();
        // The label is captured once, on the first Update after the base update runs.
        if (defaultText == null)
        {
            defaultText = (myText.text);
        }
    }

    protected override void OnClicked()
    {
        base.OnClicked();
        Managers.InGameMenu.LaunchInMode(MenuMode.quickPerks, true);
    }

    protected override void UpdateTextColour()
    {
        base.UpdateTextColour();
        // Applied after the base colour, so the red tint wins while quick perks dev mode is on.
        if (QuickPerksPanel.InDevMode)
        {
            myText.color = new Color(0.8f, 0.2f, 0.2f);
        }
    }

    protected override void OnHover(bool _anchorHovering)
    {
        base.OnHover(_anchorHovering);
        Managers.UI.ShowInfoPanel("Configure Perks", "Add or Remove perks.  Any changes made will only apply to this side mission.");
    }

    protected override bool ShouldBeVisible()
    {
        // Null checks come first, so the later member reads run only once each manager exists.
        return base.ShouldBeVisible() &&
               Managers.Turn != null &&
               Managers.Stage != null && 
               Managers.Level != null &&
               Managers.Save != null &&
               Managers.Turn.CanShowTurnButtons() && 
               Managers.Stage.loadedStageType == Wizards.Stages.StageType.Gameplay && 
               Managers.Level.InFlashback;
    }
}
