/*
 * Tracks which levels have been completed and how many regret points have been spent, and derives
 * the points still available from the two. Completed levels are stored as a set of level save
 * strings, so the LevelFile overloads share entries with the string overloads. SaveData and
 * LoadData write and read the spent count and the level names under matching keys.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Wizards.SaveSystem
{
    public class RegretManager : PermanentProgressBehaviour, ISaveableComponent
    {
        #region Fields

        private int pointsSpent;
        /// <summary>
        /// A set, so completing the same level twice earns only one point.
        /// </summary>
        private HashSet<string> levelNames = new HashSet<string>();

        #endregion
        #region Properties

        override public string SaveName { get { return "RegretManager"; } }

        /// <summary>
        /// Completed levels minus points spent, never below zero: three levels with five points
        /// spent gives 0, not -2.
        /// </summary>
        public int RegretPoints => Mathf.Max(0, levelNames.Count - pointsSpent);
        #endregion
        #region Methods
        public void CompleteLevel(string _levelName)
        {
            levelNames.Add(_levelName);
        }
        public void CompleteLevel(LevelFile _level)
        {
            CompleteLevel(_level.GetSaveDataString());
        }

        public bool IsLevelCompleted(string _levelName)
        {
            return levelNames.Contains(_levelName);
        }
        public bool IsLevelCompleted(LevelFile _level)
        {
            return IsLevelCompleted(_level.GetSaveDataString());
        }

        public void SpendRegretPoint()
        {
            ++pointsSpent;
        }
        override public void ClearSaveData()
        {
            pointsSpent = 0;
            levelNames.Clear();
        }

        #region ISaveableComponent

        public void SaveData(IDataBlockRecorder _writer)
        {
            _writer.WriteData("pointsSpent", pointsSpent);

            foreach (string name in levelNames)
                _writer.WriteListData("levelNames", name);
        }
        public void LoadData(DataBlock _data)
        {
            pointsSpent = _data.GetIntValueOrDefault("pointsSpent", 0);

            levelNames.Clear();
            if (_data.ContainsKey("levelNames"))
            {
                DataList namesData = _data.FindList("levelNames");
                foreach (string name in namesData)
                    levelNames.Add(name);
            }
        }
        public void FinishLoadingData() { }
        #endregion
        #endregion
    }
}
