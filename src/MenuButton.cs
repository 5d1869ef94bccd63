/*
 * Menu button hidden while a fade runs (visible when there is no fade manager) and available only
 * when the base check and shouldBeAvailable both allow it.
 */
using UnityEngine;
using Wizards;

public class MenuButton : Button
{
    public bool shouldBeAvailable;

    protected override bool ShouldBeVisible()
    {
        if (Managers.Fade == null)
        {
            return true;
        }

        return !Managers.Fade.FadeIsInProgress();
    }

    public override bool IsAvailable()
    {
        return base.IsAvailable() && shouldBeAvailable;
    }
}
