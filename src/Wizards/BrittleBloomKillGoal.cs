/*
 * Completes when a single Brittle Bloom explosion reports at least killsNeeded kills. The kill
 * count arrives as a string on the BrittleBloomKilled message, which the constructor subscribes to
 * and OnRemoved releases. Only the threshold is saved and loaded; no count is kept between
 * messages.
 */
using UnityEngine;
using Wizards.SaveSystem;
using Wizards.People;
using Wizards.LevelBuilding;

namespace Wizards
{
    public class BrittleBloomKillGoal : ConfidenceGoal
    {
        private int killsNeeded;

        override public People.CharacterNames character
        {
            get
            {
                return People.CharacterNames.Druid;
            }
        }

        public BrittleBloomKillGoal() : base()
        {
            killsNeeded = 3;

            Managers.Message.StartListening<string>("BrittleBloomKilled", OnBrittleBloomKill);
        }

        public override void OnRemoved()
        {
            Managers.Message.StopListening<string>("BrittleBloomKilled", OnBrittleBloomKill);
        }

        public override string goalName
        {
            get
            {
                return string.Format("Take out {0} enemies with one Brittle Bloom explosion", killsNeeded);
            }
        }

        public void OnBrittleBloomKill(string _messageString)
        {
            // Each message is judged on its own: with 3 needed, messages of 2 then 2 do not
            // complete the goal, while a single 3 does.
            if(int.TryParse(_messageString, out int killsSoFar))
            {
                if(killsSoFar >= killsNeeded)
                {
                    irreversiblyCompleted = true;
                }
            }
            else
            {
                // Text that cannot be parsed is logged and otherwise ignored, leaving the goal
                // unchanged.
                string errorMessage = "BrittleBloomKilled message sent with non-int value:";
                Dev.LogError("Message", errorMessage, _messageString);
            }
        }

        public override bool LevelEditorUI()
        {
            bool updated = base.LevelEditorUI() | Dev.IntField("Kills Needed", ref killsNeeded, turnFieldWidth);
            if(updated)
            {
                // Kept within 1 to 99; on load it falls back to 3.
                killsNeeded = Mathf.Clamp(killsNeeded, 1, 99);
            }
            return updated;
        }

        public override void SaveData(IDataBlockRecorder _writer)
        {
            base.SaveData(_writer);
            _writer.WriteData(SaveName + "KillsNeeded", killsNeeded);
        }

        public override void LoadData(DataBlock _data)
        {
            base.LoadData(_data);
            killsNeeded = _data.GetIntValueOrDefault(SaveName + "KillsNeeded", 3);
        }
    }
}
