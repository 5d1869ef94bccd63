/*
 * A button that is always visible, draws its text in the unselected colour, and on click opens the
 * in-game menu in main mode and highlights tips.
 */
using UnityEngine;
using UnityEngine.Events;
using Wizards.UI;
using TMPro;
using UnityEngine.UI;
using Wizards;
using Wizards.Controls;

public class ObjectiveHintButton : Button 
{
    protected override Color textColor => unselectedColour;

    protected override void OnClicked() 
    {
        base.OnClicked();
        
        Managers.InGameMenu.LaunchInMode(MenuMode.main);
        
        Managers.Tips.Highlight();
    }

    protected override bool ShouldBeVisible()
    {
        return true;
    }
}
