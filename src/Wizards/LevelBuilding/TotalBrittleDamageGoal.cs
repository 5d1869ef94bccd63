/*
 * Druid goal that sums the bonus damage reported by "GlobbedDamage" messages until the total
 * reaches damageNeeded. The constructor subscribes and OnRemoved unsubscribes. Payloads arrive as
 * strings and are parsed before they are added. damageNeeded is authored in the level editor and
 * always saved, while damageDealt is saved only outside the editor and restored with 0 as its
 * default.
 */
using UnityEngine;
using UnityEngine.UI;
using Wizards;
using Wizards.SaveSystem;
using Wizards.LevelBuilding;

namespace Wizards.LevelBuilding
{
    public class TotalBrittleDamageGoal : ConfidenceGoal
    {
        private int damageNeeded;
        private int damageDealt;
        public override Wizards.People.CharacterNames character => Wizards.People.CharacterNames.Druid;

        public TotalBrittleDamageGoal()
        {
            damageNeeded = 3;
            Managers.Message.StartListening<string>("GlobbedDamage", OnGlobbedDamage);
        }

        public override void OnRemoved()
        {
            Managers.Message.StopListening<string>("GlobbedDamage", OnGlobbedDamage);
        }

        public override string goalName => string.Format("Cause a total of {0} bonus damage with Brittle (cumulative)", damageNeeded);

        public override string progressString => string.Format("{0} done", damageDealt);

        public void OnGlobbedDamage(string _damageString)
        {
            int num;
            // Unlike the single-hit spore goal, amounts accumulate: "1" then "2" against a need of
            // 3 complete on the second message.
            if (int.TryParse(_damageString, out num))
            {
                // Any parsed value is added as is, including zero or a negative number.
                damageDealt += num;
                if (damageDealt >= damageNeeded)
                {
                    irreversiblyCompleted = true;
                }   
            }
            else
            {
                // Unparseable payloads are logged and leave the total untouched.
                Dev.LogError(new object[]
                {
                    "Message",
                    " message sent with non-int value:",
                    _damageString
                });
            }
        }

        public override bool LevelEditorUI()
        {
            bool wasChanged = base.LevelEditorUI();
            wasChanged |= Dev.IntField("Damage Needed", ref damageNeeded, 3);
            if (wasChanged)
            {
                // Clamped to 1..99 only after an edit.
                damageNeeded = Mathf.Clamp(damageNeeded, 1, 99);
            }
            return wasChanged;
        }

        public override void SaveData(IDataBlockRecorder _writer)
        {
            base.SaveData(_writer);
            _writer.WriteData(SaveName + "DamageNeeded", damageNeeded);
            if (!Managers.Save.inLevelEditor)
            {
                _writer.WriteData(SaveName + "DamageDealt", damageDealt);
            }
        }

        public override void LoadData(DataBlock _data)
        {
            base.LoadData(_data);
            damageNeeded = _data.GetIntValueOrDefault(SaveName + "DamageNeeded", 3);
            damageDealt = _data.GetIntValueOrDefault(SaveName + "DamageDealt", 0);
        }
    }
}
