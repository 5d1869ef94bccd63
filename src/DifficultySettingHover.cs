/*
 * Tells the difficulty panel which setting is under the mouse, on every frame the MouseOverCheck
 * built at wake reports a hover.
 */
using UnityEngine;
using Wizards.UI;

public class DifficultySettingHover : MonoBehaviour
{
    public Difficulty.Setting setting;

    MouseOverCheck mouseOver;

    void Awake()
    {
        mouseOver = new MouseOverCheck(this);
    }

    void Update()
    {
        if (mouseOver.Check())
        {
            Wizards.UI.MenuHelper.difficultyPanel.HoveringSetting(setting);
        }
    }
}
