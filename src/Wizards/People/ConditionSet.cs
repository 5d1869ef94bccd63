using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using UnityEngine;
using Wizards;
using Wizards.Interactive;
using Wizards.SaveSystem;
using Random = UnityEngine.Random;

namespace Wizards.People
{
    /// <summary>
    /// Holds at most one Condition per save name for one person; repeated adds stack into that
    /// entry's count instead of creating duplicates.
    /// </summary>
    public class ConditionSet : ISaveableComponent, IEnumerable<Condition>
    {
        private readonly Dictionary<string, Condition> conditions;
        private readonly Person owner;

        
        // Constructors
        public ConditionSet(Person _owner)
        {
            conditions = new Dictionary<string, Condition>();
            owner = _owner;
        }

            /// Called by the Person component when the owner's health is changed (reduced)
        public void OnOwnerHealthChanged(int amount)
        {
            // Iterates over a reversed copy so a condition that removes itself when its count
            // changes does not break the enumeration of the dictionary.
            conditions.Values.ToList().ForEachReversed(condition => condition.OnOwnerHealthChanged(amount));

        }

        /// Add a number of a named condition.  Adds a new condition if it doesn't already exist, 
        /// otherwise just adds to the count.  Returns the condition.

        public Condition AddCondition(string _conditionName, int _count = 1)
        {
            // Signal an error if adding a count of less than 1.  Shouldn't happen but let's be safe
            if (_count < 1) { Dev.LogError("trying to add a status with 0 count"); }

            // Signal an error if the owner's dead, because there could be effects that 
            // attempt to act on dead people such as GetKilled
            if (!owner.Alive() && !owner.PendingResurrection)
            {
                // Returns null, so callers must handle a missing condition; a person awaiting
                // resurrection still accepts conditions.
                Dev.LogWarning("Tried to add contition", _conditionName, "to dead person:", owner.name);
                return null;
            }

            Condition master = Managers.StatusItems.GetConditionMaster(_conditionName);
            if (master == null)
            {
                Dev.LogError(nameof(ConditionSet), "No condition with name", _conditionName, "found to add");
                return null;
            }


            // Any existing condition whose preventConditions lists this save name blocks the add
            // entirely, before stacking or creation happens.
            foreach (Condition preventer in conditions.Values)
            {
                Dev.Log("Preventables", "Checking if ", preventer, "prevents", _conditionName);
                if (preventer.preventConditions.Any(_prevented => _prevented.SaveName == _conditionName))
                {
                    Dev.Log("Preventables", "preventer != null");
                    Managers.Events.Log(preventer.displayName + " prevented " + owner.displayName + " from gaining " + master.displayName);
                    if (master.annotatePrevented)
                    {
                        // Prevention is shown as good news on a Wizard and bad news on anyone
                        // else.
                        Sentiment sentiment = owner is Wizard ? Sentiment.positive : Sentiment.negative;
                        string text = preventer.displayName + ": prevented " + master.displayName;
                        Managers.UI.ShowAnnotation(owner, text, preventer, sentiment, true);
                    }
                    return null;
                }
            }


            // change the count of this condition if it already exists
            Condition condition = GetCondition(_conditionName);
            if (condition != null)
            {
                // OnAdd runs again on every stack, so overrides see the already increased count;
                // for example Mildfire's first-add sound only plays while count is 1.
                condition.ChangeCountBy(_count);
                condition.OnAdd();
                return condition;
            }
            // The count is set before ReplaceCondition assigns the owner, and OnAdd runs only
            // after the owner is set, since overrides read owner.
            condition = Managers.StatusItems.CreateCondition(_conditionName);
            condition.SetCountTo(_count);
            ReplaceCondition(condition);
            condition.OnAdd();
            return condition;
        }
        
		public Condition ReplaceCondition(Condition _condition)
        {
            // Clears any existing entry under the same name first, so its OnCleared runs and the
            // old instance is destroyed rather than orphaned.
            ClearCondition(_condition.SaveName);
			
			_condition.SetOwner(owner);
            conditions[_condition.SaveName] = _condition;
            
			return _condition;
        }

        /// Change the named condition's count.  Removes the condition when count == 0
        public void ChangeConditionCount(string _name, int _changeBy)
        {
            if (conditions.ContainsKey(_name))
            {
                // Removal at zero is left to the condition's own ChangeCountBy; a negative change
                // on an absent condition is ignored.
                conditions[_name].ChangeCountBy(_changeBy);
            }
            else
            {
                if (_changeBy > 0)
                {
                    AddCondition(_name, _changeBy);
                }
            }
        }

        /// Change the named condition's count to a certain amount.  Removes the condition when count == 0
        public void ChangeConditionCountTo(string _name, int _changeTo)
        {
            if (conditions.ContainsKey(_name))
            {
                if (_changeTo > 0)
                {
                    conditions[_name].SetCountTo(_changeTo);
                }
                else
                {
                    // A target of zero or less clears the condition outright instead of setting a
                    // non-positive count.
                    ClearCondition(_name);
                }
            }
            else
            {
                if (_changeTo > 0)
                {
                    AddCondition(_name, _changeTo);
                }
            }
        }

        
        /// Remove a condition whether or not it has a positive count
        public void ClearCondition(string _name)
        {
            if (conditions.TryGetValue(_name, out var condition))
            {
                // Removed from the dictionary before OnCleared, so a callback that queries the set
                // no longer finds it.
                conditions.Remove(_name);
				
				condition.OnCleared();
                Object.Destroy(condition);
                return;
            }
            
            // If the condition doesn't exist at all, signal an error
            if (Managers.StatusItems.GetConditionMaster(_name) == null)
            {
                // Clearing an absent but valid condition is a silent no-op; only unknown names are
                // reported.
                Dev.LogError("Condition", "No condition with name:", _name);
            }
        }


