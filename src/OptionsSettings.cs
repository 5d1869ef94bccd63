/*
 * Holds difficulty and general options, saved as local options under the name "Options". A named
 * difficulty mode fills every difficulty field from a preset. Only custom mode keeps individually
 * chosen values, so only custom mode writes those values to the save and reads them back. Several
 * numeric settings pass through Dev.GetClosest on assignment against a short list of allowed
 * values.
 */
using UnityEngine;
using UnityEngine.UI;
using Wizards.SaveSystem;
public class OptionsSettings : SaveOptionsBehaviour, ISaveableComponent
{
    public override bool LocalOptions { get { return true; } }

    public Difficulty.ReinforcementArrival reinforcementArrival;
    public Difficulty.ReinforcementTotal reinforcementTotal;
    private float _teamHealth = 1f;
    /// <summary>
    /// Each of these setters passes the assigned value and its list to Dev.GetClosest and stores
    /// the result. The lists are 0.5, 1 or 2 for team health, 0 to 2 for starting mana, 0 or 1 for
    /// objective mana, and 1 or 2 for actions per turn.
    /// </summary>
    public float TeamHealth { get { return _teamHealth; } set { _teamHealth = Dev.GetClosest(value, new float[] { 0.5f, 1f, 2f }); } }
    private int _startingMana = 1;
    public int StartingMana { get { return _startingMana; } set { _startingMana = Dev.GetClosest(value, new int[] { 0, 1, 2 }); } }
    private int _manaFromObjectives = 1;
    public int ManaFromObjectives { get { return _manaFromObjectives; } set { _manaFromObjectives = Dev.GetClosest(value, new int[] { 0, 1 }); } }
    private int _actionsPerTurn = 1;
    public int ActionsPerTurn { get { return _actionsPerTurn; } set { _actionsPerTurn = Dev.GetClosest(value, new int[] { 1, 2 }); } }
    public Difficulty.EnemyDamage enemyDamage;
    public Difficulty.Mode difficultyMode { get; private set; }
    public bool highVisLaserSights;
    /// <summary>
    /// True when either mana source is off, as in the hard preset, where both are 0.
    /// </summary>
    public bool ExtraLevelMana { get { return ManaFromObjectives == 0 || StartingMana == 0; } }

    public bool skipAllDialog;
    public bool saveOptionsNow;
    public bool developerCommentary;
    /// <summary>
    /// Commentary needs both the option and the Steam check for the commentary DLC.
    /// </summary>
    public bool CommentaryEnabled { get { return developerCommentary && Managers.Steam.CommentaryDlcAvailable(); } }
    

    public override string SaveName => "Options";

    protected override void Awake()
    {
        base.Awake();
        // Starts from normal difficulty and applies its preset before any saved options are
        // loaded.
        difficultyMode = Difficulty.Mode.normal;

        SetDifficultyOptionsFromMode();
    }

    void Update()
    {
        // Setting the flag asks for an options save on the next frame; clearing it afterwards
        // makes the save happen once.
        if (saveOptionsNow)
        {
            Managers.Save.SaveOptionsData();
            saveOptionsNow = false;
        }
    }

    public void SetDifficultyMode(Difficulty.Mode _mode)
    {
        difficultyMode = _mode;
        SetDifficultyOptionsFromMode();
    }

    private void SetDifficultyOptionsFromMode()
    {
        // Custom mode has no case here, so switching to it leaves the current values unchanged.
        switch (difficultyMode)
        {
            case Difficulty.Mode.normal:
                reinforcementArrival = Difficulty.ReinforcementArrival.normal;
                reinforcementTotal = Difficulty.ReinforcementTotal.normal;
                TeamHealth = 1;
                StartingMana = 1;
                ManaFromObjectives = 1;
                ActionsPerTurn = 1;
                enemyDamage = Difficulty.EnemyDamage.normal;
                break;
            case Difficulty.Mode.hard:
                reinforcementArrival = Difficulty.ReinforcementArrival.earlier;
                reinforcementTotal = Difficulty.ReinforcementTotal.increased;
                TeamHealth = 1;
                StartingMana = 0;
                ManaFromObjectives = 0;
                ActionsPerTurn = 1;
                enemyDamage = Difficulty.EnemyDamage.increased;
                break;
            case Difficulty.Mode.easy:
                reinforcementArrival = Difficulty.ReinforcementArrival.later;
                reinforcementTotal = Difficulty.ReinforcementTotal.normal;
                TeamHealth = 2;
                StartingMana = 1;
                ManaFromObjectives = 1;
                ActionsPerTurn = 1;
                enemyDamage = Difficulty.EnemyDamage.normal;
                break;
        }
    }

    public void SaveData(IDataBlockRecorder _writer)
    {
        _writer.WriteData("HighVisLaserSights", highVisLaserSights);
        _writer.WriteData("difficultyMode", difficultyMode);
        _writer.WriteData("skipAllDialog", skipAllDialog);
        // Preset modes store only the mode, since their values are rebuilt from it after loading.
        if (difficultyMode == Difficulty.Mode.custom)
        {
            _writer.WriteData("reinforcementArrival", reinforcementArrival);
            _writer.WriteData("reinforcementTotal", reinforcementTotal);
            _writer.WriteData("teamHealth", TeamHealth);
            _writer.WriteData("startingMana", StartingMana);
            _writer.WriteData("manaFromObjectives", ManaFromObjectives);
            _writer.WriteData("actionsPerTurn", ActionsPerTurn);
            _writer.WriteData("enemyDamage", enemyDamage);
        }
        // Commentary is written only when it is on; on load a missing key reads as false.
        if (developerCommentary)
        {
            _writer.WriteData("developerCommentary", developerCommentary);
        }
    }

    public void LoadData(DataBlock _data)
    {
        highVisLaserSights =
            _data.GetBoolValueOrDefault("HighVisLaserSights", false);
        difficultyMode = _data.GetEnumValueOrDefault("difficultyMode", Difficulty.Mode.normal);
        // skipAllDialog is not restored: it is set to false whatever value was saved.
        skipAllDialog = false;
        developerCommentary = _data.GetBoolValueOrDefault("developerCommentary", false);

        if (difficultyMode == Difficulty.Mode.custom)
        {
            reinforcementArrival = _data.GetEnumValueOrDefault("reinforcementArrival",
                Difficulty.ReinforcementArrival.normal);
            reinforcementTotal = _data.GetEnumValueOrDefault("reinforcementTotal",
                Difficulty.ReinforcementTotal.normal);
            TeamHealth = _data.GetFloatValueOrDefault("teamHealth", 1);
            StartingMana = _data.GetIntValueOrDefault("startingMana", 1);
            ManaFromObjectives = _data.GetIntValueOrDefault("manaFromObjectives", 1);
            ActionsPerTurn = _data.GetIntValueOrDefault("actionsPerTurn", 1);
            enemyDamage = _data.GetEnumValueOrDefault("enemyDamage",
                Difficulty.EnemyDamage.normal);
        }
    }

    public void FinishLoadingData()
    {
        // After loading, named modes have their preset reapplied. Custom mode keeps the values
        // read in LoadData because the switch has no custom case.
        SetDifficultyOptionsFromMode();
    }
}
