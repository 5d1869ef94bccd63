/*
 * Generic base for buttons that each hold one value of a difficulty setting. Subclasses say how to
 * read the current option and how to store settingValue into it. Every frame the stored option is
 * compared with this button's value by Equals, and the result drives both brightness and border.
 * Several buttons sharing one setting therefore behave like a radio group.
 */
using UnityEngine;
using TMPro;
using Wizards;

public abstract class DifficultySettingButton<T> : Button
{
    public T settingValue;

    private Color defaultColor;

    protected abstract T GetValueFromOptions();

    protected abstract void AssignValue();

    protected override Color textColor => defaultColor;

    public override bool canHoverWhileUnavailable => false;

    protected override void Awake()
    {
        base.Awake();
        // Captured once at wake; textColor always returns this colour afterwards.
        defaultColor = myText.color;
    }

    protected override void Update()
    {
        base.Update();

        var difficultyValue = GetValueFromOptions();
        // For an int setting, a button holding 2 lights up only while the option is exactly 2.
        bool isShown = difficultyValue.Equals(settingValue);
        newBackground.SetAlpha(isShown || isHovering ? 1f : 0.3f);
    }

    protected override void OnClicked()
    {
        base.OnClicked();
        AssignValue();
        Wizards.UI.MenuHelper.difficultyPanel.SomethingChanged(true);
    }

    protected override bool ShouldShowBorder()
    {
        var difficultyValue = GetValueFromOptions();
        bool shouldShow = difficultyValue.Equals(settingValue);

        return shouldShow;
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