        /// Handles death of the person to which this condition set is attached
        public void OnKilled()
        {
            // Remove all conditions except those that survive death
            foreach (Condition condition in conditions.Values.Where(_cond => !_cond.permanent).ToList())
            {
                // Iterates over a copied list because ClearCondition removes from the dictionary.
                ClearCondition(condition.SaveName);
            }
        }

        public void ClearAll(bool _onDestroy = false)
        {
            // Empties the dictionary first so that OnCleared callbacks cannot reach conditions
            // already being torn down.
            List<Condition> conditionsToClear = conditions.Values.ToList();
            conditions.Clear();
            foreach (Condition condition in conditionsToClear)
            {
                condition.OnCleared(_onDestroy);
                Object.Destroy(condition);
            }
        }
        
        
        /// returns whether or not the named condition exists in this set
        public bool HasCondition(string _name) { return conditions.ContainsKey(_name); }


        /// Returns the condition with the provided name. 
        public Condition GetCondition(string _name)
        {
            if (conditions.ContainsKey(_name)) { return conditions[_name];  }
            return null;

        }

        /// Returns the count of the condition with the provided name. 
        public int GetConditionCount(string _name)
        {
            if (conditions.ContainsKey(_name)) { return conditions[_name].count;  }
            return 0;
        }
        
        /// shorthand for if there are any conditions at all
        public bool HasAnyCondition()
        {
            return conditions.Count > 0;
        }

        /// determines if any of the listed conditions are in the set
        public bool HasAnyCondition(params string[] _names)
        {
            return _names.Any((_name) => conditions.ContainsKey(_name));
        }

        /// Called by the Turn Manager when a new turn has begun.
        public void HandleNewTurn()
        {
            // Combat Conditions don't act in their owner's turn, but use it for their act on 
            // enemy/wizard count.
            foreach (Condition condition in conditions.Values.ToList())
            {
                // Iterates over a copy because a condition may remove itself during its turn hook,
                // as SpectralKevlar does.
                condition.OnStartOfTurn();
            }
        }

        /// Called by the Turn Manager at the end of a turn.
        public void HandleEndOfTurn()
        {
            foreach (Condition condition in new List<Condition>(conditions.Values))
            {
                condition.OnEndOfTurn();
            }
        }

        public bool HasForseeableConditions()
        {
            return conditions.Values.Any(c => c is ForseeableCondition);
        }

        public int GetForseeableConditionDamage()
        {
            // Total predicted damage from all forseeable conditions; for example Poisoned (1) plus
            // Sedated with count 3 gives 4.
            return conditions.Values.Select(c => c as ForseeableCondition).ExcludeNull().Sum(c => c.forseenDamage);
        }

        public void HandleEndOfForeseePhase()
        {
            // Copied before iterating because the damage dealt here can kill the owner and clear
            // conditions.
            var foreseeableConditions = new List<Condition>(conditions.Values).Select(c => c as ForseeableCondition).ExcludeNull();
            foreach (ForseeableCondition condition in foreseeableConditions)
            {
                condition.OnEndOfForeseePhase();
            }
        }

        public void Update()
        {
            // Materialized with ToList because instantaneous conditions remove themselves inside
            // Update.
            foreach (UpdateableCondition updateableCondition in conditions.Values.Select(c => c as UpdateableCondition).Where(c => c != null).ToList())
            {
                updateableCondition.Update();
            }
        }

        
        public string ConditionString(string _separator = "\n")
        {
            StringBuilder output = new StringBuilder();
            // True after the first item; puts the separator before every later one.
            bool anyWritten = false;
            foreach (Condition condition in conditions.Values)
            {
                if (anyWritten) { output.Append(_separator);}
                output.Append(condition.ToString());
                anyWritten = true;
            }

            if (anyWritten) { return output.ToString(); }
            // An empty set returns "none" rather than an empty string.
            return "none";
        }


        // IEnumerable implementation
        public IEnumerator<Condition> GetEnumerator()
        {
            return ((IEnumerable<Condition>)conditions.Values).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<Condition>)conditions.Values).GetEnumerator();
        }

        public void SaveData(IDataBlockRecorder _writer)
        {
            if (HasAnyCondition())
            {
                _writer.WriteComment("Conditions");
                foreach (Condition condition in conditions.Values)
                {
                    // Each condition writes its name as a list entry and then its own fields into
                    // the same block; LoadData reads them back from that shared block.
                    _writer.WriteListData("Condition", condition.SaveName);
                
                    condition.SaveData(_writer);
                }
            }
        }

        /// Called when this object should load its data from the provided data block
        public void LoadData(DataBlock _data)
        {
            if (_data.ContainsKey("Condition"))
            {
                DataList conditionList = _data.FindList("Condition");
                foreach (string conditionName in conditionList)
                {
                    Condition condition = GetCondition(conditionName);
                    if (condition != null)
                    {
                        // An already present condition is updated in place rather than recreated.
                        condition.LoadData(_data);
                    }
                    else
                    {
                        Condition newCond = Managers.StatusItems.CreateCondition(conditionName);
                        if (newCond != null)
                        {
                            // Data is loaded before ReplaceCondition, and OnAdd is never called,
                            // so add effects such as sounds and logs do not replay on load.
                            newCond.LoadData(_data);
                            ReplaceCondition(newCond);
                        }
                        else
                        {
                            Dev.LogError("ConditionSet", "Failed to load condition with name:", conditionName);
                        }
                    }
                }
            }
        }

        public void FinishLoadingData()
        {
            foreach (Condition condition in conditions.Values)
            {
                condition.FinishLoadingData();
            }
        }
    }
}
