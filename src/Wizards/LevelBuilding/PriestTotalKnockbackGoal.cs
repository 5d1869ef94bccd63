/*
 * Accumulates knockback amounts sent as integer strings in "PriestKnockback" messages for the
 * RiotPriest character. The constructor subscribes OnKnockback and OnRemoved unsubscribes it.
 * There is no IsObjectiveComplete override here; the handler sets irreversiblyCompleted instead,
 * once the sum reaches kbNeeded. The target is edited in the level editor and always saved, while
 * the running total is saved only outside it.
 */
using static Managers;
using UnityEngine;
using Wizards.People;
using Wizards.SaveSystem;

namespace Wizards.LevelBuilding
{
    /// <summary>
    /// Completes permanently once the summed knockback from "PriestKnockback" messages reaches
    /// kbNeeded.
    /// </summary>
    public class PriestTotalKnockbackGoal : ConfidenceGoal
    {
        private int kbNeeded;
        private int kbDealt;

        public override CharacterNames character => CharacterNames.RiotPriest;

        public PriestTotalKnockbackGoal()
        {
            kbNeeded = 3;
            kbDealt = 0;
            Managers.Message.StartListening<string>("PriestKnockback", this.OnKnockback);
        }
        public override void OnRemoved()
        {
            Managers.Message.StopListening<string>("PriestKnockback", this.OnKnockback);
        }

        public override string goalName => $"Have Dall deal a total of {kbNeeded} knockback (cumulative)";

        public override string progressString => $"{kbDealt} done";

        public void OnKnockback(string _damageString)
        {
            // TryParse lets a malformed message be logged and ignored instead of throwing, which
            // leaves kbDealt unchanged.
            if (int.TryParse(_damageString, out int knockback))
            {
                kbDealt += knockback;
                // With kbNeeded 3, messages "1" then "2" bring kbDealt to 3 and latch completion;
                // later messages still add to the total.
                if (kbDealt >= kbNeeded)
                {
                    irreversiblyCompleted = true;
                }
            }
            else
            {
                Dev.LogError("Message", "message sent with non-int value:", _damageString);
            }
            
        }

        public override bool LevelEditorUI()
        {
            var changed = base.LevelEditorUI();
            changed |= Dev.IntField("Knockback Needed", ref kbNeeded, 3);

            if (changed)
            {
                // Keeps the target in 1..99 after any edit, so 0 becomes 1.
                kbNeeded = Mathf.Clamp(kbNeeded, 1, 99);
            }

            return changed;
        }

        public override void ResetProgress()
        {
            base.ResetProgress();
            kbDealt = 0;
        }

        public override void SaveData(IDataBlockRecorder _writer)
        {
            base.SaveData(_writer);
            _writer.WriteData($"{SaveName}kbNeeded", kbNeeded);

            // in level editor we only save info about the setup, not any progress so far
            if (!Save.inLevelEditor)
            {
                _writer.WriteData($"{SaveName}kbDealt", kbDealt);
            }
        }

        public override void LoadData(DataBlock _data)
        {
            base.LoadData(_data);
            // The fallback of 3 matches the constructor default for saves without this key.
            this.kbNeeded = _data.GetIntValueOrDefault(SaveName + "kbNeeded", 3);
            this.kbDealt = _data.GetIntValueOrDefault(SaveName + "kbDealt");
        }
    
    }
}
