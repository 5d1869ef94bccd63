/*
 * Tracks the longest teleport distance reported for Death's Floor and completes when any single
 * report reaches distanceNeeded tiles. Distances arrive as strings on the DeathsFloorDistance
 * message, which the constructor subscribes to and OnRemoved releases. IsObjectiveComplete
 * compares the stored best against the threshold, and the handler also sets the inherited flag on
 * the same condition. The threshold is always saved, and the best distance only outside the level
 * editor; ResetProgress zeroes it.
 */
using UnityEngine;
using Wizards.SaveSystem;
using Wizards.LevelBuilding;

namespace Wizards
{
    public class DeathsFloorDistanceGoal : ConfidenceGoal
    {
        private int distanceNeeded;
        /// <summary>
        /// Best distance so far; it is only raised by reports and is zeroed by ResetProgress.
        /// </summary>
        private int distanceAchieved;

        override public People.CharacterNames character
        {
            get
            {
                return People.CharacterNames.NecroMedic;
            }
        }

        public DeathsFloorDistanceGoal() : base()
        {
            distanceNeeded = 10;
            distanceAchieved = 0;

            Managers.Message.StartListening<string>("DeathsFloorDistance", OnDeathsDoor);
        }

        public override void OnRemoved()
        {
            Managers.Message.StopListening<string>("DeathsFloorDistance", OnDeathsDoor);
        }

        public override string goalName
        {
            get
            {
                return "Use Death's Floor to teleport Banks at least " + Dev.CountStringPluralised(distanceNeeded, "tile");
            }
        }

        public override string progressString
        {
            get
            {
                return string.Format("Highest so far: {0}", distanceAchieved);
            }
        }

        public void OnDeathsDoor(string _distanceString)
        {
            if(int.TryParse(_distanceString, out int distance))
            {
                // Example with 10 needed: reports of 6 then 12 leave the best at 12 and complete
                // the goal, and a later 3 leaves it at 12.
                distanceAchieved = Mathf.Max(distanceAchieved, distance);
                if(distance >= distanceNeeded)
                {
                    irreversiblyCompleted = true;
                }
            }
            else
            {
                string errorMessage = "DeathsFloorDistance message sent with non-int value:";
                // Text that cannot be parsed is logged and ignored.
                Dev.LogError("Message", errorMessage, _distanceString);
            }
        }

        public override bool IsObjectiveComplete()
        {
            return distanceAchieved >= distanceNeeded;
        }

        public override bool LevelEditorUI()
        {
            bool updated = base.LevelEditorUI() | Dev.IntField("Distance Needed", ref distanceNeeded, turnFieldWidth);
            if(updated)
            {
                // Kept within 1 to 99; on load it falls back to 10.
                distanceNeeded = Mathf.Clamp(distanceNeeded, 1, 99);
            }
            return updated;
        }

        public override void ResetProgress()
        {
            base.ResetProgress();
            distanceAchieved = 0;
        }

        public override void SaveData(IDataBlockRecorder _writer)
        {
            base.SaveData(_writer);
            _writer.WriteData(SaveName + "DistanceNeeded", distanceNeeded);

            if(!Managers.Save.inLevelEditor)
            {
                _writer.WriteData(SaveName + "DistanceAchieved", distanceAchieved);
            }
        }

        public override void LoadData(DataBlock _data)
        {
            base.LoadData(_data);
            distanceNeeded = _data.GetIntValueOrDefault(SaveName + "DistanceNeeded", 10);
            distanceAchieved = _data.GetIntValueOrDefault(SaveName + "DistanceAchieved", 0);
        }
    }
}
