/*
 * Completes when the WitchCop defenestrates enemiesNeeded enemies within one turn. Each
 * PersonDefenestrated message counts only for an Enemy while the turn manager's last person to act
 * is the WitchCop. The count restarts whenever turnsCompleted differs from the turn of the
 * previous counted defenestration. Reaching the target latches the inherited flag, which
 * IsObjectiveComplete returns, so later turns cannot undo it. The threshold is always saved, and
 * the count and its turn only outside the level editor.
 */
using UnityEngine;
using Wizards.People;
using Wizards.SaveSystem;
using Wizards.LevelBuilding;

namespace Wizards
{
    public class DefenestrateInOneTurnGoal : ConfidenceGoal
    {
        private int enemiesNeeded;
        /// <summary>
        /// Count for the turn stored below only; it becomes stale once the turn moves on.
        /// </summary>
        private int enemiesDefenestrated;
        /// <summary>
        /// -1 marks that nothing has been counted yet, so the first counted defenestration always
        /// resets the count.
        /// </summary>
        private int turnSomeoneWasLastDefenestrated = -1;

        override public People.CharacterNames character
        {
            get
            {
                return People.CharacterNames.WitchCop;
            }
        }

        public DefenestrateInOneTurnGoal() : base()
        {
            enemiesNeeded = 1;
            enemiesDefenestrated = 0;

            Managers.Message.StartListening<Person>("PersonDefenestrated", OnPersonDefenestrated);
        }

        public override void OnRemoved()
        {
            Managers.Message.StopListening<Person>("PersonDefenestrated", OnPersonDefenestrated);
        }

        public override string goalName
        {
            get
            {
                return "Defenestrate " + Dev.CountStringPluralised(enemiesNeeded, "hostile") + " in one turn";
            }
        }

        public override string progressString
        {
            get
            {
                return DescriptionOrProgress();
            }
        }

        private string DescriptionOrProgress()
        {
            // Until someone has been counted this turn, the progress text falls back to the shared
            // defenestration instructions.
            if(Managers.Turn.turnsCompleted == turnSomeoneWasLastDefenestrated)
            {
                return string.Format("{0} done", enemiesDefenestrated);
            }
            else
            {
                return InstructionManager.defenestrateDescription;
            }
        }

        public void OnPersonDefenestrated(Person _person)
        {
            if(_person is Enemy && Managers.Turn.lastPersonToAct.classSO.character == CharacterNames.WitchCop)
            {
                // Example with 2 needed: one enemy on turn 3 gives 1; the next one on turn 4
                // resets the count to 0 and then counts 1, so the goal is still incomplete.
                if(Managers.Turn.turnsCompleted != turnSomeoneWasLastDefenestrated)
                {
                    enemiesDefenestrated = 0;
                    turnSomeoneWasLastDefenestrated = Managers.Turn.turnsCompleted;
                }

                enemiesDefenestrated++;
                if(enemiesDefenestrated >= enemiesNeeded)
                {
                    irreversiblyCompleted = true;
                }
            }
        }

        public override bool IsObjectiveComplete()
        {
            return irreversiblyCompleted;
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
            turnSomeoneWasLastDefenestrated = -1;
        }

        public override void SaveData(IDataBlockRecorder _writer)
        {
            base.SaveData(_writer);
            _writer.WriteData(SaveName + "EnemiesNeeded", enemiesNeeded);

            if(!Managers.Save.inLevelEditor)
            {
                _writer.WriteData(SaveName + "EnemiesDefenestrated", enemiesDefenestrated);
                _writer.WriteData(SaveName + "turnSomeoneWasLastDefenestrated", turnSomeoneWasLastDefenestrated);
            }
        }

        public override void LoadData(DataBlock _data)
        {
            base.LoadData(_data);
            enemiesNeeded = _data.GetIntValueOrDefault(SaveName + "EnemiesNeeded", 1);
            enemiesDefenestrated = _data.GetIntValueOrDefault(SaveName + "EnemiesDefenestrated", 0);
            turnSomeoneWasLastDefenestrated = _data.GetIntValueOrDefault(SaveName + "turnSomeoneWasLastDefenestrated", -1);
        }
    }
}
