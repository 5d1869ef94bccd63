/*
 * Completes for the NecroMedic when a single damage transfer moves at least damageNeeded damage.
 * The constructor subscribes OnTransferDamage to "TransferDamage" messages and OnRemoved
 * unsubscribes it. Nothing accumulates between transfers, so only the target is edited and saved.
 */
using UnityEngine;
using Wizards.People;
using Wizards.SaveSystem;

namespace Wizards.LevelBuilding
{
    public class ScapegoatDamageGoal : ConfidenceGoal
    {
        private int damageNeeded;

        public override CharacterNames character => CharacterNames.NecroMedic;

        public override string goalName => $"Transfer {damageNeeded} damage at once";

        

        public ScapegoatDamageGoal()
        {
            damageNeeded = 3;
            Managers.Message.StartListening<TransferenceObject.TransferenceData>("TransferDamage", this.OnTransferDamage);
        }

        public override void OnRemoved()
        {
            Managers.Message.StopListening<TransferenceObject.TransferenceData>("TransferDamage", this.OnTransferDamage);
        }

        public void OnTransferDamage(TransferenceObject.TransferenceData _transferenceData)
        {
            // Each transfer is judged alone: with a target of 3, transfers of 2 and 2 do nothing,
            // while a single transfer of 3 latches completion.
            if (_transferenceData.damage >= damageNeeded)
            {
                irreversiblyCompleted = true;
            }
        }

        public override bool LevelEditorUI()
        {
            var changed = base.LevelEditorUI();
            changed |= Dev.IntField("Damage Required", ref damageNeeded, 3);

            if (changed)
            {
                damageNeeded = Mathf.Clamp(damageNeeded, 1, 99);
            }

            return changed;
        }

        public override void SaveData(IDataBlockRecorder _writer)
        {
            base.SaveData(_writer);
            _writer.WriteData($"{SaveName}DamageRequired", damageNeeded);
        }

        public override void LoadData(DataBlock _data)
        {
            base.LoadData(_data);
            // The fallback of 3 matches the constructor's target.
            damageNeeded = _data.GetIntValueOrDefault(SaveName+"DamageRequired", 3);
        }
    }
}
