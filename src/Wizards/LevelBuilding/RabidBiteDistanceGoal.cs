/*
 * Tracks the longest distance reported in "RabidBiteDistance" integer-string messages for the
 * Druid and completes once a single report reaches distanceNeeded. The constructor subscribes the
 * handler, named OnDeathsDoor, and OnRemoved unsubscribes it. A qualifying report latches
 * irreversiblyCompleted, and IsObjectiveComplete also compares the stored best against the target.
 * The target is always saved, the best distance only outside the level editor.
 */
using static Managers;
using UnityEngine;
// ReSharper disable InconsistentNaming

namespace Wizards.LevelBuilding
{
    using People;
    using SaveSystem;

    public class RabidBiteDistanceGoal : ConfidenceGoal
    {
        private int distanceNeeded;
        private int distanceAchieved;

        public override CharacterNames character => CharacterNames.Druid;

        public RabidBiteDistanceGoal()
        {
            distanceNeeded = 10;
            distanceAchieved = 0;
            Managers.Message.StartListening<string>("RabidBiteDistance", this.OnDeathsDoor);
        }

        public override void OnRemoved()
        {
            Managers.Message.StopListening<string>("RabidBiteDistance", this.OnDeathsDoor);
        }

        public override string goalName => "Run at least " + Dev.CountStringPluralised(distanceNeeded, "tile") + " as a dog";

        public override string progressString => $"Highest so far: {distanceAchieved}";


        public void OnDeathsDoor(string _distanceString)
        {
            if (int.TryParse(_distanceString, out int distance))
            {
                // Keeps the best single run rather than a sum: reports of 4, 7 and 3 leave 7.
                distanceAchieved = Mathf.Max(distanceAchieved, distance);
                // Compares the new report directly, so with a target of 10 a report of 10 latches
                // completion at once.
                if (distance >= distanceNeeded)
                {
                    irreversiblyCompleted = true;
                }
            }
            else
            {
                Dev.LogError("Message", "RabidBiteDistance message sent with non-int value:", _distanceString);
            }
        }

        public override bool IsObjectiveComplete()
        {
            // Also true after loading a saved best that meets the target, even before any new
            // message arrives.
            return distanceAchieved >= distanceNeeded;
        }

        public override bool LevelEditorUI()
        {
            var changed = base.LevelEditorUI();
            changed |= Dev.IntField("Distance Needed", ref distanceNeeded, 3);
            
            if (changed)
            {
                // Keeps the target in 1..99 after an edit.
                distanceNeeded = Mathf.Clamp(distanceNeeded, 1, 99);
            }

            return changed;
        }

        public override void ResetProgress()
        {
            base.ResetProgress();
            distanceAchieved = 0;
        }

        public override void SaveData(IDataBlockRecorder _writer)
        {
            base.SaveData(_writer);
            _writer.WriteData($"{SaveName}DistanceNeeded", distanceNeeded);

            // in level editor we only save info about the setup, not any progress so far
            if (!Save.inLevelEditor)
            {
                _writer.WriteData($"{SaveName}DistanceAchieved", distanceAchieved);
            }
        }

        public override void LoadData(DataBlock _data)
        {
            base.LoadData(_data);
            // Missing keys fall back to the constructor's target of 10.
            this.distanceNeeded = _data.GetIntValueOrDefault(SaveName + "DistanceNeeded", 10);
            this.distanceAchieved = _data.GetIntValueOrDefault(SaveName + "DistanceAchieved");
        }
    
    }
}
