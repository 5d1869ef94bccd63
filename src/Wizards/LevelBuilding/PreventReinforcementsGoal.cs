/*
 * Counts reinforcements reported as blocked and treats the goal as done once the running total
 * reaches a target set in the level editor. The constructor subscribes OnReinforcementBlocked to
 * "ReinforcementBlocked" string messages, and OnRemoved must unsubscribe the same handler so that
 * a discarded goal stops counting. Completion is not latched but recomputed from the two counters
 * on each call. The target is always saved, while the count is saved only outside the level
 * editor, so editor saves carry the setup alone.
 */
using static Managers;
using UnityEngine;
using Wizards.People;
using Wizards.SaveSystem;

namespace Wizards.LevelBuilding
{
    public class PreventReinforcementsGoal : ConfidenceGoal
    {
        private int reinforcementsNeeded;
        private int reinforcementsPrevented;

        public override CharacterNames character => CharacterNames.NavySeer;

        public PreventReinforcementsGoal()
        {
            reinforcementsNeeded = 1;
            reinforcementsPrevented = 0;
            Managers.Message.StartListening<string>("ReinforcementBlocked", this.OnReinforcementBlocked);
        }

        public override void OnRemoved()
        {
            Managers.Message.StopListening<string>("ReinforcementBlocked", this.OnReinforcementBlocked);
        }

        public override string goalName => 
            "Prevent " + Dev.CountStringPluralised(reinforcementsNeeded, "reinforcement") + " in total";

        public override string progressString =>
            string.Format("{0} done", reinforcementsPrevented);

        public void OnReinforcementBlocked(string _countString)
        {
            // The message text must be an integer string, since int.Parse throws on anything else;
            // a message of "2" adds 2 to the total.
            int blocked = int.Parse(_countString);
            reinforcementsPrevented += blocked;
        }

        public override bool IsObjectiveComplete()
        {
            return reinforcementsPrevented >= reinforcementsNeeded;
        }

        public override bool LevelEditorUI()
        {
            bool changed = base.LevelEditorUI();
            // The |= keeps a change already reported by the base editor fields, so either edit
            // marks the goal as changed.
            changed |= Dev.IntField("Reinforcements Needed", ref reinforcementsNeeded, 3);
            
            if (changed)
            {
                // Clamping only after an edit keeps the target in 1..99, so typing 0 yields 1 and
                // 150 yields 99.
                reinforcementsNeeded = Mathf.Clamp(reinforcementsNeeded, 1, 99);
            }

            return changed;
        }

        public override void ResetProgress()
        {
            base.ResetProgress();
            reinforcementsPrevented = 0;
        }

        public override void SaveData(IDataBlockRecorder _writer)
        {
            base.SaveData(_writer);
            _writer.WriteData(this.SaveName + "ReinforcementsNeeded", reinforcementsNeeded);

            // in level editor we only save info about the setup, not any progress so far
            if (!Save.inLevelEditor)
            {
                _writer.WriteData(this.SaveName + "ReinforcementsPrevented", reinforcementsPrevented);
            }
        }

        public override void LoadData(DataBlock _data)
        {
            base.LoadData(_data);
            // The fallback of 1 matches the constructor's target for saves without this key.
            this.reinforcementsNeeded = _data.GetIntValueOrDefault(this.SaveName + "ReinforcementsNeeded", 1);
            this.reinforcementsPrevented = _data.GetIntValueOrDefault(this.SaveName + "ReinforcementsPrevented");
        }
    }
}
