/*
 * Holds an ordered list of objectives, checks completion across them, and saves and restores them
 * as a named list. SaveData writes each objective's SaveName under saveKey, followed by that
 * objective's own data. LoadData clears the list, recreates each name through the subclass's
 * CreateObjectiveFromName, and lets each objective read from the same data block.
 * FinishLoadingData runs after LoadData: it finishes each objective and, only if none were loaded,
 * adds the subclass's default list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Wizards.SaveSystem;

namespace Wizards.LevelBuilding
{
    public abstract class ObjectiveList<T> : ISaveableComponent, IEnumerable<T> where T : Objective
    {
        protected List<T> objectives;

        abstract protected string saveKey { get; }

        public ObjectiveList()
        {
            objectives = new List<T>();
        }

        abstract protected T CreateObjectiveFromName(string _name);
        abstract protected void CreateDefaultList();

        public bool AllObjectivesComplete()
        {
            // All returns true for an empty list, so a list with no objectives counts as complete.
            return objectives.All(_objective => _objective.IsObjectiveComplete());
        }

        public bool AllObjectivesCompleteExcept(T exception)
        {
            // The excepted objective is matched by reference and skipped; passing null skips
            // nothing.
            return objectives.All(_objective => _objective == exception || _objective.IsObjectiveComplete());
        }

        public void Add(T _objective)
        {
            objectives.Add(_objective);
        }

        public bool Remove(T _objective)
        {
            // OnRemoved runs only if the objective was actually in the list.
            if (objectives.Remove(_objective))
            {
                _objective.OnRemoved();
                return true;
            }
            else
                return false;
        }

        public void Clear()
        {
            foreach (T o in objectives)
            {
                o.OnRemoved();
            }

            objectives.Clear();
        }

        public int Count()
        {
            return objectives.Count;
        }

        public void Sort(System.Comparison<T> _comparison)
        {
            objectives.Sort(_comparison);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return objectives.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return objectives.GetEnumerator();
        }

        public void SaveData(IDataBlockRecorder _writer)
        {
            _writer.WriteComment(saveKey + "List");
                    
            foreach (T o in objectives)
            {
                _writer.WriteListData(saveKey, o.SaveName);
                o.SaveData(_writer);
            }
        }

        public void LoadData(DataBlock data)
        {
            // Clears without calling OnRemoved, so loaded objectives replace the current ones
            // rather than join them.
            objectives.Clear();
            if (data.ContainsKey(saveKey))
            {
                DataList names = data.FindList(saveKey);
                foreach (string objectiveName in names)
                {
                    T o = CreateObjectiveFromName(objectiveName);
                    // Each objective reads from the whole data block, not a slice set aside for
                    // it.
                    o.LoadData(data);
                    objectives.Add(o);
                }
            }
        }

        public void FinishLoadingData()
        {
            foreach (T o in objectives)
            {
                o.FinishLoadingData();
            }

            // Defaults are added after the finishing loop, so they get no FinishLoadingData call
            // here.
            if (objectives.Count == 0)
            {
                CreateDefaultList();
            }
        }
    }
}
