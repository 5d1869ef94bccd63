/*
 * Stores components and yields only those whose GameObject is active in the hierarchy, optionally
 * also requiring them to sit under the level container. The filter is a lazy query rebuilt on
 * every enumeration, so results follow the current scene state. Add, Remove and Sort act on the
 * full stored list, including inactive entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wizards.SaveSystem;

namespace Wizards {
    /// <summary>
    /// Keeps a list of components and filters out the ones that are inactive in the scene.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ActiveList<T> : IEnumerable<T> where T:Component
    {
        bool inLevelContainer;
        readonly List<T> list;

        IEnumerable<T> FilteredList {
            get {
                if (inLevelContainer) {
                    return list.Where(e => e.gameObject.activeInHierarchy 
                    && e.transform.IsChildOf(Managers.Level.levelContainer));
                } else {
                    return list.Where(e => e.gameObject.activeInHierarchy);
                }
            }
        }

        public ActiveList(bool _inLevelContainer = false) 
        {
            list = new List<T>();
            inLevelContainer = _inLevelContainer;
        }

        public void Add(T _element)
        {
            list.Add(_element);
        }
        public void Remove(T _element)
        {
            list.Remove(_element);
        }
        public void Sort()
        {
            // Uses the default comparer, so T must implement IComparable<T> or IComparable;
            // otherwise List.Sort throws InvalidOperationException.
            list.Sort();
        }
        public void ForEach(Action<T> _action)
        {
            foreach (T element in FilteredList) {
                _action(element);
            }
        }


        public IEnumerator<T> GetEnumerator()
        {
            return FilteredList.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
