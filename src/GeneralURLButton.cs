/*
 * A button that, after the base click handling, opens its configured url in the browser and is
 * visible whenever active.
 */
using UnityEngine;

public class GeneralURLButton : Button
{
    public string url;

    protected override void OnClicked()
    {
        base.OnClicked();

        Application.OpenURL(url);
    }

    protected override bool ShouldBeVisible()
    {
        return gameObject.activeInHierarchy;
    }
}
