using UnityEngine;
using Wizards.UI;

/// <summary>
/// Main menu button that opens a web page.
/// </summary>
public class MenuURLButton : MainMenuButton
{
    public string url;

    protected override void Awake()
    {
        base.Awake();
        // The url is read when clicked, so subclasses can set it after Awake.
        AssignAction(() => Application.OpenURL(url));
    }
}
