/*
 * WitchCop goal that sums knockback amounts from "WitchKnockback" messages, which arrive as
 * strings, until the total reaches kbNeeded. It subscribes in the constructor and unsubscribes in
 * OnRemoved. kbNeeded is set in the level editor and always saved. kbDealt is saved only outside
 * the editor, restored with a default of 0, and cleared by ResetProgress.
 */
using UnityEngine;
using UnityEngine.UI;
using Wizards;
using Wizards.SaveSystem;
using Wizards.LevelBuilding;

namespace Wizards.LevelBuilding
{
    public class WitchTotalKnockbackGoal : ConfidenceGoal
    {
        private int kbNeeded;
        private int kbDealt;
        public override Wizards.People.CharacterNames character => Wizards.People.CharacterNames.WitchCop;

        public WitchTotalKnockbackGoal()
        {
            kbNeeded = 3;
            kbDealt = 0;
            Managers.Message.StartListening<string>("WitchKnockback", OnKnockback);
            
        }

        public override void OnRemoved()
        {
            Managers.Message.StopListening<string>("WitchKnockback", OnKnockback);
        }

        public override string goalName => string.Format("Have Jen deal a total of {0} knockback (cumulative)", kbNeeded);

        public override string progressString => string.Format("{0} done", kbDealt);

        public void OnKnockback(string _damageString)
        {
            int num;
            if (int.TryParse(_damageString, out num))
            {
                // Cumulative: payloads "1" and "2" with kbNeeded 3 complete on the second.
                kbDealt += num;
                if (kbDealt >= kbNeeded)
                {
                    irreversiblyCompleted = true;
                }   
            }
            else
            {
                // Bad payloads are only logged; the total is unchanged.
                Dev.LogError(new object[]
                {
                    "Message",
                    "message sent with non-int value:",
                    _damageString
                });
            }
        }

        public override bool LevelEditorUI()
        {
            bool wasChanged = base.LevelEditorUI();
            wasChanged |= Dev.IntField("Knockback Needed", ref kbNeeded, 3);
            if (wasChanged)
            {
                // Clamped to 1..99 after an edit.
                kbNeeded = Mathf.Clamp(kbNeeded, 1, 99);
            }
            return wasChanged;
        }

        public override void ResetProgress()
        {
            base.ResetProgress();
            kbDealt = 0;
        }

        public override void SaveData(IDataBlockRecorder _writer)
        {
            base.SaveData(_writer);
            _writer.WriteData(SaveName + "kbNeeded", kbNeeded);
            if (!Managers.Save.inLevelEditor)
            {
                _writer.WriteData(SaveName + "kbDealt", kbDealt);
            }
        }

        public override void LoadData(DataBlock _data)
        {
            base.LoadData(_data);
            kbNeeded = _data.GetIntValueOrDefault(SaveName + "kbNeeded", 3);
            kbDealt = _data.GetIntValueOrDefault(SaveName + "kbDealt", 0);
        }
    }
}
