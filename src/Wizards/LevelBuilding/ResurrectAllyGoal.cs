/*
 * Completes for the NecroMedic when a resurrect message names a Wizard whose mana is zero. The
 * constructor subscribes OnResurrect to "Resurrecting" Person messages and OnRemoved unsubscribes
 * it. The result is a plain flag rather than irreversiblyCompleted; ResetProgress clears it, and
 * it is saved only outside the level editor.
 */
using static Managers;
using Wizards.People;

namespace Wizards.LevelBuilding
{
    public class ResurrectAllyGoal : ConfidenceGoal
    {
        private bool completed;

        public override CharacterNames character => CharacterNames.NecroMedic;

        public ResurrectAllyGoal()
        {
            Managers.Message.StartListening<Person>("Resurrecting", this.OnResurrect);
        }

        public override void OnRemoved()
        {
            Managers.Message.StopListening<Person>("Resurrecting", this.OnResurrect);
        }

        public override string goalName => "Use Resurrect on a teammate (living or dead) who has no mana left";

        public void OnResurrect(Person _person)
        {
            // Only the mana at the moment the message is handled counts, so a wizard with 1 mana
            // left does not qualify.
            if (_person is Wizard && _person.mana == 0)
            {
                completed = true;
            }
        }

        public override bool IsObjectiveComplete()
        {
            return completed;
        }
        
        public override bool LevelEditorUI()
        {
            // no fields for this goal
            return false;
        }

        public override void ResetProgress()
        {
            base.ResetProgress();
            completed = false;
        }

        public override void SaveData(SaveSystem.IDataBlockRecorder _writer)
        {
            base.SaveData(_writer);
            // in level editor we only save info about the setup, not any progress so far
            if (!Save.inLevelEditor)
            {
                _writer.WriteData($"{this.SaveName}completed", completed);
            }
        }

        public override void LoadData(SaveSystem.DataBlock _data)
        {
            base.LoadData(_data);
            // Passing the current value as the fallback leaves the flag unchanged when the key is
            // absent, as it is in editor saves.
            this.completed = _data.GetBoolValueOrDefault(this.SaveName + "completed", this.completed);
        }
    }
}
