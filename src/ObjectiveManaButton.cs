/*
 * Setting button bound to the mana-from-objectives option; the int is compared by value to pick
 * the selected button.
 */
using Wizards;

public class ObjectiveManaButton : DifficultySettingButton<int>
{
    protected override void AssignValue()
    {
        Managers.Options.ManaFromObjectives = settingValue;
    }

    protected override int GetValueFromOptions()
    {
        return Managers.Options.ManaFromObjectives;
    }
}
