using UnityEngine;

/// <summary>
/// A menu in the scene that is open, closed, or closed with the player's focus on it.
/// </summary>
public class ResponsiveMenu : MonoBehaviour
{
    public enum MenuModes { closed, closedFocus, open }

    public MenuModes menuMode;
}
