/*
 * NecroMedic goal that adds up the extra knockback carried by "UnsteadyKnockback" messages until
 * it reaches knockbackRequired. The constructor subscribes and OnRemoved unsubscribes. Only
 * payloads whose victim is an enemy currently holding the Unsteady condition are counted. The
 * requirement is editor-authored and always saved, and the running total is saved only outside the
 * editor.
 */
using UnityEngine;
using Wizards;
using Wizards.SaveSystem;
using Wizards.LevelBuilding;
using Wizards.People;

namespace Wizards.LevelBuilding
{
    public class UnsteadyKnockbackGoal : ConfidenceGoal
    {
        int knockbackRequired;
        int knockbackAdded;

        public override People.CharacterNames character => Wizards.People.CharacterNames.NecroMedic;

        public override string goalName => string.Format("Cause {0} total extra knockback by making enemies Unsteady", knockbackRequired);
        
        public override string progressString => string.Format("{0} done", knockbackAdded);

        public UnsteadyKnockbackGoal()
        {
            knockbackRequired = 3;
            Managers.Message.StartListening<UnsteadyKnockback>("UnsteadyKnockback", OnUnsteadyKnockback);
        }

        public override void OnRemoved()
        {
            Managers.Message.StopListening<UnsteadyKnockback>("UnsteadyKnockback", OnUnsteadyKnockback);
        }

        public void OnUnsteadyKnockback(UnsteadyKnockback _knockback)
        {
            // The null check runs first, before the victim's conditions and allegiance are read;
            // non-enemies and enemies without Unsteady add nothing.
            if (_knockback.victim != null && _knockback.victim.conditions.HasCondition("Unsteady") && _knockback.victim.allegiance == Wizards.People.Allegiance.Enemies)
            {
                // Sums across events: 2 then 1 reaches the default requirement of 3.
                knockbackAdded += _knockback.knockbackAdded;

                if (knockbackAdded >= knockbackRequired)
                {
                    irreversiblyCompleted = true;
                }
            }
        }

        public override bool LevelEditorUI()
        {
            bool wasChanged = base.LevelEditorUI();
            wasChanged |= Dev.IntField("Added Knockback Required", ref knockbackRequired, 3);
            if (wasChanged)
            {
                // Kept in 1..99 after an edit.
                knockbackRequired = Mathf.Clamp(knockbackRequired, 1, 99);
            }
            return wasChanged;
        }

        public override void ResetProgress()
        {
            base.ResetProgress();
            // Clears the running total with the latch; the requirement stays.
            knockbackAdded = 0;
        }

        public override void SaveData(IDataBlockRecorder _writer)
        {
            base.SaveData(_writer);
            _writer.WriteData(SaveName + "KnockbackRequired", knockbackRequired);
            if (!Managers.Save.inLevelEditor)
            {
                _writer.WriteData(SaveName + "KnockbackAdded", knockbackAdded);
            }
        }

        public override void LoadData(DataBlock _data)
        {
            base.LoadData(_data);
            knockbackRequired = _data.GetIntValueOrDefault(SaveName + "KnockbackRequired", 3);
            knockbackAdded = _data.GetIntValueOrDefault(SaveName + "KnockbackAdded", 0);
        }
    }
}
