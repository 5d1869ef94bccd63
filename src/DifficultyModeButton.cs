/*
 * A menu button for one difficulty mode. It is fully opaque while its mode is the selected one or
 * while hovered, and it reports hovers to the difficulty panel. A click writes its mode into the
 * options, and it can only be clicked while that panel allows buttons.
 */
using Wizards;

public class DifficultyModeButton : Button
{
    public Difficulty.Mode difficultyMode;

    public override bool canHoverWhileUnavailable => false;

    protected override void Update()
    {
        base.Update();

        bool isShown = Managers.Options.difficultyMode == difficultyMode;
        // Buttons that are neither selected nor hovered drop to 30% opacity.
        newBackground.SetAlpha(isShown || isHovering ? 1f : 0.3f);
        if (isHovering)
        {
            Wizards.UI.MenuHelper.difficultyPanel.HoverDifficultyMode(difficultyMode);
        }
    }

    protected override void OnClicked()
    {
        base.OnClicked();
        Managers.Options.SetDifficultyMode(difficultyMode);
        // Passes false, where the setting buttons pass true after their change.
        Wizards.UI.MenuHelper.difficultyPanel.SomethingChanged(false);
    }

    protected override bool ShouldBeVisible()
    {
        return Mode.AnyMenu() && gameObject.activeInHierarchy;
    }

    public override bool IsAvailable()
    {
        return base.IsAvailable() && Wizards.UI.MenuHelper.difficultyPanel.ButtonsAvailable;
    }
}
