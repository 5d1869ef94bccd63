/*
 * Each frame, enables the word-by-word text only while its menu is enabled, active in the
 * hierarchy and in closed-focus mode.
 */
using UnityEngine;
using Wizards.UI;

public class NewsComputer : MonoBehaviour
{
    public WordByWordText text;
    public ResponsiveMenu menu;

    void Awake()
    {
    }

    void Update()
    {
        text.enabled = menu.menuMode == ResponsiveMenu.MenuModes.closedFocus
                       && menu.enabled && menu.gameObject.activeInHierarchy;
    }
}
