/*
 * Completes when one Charge reports slam damage at or above damageNeeded, and keeps the highest
 * damage seen for the progress text. Damage arrives as a string on the ChargeDamage message; the
 * constructor subscribes and OnRemoved unsubscribes. The threshold is always saved, and the best
 * value only outside the level editor. ResetProgress zeroes the best value.
 */
using UnityEngine;
using Wizards.SaveSystem;
using Wizards.LevelBuilding;

namespace Wizards
{
    public class ChargeDamageGoal : ConfidenceGoal
    {
        private int damageNeeded;
        /// <summary>
        /// Highest single-Charge damage reported so far; it is never lowered except by
        /// ResetProgress or loading.
        /// </summary>
        private int damageAchieved;

        override public People.CharacterNames character
        {
            get
            {
                return People.CharacterNames.RiotPriest;
            }
        }

        public ChargeDamageGoal() : base()
        {
            damageNeeded = 3;
            damageAchieved = 0;

            Managers.Message.StartListening<string>("ChargeDamage", OnChargeDamage);
        }

        public override void OnRemoved()
        {
            Managers.Message.StopListening<string>("ChargeDamage", OnChargeDamage);
        }

        public override string goalName
        {
            get
            {
                return string.Format("Deal {0} slam damage with one Charge", damageNeeded);
            }
        }

        public override string progressString
        {
            get
            {
                return string.Format("Highest so far: {0}", damageAchieved);
            }
        }

        public void OnChargeDamage(string _damageString)
        {
            if(int.TryParse(_damageString, out int damageSoFar))
            {
                // Example with 3 needed: reports of 2, 1 and 4 leave the best at 4 and complete
                // the goal on the 4. The threshold test uses this report, not the stored best.
                damageAchieved = Mathf.Max(damageAchieved, damageSoFar);
                if(damageSoFar >= damageNeeded)
                {
                    irreversiblyCompleted = true;
                }
            }
            else
            {
                string errorMessage = "ChargeDamage message sent with non-int value:";
                // Bad text is logged and changes neither value.
                Dev.LogError("Message", errorMessage, _damageString);
            }
        }

        public override bool LevelEditorUI()
        {
            bool updated = base.LevelEditorUI() | Dev.IntField("Damage Needed", ref damageNeeded, turnFieldWidth);
            if(updated)
            {
                damageNeeded = Mathf.Clamp(damageNeeded, 1, 99);
            }
            return updated;
        }

        public override void ResetProgress()
        {
            base.ResetProgress();
            damageAchieved = 0;
        }

        public override void SaveData(IDataBlockRecorder _writer)
        {
            base.SaveData(_writer);
            _writer.WriteData(SaveName + "DamageNeeded", damageNeeded);

            if(!Managers.Save.inLevelEditor)
            {
                _writer.WriteData(SaveName + "DamageAchieved", damageAchieved);
            }
        }

        public override void LoadData(DataBlock _data)
        {
            base.LoadData(_data);
            damageNeeded = _data.GetIntValueOrDefault(SaveName + "DamageNeeded", 3);
            damageAchieved = _data.GetIntValueOrDefault(SaveName + "DamageAchieved", 0);
        }
    }
}
