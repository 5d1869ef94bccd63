/*
 * Tracks damage that Rabid enemies deal to other enemies, summed separately for each dealer, for
 * the Druid. The constructor subscribes OnRabidDamage to "RabidDamage" messages carrying a
 * RabidDamage payload, and OnRemoved unsubscribes it. Completion latches when any one dealer's
 * total reaches damageNeeded; totals from different dealers are never combined, and the progress
 * text shows the highest single total. Per-dealer totals are saved as a list outside the level
 * editor and rebuilt on load.
 */
using System.Collections.Generic;
using System.Linq;
using static Managers;
using UnityEngine;
// ReSharper disable InconsistentNaming

namespace Wizards.LevelBuilding
{
    using People;
    using SaveSystem;

    public class RabidDamageGoal : ConfidenceGoal
    {
        private int damageNeeded;
        /// <summary>
        /// key: character instanceID
        /// value: damage dealt by this character
        /// </summary>
        private Dictionary<int, int> damageDealt;

        /// <summary>
        /// Message payload that pairs the dealing Person with the damage of one hit.
        /// </summary>
        public class RabidDamage
        {
            public readonly Person dealer;
            public readonly int damage;

            public RabidDamage(Person _dealer, int _damage)
            {
                this.dealer = _dealer;
                this.damage = _damage;
            }
        }

        public override CharacterNames character => CharacterNames.Druid;

        private int DamageProgress
        {
            get
            {
                // Max throws on an empty sequence, so an empty dictionary reports 0.
                if (!damageDealt.Any())
                {
                    return 0;
                }
                return damageDealt.Values.Max();
            }
        }

        public RabidDamageGoal()
        {
            damageNeeded = 3;
            damageDealt = new Dictionary<int, int>();
            Managers.Message.StartListening<RabidDamage>("RabidDamage", this.OnRabidDamage);
        }

        public override void OnRemoved()
        {
            Managers.Message.StopListening<RabidDamage>("RabidDamage", this.OnRabidDamage);
        }

        public override string goalName => $"Have a Rabid enemy deal {damageNeeded} total damage to other enemies";

        public override string progressString => $"{DamageProgress} done";
        
        public void OnRabidDamage(RabidDamage _damage)
        {
            // add damage dealt to this enemy's total
            if (!damageDealt.ContainsKey(_damage.dealer.InstanceID))
            {
                damageDealt.Add(_damage.dealer.InstanceID, _damage.damage);
            }
            else
            {
                // Adds to the dealer's existing total: with a target of 3, hits of 2 and 2 from
                // one dealer reach 4 and complete, while 2 each from two dealers do not.
                damageDealt[_damage.dealer.InstanceID] = damageDealt[_damage.dealer.InstanceID] + _damage.damage;
            }

            // if totaldamage >= damageNeeded, then complete
            if (damageDealt[_damage.dealer.InstanceID] >= damageNeeded)
            {
                irreversiblyCompleted = true;
            }
        }

        public override bool LevelEditorUI()
        {
            var changed = base.LevelEditorUI();
            changed |= Dev.IntField("Damage Needed", ref damageNeeded, 3);

            if (changed)
            {
                damageNeeded = Mathf.Clamp(damageNeeded, 1, 99);
            }

            return changed;
        }

        public override void ResetProgress()
        {
            base.ResetProgress();
            damageDealt.Clear();
        }

        public override void SaveData(IDataBlockRecorder _writer)
        {
            base.SaveData(_writer);
            _writer.WriteData($"{SaveName}DamageNeeded", damageNeeded);

            // in level editor we only save info about the setup, not any progress so far
            if (!Save.inLevelEditor)
            {
                foreach (var kvp in damageDealt)
                {
                    // Each dealer's ID and total ride in one GridPosition list entry; LoadData
                    // reads them back from its x and z fields.
                    _writer.WriteListData($"{SaveName}DamageDealt", new GridPosition(kvp.Key, kvp.Value));
                }
            }
        }

        public override void LoadData(DataBlock _data)
        {
            base.LoadData(_data);
            // The fallback of 3 matches the constructor's target.
            this.damageNeeded = _data.GetIntValueOrDefault(SaveName + "DamageNeeded", 3);
            // Clearing first stops a reload from throwing on duplicate dealer keys.
            damageDealt.Clear();
            // A save without the list leaves the totals empty.
            if (_data.ContainsKey(SaveName + "DamageDealt"))
            {
                DataList list = _data.FindList($"{SaveName}DamageDealt");
                foreach (var kvp in list.valuesAsGridPosition)
                {
                    damageDealt.Add(kvp.x, kvp.z);
                }
            }
        }
    }
}
