/*
 * Druid goal met when a single Spore Bomb reports at least damageNeeded damage. The constructor
 * subscribes to the "SporeBombDamage" message, whose payload is a damage count as a string, and
 * OnRemoved unsubscribes. Each message also updates the best single hit, which is shown as
 * progress. damageNeeded is authored in the level editor and always saved, while highestDamage is
 * saved only outside the editor.
 */
using UnityEngine;
using Wizards;
using Wizards.SaveSystem;
using Wizards.LevelBuilding;

namespace Wizards.LevelBuilding
{
    public class SporeBombDamageGoal : ConfidenceGoal
    {
        public override People.CharacterNames character => People.CharacterNames.Druid;

        /// <summary>
        /// Editor-set threshold, defaulting to 3 and clamped to 1..99 after edits.
        /// </summary>
        int damageNeeded;
        int highestDamage;

        public SporeBombDamageGoal()
        {
            damageNeeded = 3;
            highestDamage = 0;
            Managers.Message.StartListening<string>("SporeBombDamage", OnSporeBombDamage);
        }

        public override void OnRemoved()
        {
            Managers.Message.StopListening<string>("SporeBombDamage", OnSporeBombDamage);
        }

        public override string goalName => string.Format("Deal {0} total damage with one Spore Bomb", damageNeeded);

        public override string progressString => string.Format("Most dealt: {0}", highestDamage);

        public void OnSporeBombDamage(string _damageString)
        {
            int num;
            // Each message is one bomb, so hits are compared, not summed: payloads "2" then "3"
            // with a need of 3 complete on the second.
            if (int.TryParse(_damageString, out num))
            {
                if (num >= damageNeeded)
                {
                    irreversiblyCompleted = true;
                }
                // The best hit keeps being tracked after completion.
                highestDamage = Mathf.Max(num, highestDamage);
            }
            else
            {
                // A non-numeric payload is only logged and changes no state.
                Dev.LogError(new object[]
                {
                    "Message",
                    "Sporedmg message sent with non-int value:",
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
                // Clamped only when a field changed, so entering 0 becomes 1.
                damageNeeded = Mathf.Clamp(damageNeeded, 1, 99);
            }
            return wasChanged;
        }

        public override void ResetProgress()
        {
            // Clears the latch and the best hit; damageNeeded is kept.
            base.ResetProgress();
            highestDamage = 0;
        }

        public override void SaveData(IDataBlockRecorder _writer)
        {
            base.SaveData(_writer);
            _writer.WriteData(SaveName + "damageNeeded", damageNeeded);
            if (!Managers.Save.inLevelEditor)
            {
                _writer.WriteData(SaveName + "highestDamage", highestDamage);
            }
        }

        public override void LoadData(DataBlock _data)
        {
            base.LoadData(_data);
            damageNeeded = _data.GetIntValueOrDefault(SaveName + "damageNeeded", 3);
            highestDamage = _data.GetIntValueOrDefault(SaveName + "highestDamage", 0);
        }
    }
}
