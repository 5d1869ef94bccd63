/*
 * Setting button bound to the enemy damage option; a click stores this button's value there.
 */
using Wizards;

public class EnemyDamageButton : DifficultySettingButton<Difficulty.EnemyDamage>
{
    protected override void AssignValue()
    {
        Managers.Options.enemyDamage = settingValue;
    }

    protected override Difficulty.EnemyDamage GetValueFromOptions()
    {
        return Managers.Options.enemyDamage;
    }
}
