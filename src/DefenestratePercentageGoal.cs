/*
 * Tracks what share of killed enemies were defenestrated, for a confidence goal that is judged
 * only once the level is complete. The constructor subscribes two message handlers, each counting
 * only Enemy people, and OnRemoved unsubscribes them, so the goal keeps counting until OnRemoved
 * is called. CurrentPercentage turns the two counters into a whole percent, which both the
 * progress text and the pass/fail checks compare against minPercentage.
 */
using UnityEngine;
using Wizards.LevelBuilding;
using Wizards.People;
using Wizards.SaveSystem;

public class DefenestratePercentageGoal : ConfidenceGoal
{
    private int minPercentage;
    private int defenestratedCount;
    private int killedCount;

    public override CharacterNames character
    {
        get { return CharacterNames.WitchCop; }
    }

    public DefenestratePercentageGoal()
    {
        minPercentage = 50;
        defenestratedCount = 0;
        killedCount = 0;

        Managers.Message.StartListening<Person>("PersonDefenestrated", OnPersonDefenestrated);
        Managers.Message.StartListening<Person>("PersonKilled", OnPersonKilled);
    }

    public override void OnRemoved()
    {
        Managers.Message.StopListening<Person>("PersonDefenestrated", OnPersonDefenestrated);
        Managers.Message.StopListening<Person>("PersonKilled", OnPersonKilled);
    }

    public override string goalName
    {
        get { return string.Format("Defenestrate at least {0}% of the hostiles you take out", minPercentage); }
    }

    public override string progressString
    {
        get { return string.Format("currently {0}%", CurrentPercentage); }
    }

    public int CurrentPercentage
    {
        get
        {
            // With no kills the share is 0, so there is no division by zero. Otherwise the share
            // is floored and capped at 100: 3 defenestrated out of 7 killed gives 300 / 7 = 42.86,
            // floored to 42; 5 out of 4 gives 125, capped to 100.
            if (killedCount <= 0) return 0;
            return Mathf.Min(100, Mathf.FloorToInt(defenestratedCount * 100f / killedCount));
        }
    }

    public void OnPersonDefenestrated(Person _person)
    {
        if (_person is Enemy)
            defenestratedCount++;
    }

    public void OnPersonKilled(Person _person)
    {
        if (_person is Enemy)
            killedCount++;
    }

    public override bool LevelEditorUI()
    {
        // Clamping runs only after an edit and keeps the target between 0 and 100; the return
        // value reports whether the field changed.
        bool changed = Dev.IntField("Min Percentage", ref minPercentage, 4);
        if (changed)
        {
            minPercentage = Mathf.Clamp(minPercentage, 0, 100);
        }
        return changed;
    }

    public override bool IsObjectiveComplete()
    {
        // Both this and IsObjectiveFailed return false until the level ends; after that exactly
        // one of them is true.
        return Managers.Turn.LevelIsComplete()
               && ((CurrentPercentage >= minPercentage));
    }

    public override bool IsObjectiveFailed()
    {
        return Managers.Turn.LevelIsComplete() && CurrentPercentage < minPercentage;
    }

    public override void ResetProgress()
    {
        base.ResetProgress();
        defenestratedCount = 0;
        killedCount = 0;
    }

    public override void SaveData(IDataBlockRecorder _writer)
    {
        base.SaveData(_writer);
        _writer.WriteData(SaveName + "MinPercentage", minPercentage);
        // The counters are saved only outside the level editor, so an edited level stores just the
        // target. On load, missing counters default to 0 and a missing target to 50.
        if (!Managers.Save.inLevelEditor)
        {
            _writer.WriteData(SaveName + "DefenestratedCount", defenestratedCount);
            _writer.WriteData(SaveName + "KilledCount", killedCount);
        }
    }

    public override void LoadData(DataBlock _data)
    {
        base.LoadData(_data);
        minPercentage = _data.GetIntValueOrDefault(SaveName + "MinPercentage", 50);
        defenestratedCount = _data.GetIntValueOrDefault(SaveName + "DefenestratedCount", 0);
        killedCount = _data.GetIntValueOrDefault(SaveName + "KilledCount", 0);
    }
}
