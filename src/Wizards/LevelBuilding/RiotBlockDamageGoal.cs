/*
 * Counts hits on the RiotPriest's Riot Block, one per parameterless "RiotBlockDamage" message, and
 * latches completion once the count reaches damageRequired. The constructor subscribes
 * OnRiotBlockHit and OnRemoved unsubscribes it. damageDealt starts at the C# default of 0 because
 * the constructor does not set it. The target is always saved and the count only outside the level
 * editor.
 */
using static Managers;
using UnityEngine;

namespace Wizards.LevelBuilding
{
    using People;
    using SaveSystem;

    public class RiotBlockDamageGoal : ConfidenceGoal
    {
        private int damageRequired;
        private int damageDealt;

        public override CharacterNames character => CharacterNames.RiotPriest;

        public override string goalName => $"Inflict {damageRequired} total damage from enemies hitting your Riot Block.";

        public override string progressString => $"{damageDealt} done";


        public RiotBlockDamageGoal()
        {
            damageRequired = 3;
            Managers.Message.StartListening("RiotBlockDamage", this.OnRiotBlockHit);
        }

        public override void OnRemoved()
        {
            Managers.Message.StopListening("RiotBlockDamage", this.OnRiotBlockHit);
        }

        public void OnRiotBlockHit()
        {
            // Each message adds exactly 1, whatever damage the hit carried; with a target of 3,
            // the third message completes the goal.
            damageDealt++;
            if (damageDealt >= damageRequired)
            {
                irreversiblyCompleted = true;
            }
        }

        public override bool LevelEditorUI()
        {
            var changed = base.LevelEditorUI();
            // The editor label is the field name itself.
            changed |= Dev.IntField(nameof(damageRequired), ref damageRequired, 3);

            if (changed)
            {
                damageRequired = Mathf.Clamp(damageRequired, 1, 99);
            }

            return changed;
        }

        public override void ResetProgress()
        {
            base.ResetProgress();
            damageDealt = 0;
        }

        public override void SaveData(IDataBlockRecorder _writer)
        {
            base.SaveData(_writer);
            // Save keys come from nameof, so renaming damageRequired or damageDealt changes the
            // keys, and older saves then fall back to the LoadData defaults.
            _writer.WriteData(SaveName + nameof(damageRequired), damageRequired);

            // in level editor we only save info about the setup, not any progress so far
            if (!Save.inLevelEditor)
            {
                _writer.WriteData(SaveName + nameof(damageDealt), damageDealt);
            }
        }

        public override void LoadData(DataBlock _data)
        {
            base.LoadData(_data);
            damageRequired = _data.GetIntValueOrDefault(SaveName + nameof(damageRequired), 3);
            damageDealt = _data.GetIntValueOrDefault(SaveName + nameof(damageDealt), 0);
        }
    }
}
