/*
 * Deadline goal that counts enemies defenestrated before the deadline passes. It completes at
 * enemiesNeeded and fails if the deadline expires short of it. Each PersonDefenestrated message
 * adds one only for an Enemy while the goal is not expired. The moment the count reaches the
 * target, it asks the base class to latch an early finish. Completion and failure are both
 * computed from the count, not from the inherited flag. The threshold is always saved, and the
 * count only outside the level editor.
 */
using UnityEngine;
using Wizards.People;
using Wizards.SaveSystem;

namespace Wizards
{
    public class DefenestrateBeforeTurnGoal : BeforeTurnGoal
    {
        private int enemiesNeeded;
        private int enemiesDefenestrated;

        override public People.CharacterNames character
        {
            get
            {
                return People.CharacterNames.WitchCop;
            }
        }

        public override string goalName
        {
            get
            {
                return string.Format("Defenestrate {0} by the end of Turn {1}",
                    Dev.CountStringPluralised(enemiesNeeded, "hostile"), beforeTurnNumber - 1);
            }
        }

        public override string progressString
        {
            get
            {
                return string.Format("{0} done", enemiesDefenestrated);
            }
        }

        public DefenestrateBeforeTurnGoal() : base()
        {
            enemiesNeeded = 1;
            enemiesDefenestrated = 0;

            Managers.Message.StartListening<Person>("PersonDefenestrated", OnPersonDefenestrated);
        }

        public override void OnRemoved()
        {
            Managers.Message.StopListening<Person>("PersonDefenestrated", OnPersonDefenestrated);
        }

        public void OnPersonDefenestrated(Person _person)
        {
            // Once the goal has expired, further defenestrations are ignored, so the count cannot
            // reach the target afterwards.
            if(!Expired && _person is Enemy)
            {
                enemiesDefenestrated++;
                // This runs on every qualifying message at or past the target, but the early flag
                // only latches while Early holds.
                if(IsObjectiveComplete())
                {
                    CheckCompletedEarly();
                }
            }
        }

        public override bool IsObjectiveComplete()
        {
            return enemiesDefenestrated >= enemiesNeeded;
        }

        public override bool IsObjectiveFailed()
        {
            // Example: with 2 needed, a last allowed turn of 3 and one enemy defenestrated, this
            // returns true on turn 4.
            return enemiesDefenestrated < enemiesNeeded && Expired;
        }

        public override bool LevelEditorUI()
        {
            bool updated = base.LevelEditorUI() | Dev.IntField("Enemies Needed", ref enemiesNeeded, turnFieldWidth);
            if(updated)
            {
                enemiesNeeded = Mathf.Clamp(enemiesNeeded, 1, 99);
            }
            return updated;
        }

        public override void ResetProgress()
        {
            base.ResetProgress();
            enemiesDefenestrated = 0;
        }

        public override void SaveData(IDataBlockRecorder _writer)
        {
            base.SaveData(_writer);
            _writer.WriteData(SaveName + "EnemiesNeeded", enemiesNeeded);
            
            if(!Managers.Save.inLevelEditor)
            {
                _writer.WriteData(SaveName + "EnemiesDefenestrated", enemiesDefenestrated);
            }
        }

        public override void LoadData(DataBlock _data)
        {
            base.LoadData(_data);
            enemiesNeeded = _data.GetIntValueOrDefault(SaveName + "EnemiesNeeded", 1);
            enemiesDefenestrated = _data.GetIntValueOrDefault(SaveName + "EnemiesDefenestrated", 0);
        }
    }
}
