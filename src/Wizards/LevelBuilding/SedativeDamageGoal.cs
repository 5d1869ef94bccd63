/*
 * Sums damage reported in "SedativeDamage" integer-string messages for the NecroMedic and latches
 * completion once the total reaches damageRequired. The constructor subscribes OnSedativeDamage
 * and OnRemoved unsubscribes it; damageDone starts at the C# default of 0. The target is edited in
 * the level editor and always saved, the running total only outside it.
 */
using static Managers;
using UnityEngine;

namespace Wizards.LevelBuilding
{
    using People;
    using SaveSystem;

    public class SedativeDamageGoal : ConfidenceGoal
    {
        private int damageRequired;
        private int damageDone;

        public override CharacterNames character => CharacterNames.NecroMedic;

        public override string goalName => $"Deal {damageRequired} total damage with sedative";

        public override string progressString => $"{damageDone} done";

        public SedativeDamageGoal()
        {
            damageRequired = 3;
            Managers.Message.StartListening<string>("SedativeDamage", this.OnSedativeDamage);
        }

        public override void OnRemoved()
        {
            Managers.Message.StopListening<string>("SedativeDamage", this.OnSedativeDamage);
        }

        public void OnSedativeDamage(string _damageString)
        {
            // A malformed message is logged and ignored rather than throwing, which leaves the
            // total unchanged.
            if (int.TryParse(_damageString, out int damage))
            {
                damageDone += damage;
                // With a target of 3, messages "2" then "1" reach 3 and complete the goal.
                if (damageDone >= damageRequired)
                {
                    irreversiblyCompleted = true;
                }
            }
            else
            {
                Dev.LogError("Message", "SedativeDamage message sent with non-int value:", _damageString);
            }
            
        }

        public override bool LevelEditorUI()
        {
            var changed = base.LevelEditorUI();
            changed |= Dev.IntField("Damage Required", ref damageRequired, 3);

            if (changed)
            {
                // Keeps the target in 1..99 after an edit.
                damageRequired = Mathf.Clamp(damageRequired, 1, 99);
            }

            return changed;
        }

        public override void ResetProgress()
        {
            base.ResetProgress();
            damageDone = 0;
        }

        public override void SaveData(IDataBlockRecorder _writer)
        {
            base.SaveData(_writer);
            _writer.WriteData($"{SaveName}DamageRequired", damageRequired);

            // in level editor we only save info about the setup, not any progress so far
            if (!Save.inLevelEditor)
            {
                _writer.WriteData($"{SaveName}DamageDone", damageDone);
            }
        }

        public override void LoadData(DataBlock _data)
        {
            base.LoadData(_data);
            // The fallback of 3 matches the constructor's target.
            damageRequired = _data.GetIntValueOrDefault(SaveName + "DamageRequired", 3);
            damageDone = _data.GetIntValueOrDefault(SaveName + "DamageDone");
        }
    
    }
}
