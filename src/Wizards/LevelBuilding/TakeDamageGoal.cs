/*
 * RiotPriest goal that counts separate damage events hitting a RiotPriest-class person. It
 * subscribes to "PersonDamaged" in its constructor and drops the subscription in OnRemoved. Each
 * qualifying DamageInfo adds one whatever its amount, and the latch sets when the count reaches
 * timesRequired. The requirement is authored in the level editor and always saved; the running
 * count is saved only outside the editor.
 */
using UnityEngine;
using UnityEngine.UI;
using Wizards;
using Wizards.SaveSystem;
using Wizards.LevelBuilding;


namespace Wizards.LevelBuilding
{
    public class TakeDamageGoal : ConfidenceGoal
    {
        private int timesRequired;
        private int timesDamaged;
        public override Wizards.People.CharacterNames character => Wizards.People.CharacterNames.RiotPriest;

        public override string goalName => "Let Dall take damage " + Dev.CountStringPluralised(timesRequired, "time");

        public override string progressString => string.Format("{0} done", timesDamaged);


        public TakeDamageGoal()
        {
            timesRequired = 3;
            Managers.Message.StartListening<Wizards.People.DamageInfo>("PersonDamaged", OnPersonDamaged);
        }
        
        public override void OnRemoved()
        {
            Managers.Message.StopListening<Wizards.People.DamageInfo>("PersonDamaged", OnPersonDamaged);
        }

        public void OnPersonDamaged(Wizards.People.DamageInfo _damageInfo)
        {
            // Zero or negative damage is ignored and the victim's class decides; a single hit of 5
            // still adds only one.
            if (_damageInfo.damage > 0 && _damageInfo.victim.classSO.character == Wizards.People.CharacterNames.RiotPriest)
            {
                timesDamaged++;

                // Counting continues after completion while the latch stays set.
                if (timesDamaged >= timesRequired)
                {
                    irreversiblyCompleted = true;
                }
            }
        }

        public override bool LevelEditorUI()
        {
            bool wasChanged = base.LevelEditorUI();
            wasChanged |= Dev.IntField("Times Required", ref timesRequired, 3);
            if (wasChanged)
            {
                // Applied only after a change, keeping the requirement in 1..99.
                timesRequired = Mathf.Clamp(timesRequired, 1, 99);
            }
            return wasChanged;
        }
        
        public override void ResetProgress()
        {
            base.ResetProgress();
            // Clears the count along with the latch; timesRequired is kept.
            timesDamaged = 0;
        }

        public override void SaveData(IDataBlockRecorder _writer)
        {
            base.SaveData(_writer);
            _writer.WriteData(SaveName + "TimesRequired", timesRequired);
            if (!Managers.Save.inLevelEditor)
            {
                _writer.WriteData(SaveName + "TimesDamaged", timesDamaged);
            }
        }

        public override void LoadData(DataBlock _data)
        {
            base.LoadData(_data);
            timesRequired = _data.GetIntValueOrDefault(SaveName + "TimesRequired", 3);
            timesDamaged = _data.GetIntValueOrDefault(SaveName + "TimesDamaged", 0);
        }
    }
}
