/*
 * Keeps running totals of play time and campaign time in whole seconds, each made of a stored
 * total from earlier sessions plus the rounded real time since this session's start mark. Awake
 * sets the start marks, LoadData fills the stored totals, and SaveData writes the combined values
 * back, so a save holds everything played so far. Clearing save data restarts only campaign and
 * level time, while overall game time keeps counting.
 */
using System;
using UnityEngine;
using Wizards;

namespace Wizards.SaveSystem
{
    public class TotalTimeManager : PermanentProgressBehaviour, ISaveableComponent
    {
        #region Fields & Properties
        override public string SaveName { get { return "GameTime"; } }

        /// <summary>Total game time across all sessions, in seconds</summary>
        public int TotalGameTime => previousSessionTime + Mathf.RoundToInt(Time.realtimeSinceStartup - sessionStartTime);

        /// <summary>Total campaign time across all sessions, in seconds</summary>
        public int TotalCampaignTime => previousSessionCampaignTime + Mathf.RoundToInt(Time.realtimeSinceStartup - campaignSessionStartTime);

        /// <summary>Total campaign time prior to the current level, in seconds</summary>
        public int totalLevelTime;

        /// <summary>Used for total time calculation</summary>
        int previousSessionTime;

        /// <summary>
        /// Campaign time from earlier sessions, read from "campaignTime" and reset to 1 by
        /// ClearSaveData.
        /// </summary>
        int previousSessionCampaignTime;

        /// <summary>Used for total time calculation</summary>
        float sessionStartTime;

        /// <summary>
        /// Real time at which the current campaign count began; ClearSaveData moves it to the
        /// moment of clearing.
        /// </summary>
        float campaignSessionStartTime;

        public DateTime lastSavedTime { get; private set; }
        public bool hasSaved { get; private set; }
        #endregion
        #region Methods
        #region Monobehaviour
        protected override void Awake()
        {
            base.Awake();
            sessionStartTime = Time.realtimeSinceStartup;
            campaignSessionStartTime = Time.realtimeSinceStartup;
            lastSavedTime = DateTime.Now;
            hasSaved = false;
        }
        #endregion

        public override string ToString()
        {
            return Dev.ToMinuteString(TotalGameTime);
        }

        #region ISaveableComponent
        public void SaveData(IDataBlockRecorder _writer)
        {
            _writer.WriteData("totalTime", TotalGameTime);
            _writer.WriteData("campaignTime", TotalCampaignTime);
            _writer.WriteData("levelTime", totalLevelTime);
        }
        public void LoadData(DataBlock _data)
        {
            // Only fills values still at zero or below, so a later load does not overwrite a value
            // already set; missing keys default to 1, the same value ClearSaveData uses, so a
            // cleared total is not replaced by a later load.
            if (previousSessionTime <= 0)
                previousSessionTime = _data.GetIntValueOrDefault("totalTime", 1);

            if (previousSessionCampaignTime <= 0)
                previousSessionCampaignTime = _data.GetIntValueOrDefault("campaignTime", 1);

            if (totalLevelTime <= 0)
                totalLevelTime = _data.GetIntValueOrDefault("levelTime", 1);
        }
        public void FinishLoadingData() { }

        public override void ClearSaveData()
        {
            previousSessionCampaignTime = 1;
            campaignSessionStartTime = Time.realtimeSinceStartup;
            totalLevelTime = 1;
        }
        #endregion

        /// <summary>
        /// hasSaved stays false from Awake until this runs for the first time.
        /// </summary>
        public void SetLastSavedTime()
        {
            lastSavedTime = DateTime.Now;
            hasSaved = true;
        }
        #endregion

        /// <summary>
        /// Asks the save manager to store only the time totals when the application quits.
        /// </summary>
        private void OnApplicationQuit()
        {
            Managers.Save.SaveTotalTimeOnly();
        }
    }
}
