/// <summary>
/// The difficulty modes and the custom settings each mode fixes (see OptionsSettings.SetDifficultyMode).
/// </summary>
public static class Difficulty
{
    public enum Mode
    {
        easy,
        normal,
        hard,
        custom
    }

    public enum EnemyDamage
    {
        normal,
        increased
    }

    public enum ReinforcementArrival
    {
        earlier,
        normal,
        later
    }

    public enum ReinforcementTotal
    {
        normal,
        increased
    }

    /// <summary>
    /// The settings shown in the difficulty options panel.
    /// </summary>
    public enum Setting
    {
        reinforcementArrival,
        reinforcementTotal,
        teamHealth,
        startingMana,
        manaFromObjectives,
        actionsPerTurn,
        enemyDamage
    }

    /// <summary>
    /// The label a feedback card carries for the mode, e.g. "Difficulty: hard".
    /// </summary>
    public static string Label(this Mode _mode)
    {
        return "Difficulty: " + _mode;
    }
}
