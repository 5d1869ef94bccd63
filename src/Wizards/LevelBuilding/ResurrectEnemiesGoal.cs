/*
 * Counts enemies resurrected while unconscious, for the NecroMedic, and completes once the count
 * reaches enemiesNeeded. It listens to the same "Resurrecting" Person messages as
 * ResurrectAllyGoal, subscribing in the constructor and unsubscribing in OnRemoved. Completion is
 * recomputed from the counters on each call. The target is always saved and the count only outside
 * the level editor.
 */
using static Managers;
using UnityEngine;
using Wizards.People;

namespace Wizards.LevelBuilding
{
    public class ResurrectEnemiesGoal : ConfidenceGoal
    {
        private int enemiesNeeded;
        private int enemiesResurrected;

        public override CharacterNames character => CharacterNames.NecroMedic;

        public ResurrectEnemiesGoal()
        {
            enemiesNeeded = 1;
            enemiesResurrected = 0;
            Managers.Message.StartListening<Person>("Resurrecting", this.OnResurrect);
        }

        public override void OnRemoved()
        {
            Managers.Message.StopListening<Person>("Resurrecting", this.OnResurrect);
        }

        public override string goalName
        {
            get
            {
                // A target of 1 uses the singular wording; a target of 3 gives "Resurrect 3
                // unconscious hostiles".
                if (enemiesNeeded <= 1)
                {
                    return "Resurrect an unconscious hostile";
                }
                return $"Resurrect {enemiesNeeded} unconscious hostiles";
            }
        }

        public override string progressString
        {
            get
            {
                if (enemiesNeeded <= 1)
                {
                    // A single-target goal gives no progress text.
                    return null;
                }

                return $"{enemiesResurrected} done";
            }
        }

        public void OnResurrect(Person _person)
        {
            // The person must still be not alive when the message is handled and must belong to
            // the Enemies allegiance, so a living enemy or a downed wizard adds nothing.
            if (!_person.Alive() && _person.allegiance == Allegiance.Enemies)
            {
                enemiesResurrected++;
            }
        }

        public override bool IsObjectiveComplete()
        {
            return enemiesResurrected >= enemiesNeeded;
        }

        public override bool LevelEditorUI()
        {
            var changed = base.LevelEditorUI();
            changed |= Dev.IntField("Enemies Needed", ref enemiesNeeded, 3);

            if (changed)
            {
                // Keeps the target in 1..99 after an edit.
                enemiesNeeded = Mathf.Clamp(enemiesNeeded, 1, 99);
            }

            return changed;
        }

        public override void ResetProgress()
        {
            base.ResetProgress();
            enemiesResurrected = 0;
        }

        public override void SaveData(SaveSystem.IDataBlockRecorder _writer)
        {
            base.SaveData(_writer);
            _writer.WriteData($"{this.SaveName}EnemiesNeeded", enemiesNeeded);
            // in level editor we only save info about the setup, not any progress so far
            if (!Save.inLevelEditor)
            {
                _writer.WriteData($"{this.SaveName}EnemiesResurrected", enemiesResurrected);
            }
        }

        public override void LoadData(SaveSystem.DataBlock _data)
        {
            base.LoadData(_data);
            // Missing keys fall back to the constructor's target of 1.
            this.enemiesNeeded = _data.GetIntValueOrDefault(this.SaveName + "EnemiesNeeded", 1);
            this.enemiesResurrected = _data.GetIntValueOrDefault(this.SaveName + "EnemiesResurrected");
        }
    }
}
