/*
 * Switches to the menu scene on Start, and wires the main menu button to the in-game menu's main
 * panel click handler.
 */
using UnityEngine;

using Wizards;
using Wizards.UI;

public class BetaEndScreen : MonoBehaviour
{
    public MainMenuButton mainMenuButton;

    void Awake()
    {
        mainMenuButton.AssignAction(OnMainMenuClick);
    }

    void Start()
    {
        Mode.ChangeToMenuScene();
    }

    public void OnMainMenuClick()
    {
        var menu = Managers.InGameMenu;
        menu.mainPanel.OnMenuClick();
    }
}
