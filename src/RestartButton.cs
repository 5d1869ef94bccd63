/*
 * Restarts the current level, and is shown only after the turn manager reports game over.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Wizards;

public class RestartButton : Button
{
    protected override void OnClicked()
    {
        base.OnClicked();
        Managers.Level.RestartCurrentLevel(false);
    }

    protected override void OnHover(bool _anchorHovering)
    {
        base.OnHover(_anchorHovering);
        Managers.UI.ShowInfoPanel("Restart", "Go back to the start of this room");
    }

    protected override bool ShouldBeVisible()
    {
        // Turn is checked for null before gameOver is read.
        return base.ShouldBeVisible() && 
               Managers.Turn != null &&
               Managers.Turn.gameOver;
    }
}
