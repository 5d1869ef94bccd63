/*
 * Counts Death's Door eliminations and completes when the count reaches enemiesNeeded. Each
 * PersonDeathsDoored message adds one, whoever the person is; the constructor subscribes and
 * OnRemoved unsubscribes. Completion is computed from the count on every call rather than from a
 * latched flag, so ResetProgress zeroing the count makes the goal incomplete again. The threshold
 * is always saved, and the count only outside the level editor.
 */
using UnityEngine;
using Wizards.People;
using Wizards.SaveSystem;
using Wizards.LevelBuilding;

namespace Wizards
{
    public class DeathsDoorTotalGoal : ConfidenceGoal
    {
        private int enemiesNeeded;
        /// <summary>
        /// Running total across the whole level, not reset per turn.
        /// </summary>
        private int enemiesDoored;

        override public People.CharacterNames character
        {
            get
            {
                return People.CharacterNames.NecroMedic;
            }
        }

        public DeathsDoorTotalGoal() : base()
        {
            enemiesNeeded = 1;
            enemiesDoored = 0;

            Managers.Message.StartListening<Person>("PersonDeathsDoored", OnPersonDoored);
        }

        public override void OnRemoved()
        {
            Managers.Message.StopListening<Person>("PersonDeathsDoored", OnPersonDoored);
        }

        override public string goalName
        {
            get
            {
                return "Use Death's Door to eliminate " + Dev.CountStringPluralised(enemiesNeeded, "hostile");
            }
        }

        public override string progressString
        {
            get
            {
                return string.Format("{0} done", enemiesDoored);
            }
        }

        public void OnPersonDoored(Person _person)
        {
            enemiesDoored++;
        }

        public override bool IsObjectiveComplete()
        {
            // Example: with 2 needed, this becomes true after the second message.
            return enemiesDoored >= enemiesNeeded;
        }

        public override bool LevelEditorUI()
        {
            bool updated = base.LevelEditorUI() | Dev.IntField("Enemies Needed", ref enemiesNeeded, turnFieldWidth);
            if(updated)
            {
                // Kept within 1 to 99; on load it falls back to 1.
                enemiesNeeded = Mathf.Clamp(enemiesNeeded, 1, 99);
            }
            return updated;
        }

        public override void ResetProgress()
        {
            base.ResetProgress();
            enemiesDoored = 0;
        }

        public override void SaveData(IDataBlockRecorder _writer)
        {
            base.SaveData(_writer);
            _writer.WriteData(SaveName + "EnemiesNeeded", enemiesNeeded);

            if(!Managers.Save.inLevelEditor)
            {
                _writer.WriteData(SaveName + "EnemiesDoored", enemiesDoored);
            }
        }

        public override void LoadData(DataBlock _data)
        {
            base.LoadData(_data);
            enemiesNeeded = _data.GetIntValueOrDefault(SaveName + "EnemiesNeeded", 1);
            enemiesDoored = _data.GetIntValueOrDefault(SaveName + "EnemiesDoored", 0);
        }
    }
}
