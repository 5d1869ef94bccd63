/*
 * Builds the mission select lists on activation. It creates one levels panel per replayable
 * gameplay stage in the flashback container, and one per folder of each unlocked mission in the
 * dream container, marking the panels of new side missions as new. The goal counter fields are
 * logged after each section. UpdatePanel shows a warning built from the meta menu's LockString
 * while the meta menu blocks mission select, and hides it otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Wizards.Perks;
using Wizards.People;
using Wizards.Stages;
using Wizards.SaveSystem;

namespace Wizards.UI
{
	public class MissionSelectPanel : AbstractMenuPanel
	{
		public Transform flashbackButtonContainer;
		public Transform dreamButtonContainer;
		public GameObject missionLevelsPanelPrefab;
		public TextMeshProUGUI warningMessage;

        /// <summary>
        /// These lists are cleared together with the container children on each activation, so they
        /// hold only the panels built most recently.
        /// </summary>
        private List<MissionSelectLevelsPanel> flashbackMissionPanels = new List<MissionSelectLevelsPanel>();
        private List<MissionSelectLevelsPanel> dreamMissionPanels = new List<MissionSelectLevelsPanel>();

		public int witchGoals;
		public int seerGoals;
		public int necroGoals;
		public int druidGoals;
		public int priestGoals;

		public bool inMissionSelectScene { get; set; }

		public override bool ShouldBeActive(MenuMode _mode)
		{
			return _mode == MenuMode.missionSelect;
		}

        public override void OnActivatePanel()
		{
			base.OnActivatePanel();

			Dev.DestroyChildren(this.flashbackButtonContainer);
			Dev.DestroyChildren(this.dreamButtonContainer);
            this.flashbackMissionPanels.Clear();
            this.dreamMissionPanels.Clear();
			this.witchGoals = 0;
			this.seerGoals = 0;
			foreach(var stageID in Managers.Stage.ReplayableGameplayStages)
			{
				var panel = GameObject.Instantiate(this.missionLevelsPanelPrefab, this.flashbackButtonContainer)
					.GetComponent<MissionSelectLevelsPanel>();
				panel.SetStageID(stageID);
				this.flashbackMissionPanels.Add(panel);
			}
			Dev.Log("GoalCounts", "Campaign:", $"Witch: {this.witchGoals} Seer: {this.seerGoals}", $"Necro: {this.necroGoals} Druid: {this.druidGoals} Priest: {this.priestGoals}");

			// A mission with several folders yields several panels, and each one is marked new
			// when the mission is new.
			var _dreamMissions = Managers.Progress.AllUnlockableMissions.Where(_mission => _mission.unlocked);

			foreach(var dreamMission in _dreamMissions)
			{
				foreach(var folderName in dreamMission.missionFolders)
				{
					var panel = GameObject.Instantiate(this.missionLevelsPanelPrefab, this.dreamButtonContainer)
						.GetComponent<MissionSelectLevelsPanel>();
					panel.SetFolderName(folderName);
					this.dreamMissionPanels.Add(panel);
					if(Managers.Progress.IsNewSideMission(dreamMission))
					{
						panel.SetAsNew();
					}
				}
			}
			Dev.Log("GoalCounts", "Totals:", $"Witch: {this.witchGoals} Seer: {this.seerGoals}", $"Necro: {this.necroGoals} Druid: {this.druidGoals} Priest: {this.priestGoals}");
		}

		protected override void UpdatePanel()
		{
			base.UpdatePanel();
			// The warning label is optional; without it, the update does nothing beyond the base
			// behaviour.
			if(this.warningMessage != null)
			{
				string warningText = null;
				if(Managers.MetaMenu != null && Managers.MetaMenu.BlockMissionSelect)
				{
					warningText = $"Cannot launch missions\n{Managers.MetaMenu.LockString} first";
				}

				if(string.IsNullOrEmpty(warningText))
				{
					this.warningMessage.gameObject.SetActive(false);
				}
				else
				{
					this.warningMessage.text = warningText;
					this.warningMessage.gameObject.SetActive(true);
				}
			}
		}
	}
}
