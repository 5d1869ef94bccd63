/*
 * Plays the normal click, then opens the in-game menu in its end-of-demo mode.
 */
using UnityEngine;
using Wizards.UI;

public class DemoEndButton : Button
{
    protected override void OnClicked()
    {
        base.OnClicked();
        Managers.InGameMenu.LaunchInMode(MenuMode.endDemo);
    }
}
