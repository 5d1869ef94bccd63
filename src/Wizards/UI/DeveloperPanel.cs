/*
 * A developer-only menu of cheats and tools. Buttons wired in Awake initialise Steam, cycle UI
 * visibility, unlock wizards, grant perk and confidence points, acquire progress perks and reset
 * progress. They can also open a list of stage or perk buttons built from prefabs into buttonList.
 * UpdatePanel refreshes labels and sends the menu back to main mode when developer mode is off.
 * ShowList and ClearList share one list panel, and each list-building handler clears it first, so
 * only one list is shown at a time.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Wizards.People;
using Wizards.Perks;
using Wizards.SaveSystem;
using Wizards.Stages;

namespace Wizards.UI {

	public class DeveloperPanel : AbstractMenuPanel {
		public override bool ShouldBeActive(MenuMode _mode) {
			return _mode == MenuMode.developer;
		}

		public MainMenuButton steamInitButton;
		public MainMenuButton steamResetAchievementsButton;
		public MainMenuButton toggleUIButton;
		public MainMenuButton loadStageButton;
		public MainMenuButton unlockWizardsButton;
		public MainMenuButton addPerkPointsButton;
		public MainMenuButton addConfidenceButton;
		public MainMenuButton togglePerksButton;
		public MainMenuButton unlockProgressPerksButton;
		public MainMenuButton resetProgressButton;
		public MainMenuButton cancelListButton;

		[Header("Button List")]
		public GameObject listSectionHeaderPrefab;
		public GameObject stageButtonPrefab;
		public GameObject perkButtonPrefab;

		public TextMeshProUGUI listLabel;
		public TextMeshProUGUI listMessage;
		public RectTransform listPanel;
		public RectTransform buttonList;


		/// <summary>
		/// Awake runs once for the component, so each button gets its action a single time rather
		/// than on every opening of the panel.
		/// </summary>
		private void Awake() {
			steamInitButton.AssignAction(OnSteamInitClick);
			steamResetAchievementsButton.AssignAction(OnSteamResetAchievements);
			toggleUIButton.AssignAction(OnToggleUIClick);
			loadStageButton.AssignAction(OnLoadStageClick);
			unlockWizardsButton.AssignAction(OnUnlockWizardsClick);
			addPerkPointsButton.AssignAction(OnAddPerkPointsClick);
			togglePerksButton.AssignAction(OnTogglePerksClick);
			unlockProgressPerksButton.AssignAction(OnAcquireProgressPerksClick);
			resetProgressButton.AssignAction(OnResetProgressClick);
			cancelListButton.AssignAction(ClearList);
			addConfidenceButton.AssignAction(OnAddConfidenceClick);
		}

		protected override void UpdatePanel() {
			// Without developer mode the menu is sent back to main mode. The label updates below
			// still run in the same call because there is no early return.
			if (!Managers.Debug.DeveloperMode()) {
				Managers.InGameMenu.LaunchInMode(MenuMode.main, false);
			}

			if (Managers.Steam.initialized) {
				steamInitButton.SetLabel("Steam Initialized");
			}
			else {
				steamInitButton.SetLabel("Steam NOT Initialized");
			}

			// The reset-achievements button is shown only while Steam is initialised.
			steamResetAchievementsButton.gameObject.SetActive(Managers.Steam.initialized);

			string toggleText = "Toggle UI: ";
			// The default case shares the allOn label, so any visibility value not listed here
			// reads "Show Everything".
			switch (Managers.UI.visibility) {
				case UIManager.Visibility.allOn:
				default:
					toggleText += "Show Everything";
					break;
				case UIManager.Visibility.hideObjectives:
					toggleText += "Hide Objectives";
					break;
				case UIManager.Visibility.hideHUD:
					toggleText += "Hide HUD";
					break;
				case UIManager.Visibility.photoMode:
					toggleText += "Hide Everything";
					break;
			}

			toggleUIButton.SetLabel(toggleText);
		}

		public override void OnActivatePanel() {
			base.OnActivatePanel();

			// Every opening starts with the list hidden and emptied, discarding any list left from
			// a previous visit.
			listPanel.gameObject.SetActive(false);
			Dev.DestroyChildren(buttonList);

		}

		private void OnSteamInitClick() {
			if (!Managers.Steam.initialized) {
				Managers.Steam.Initialize();
			}
		}

		private void OnSteamResetAchievements() {
			if (Managers.Steam.initialized) {
				Managers.Steam.ResetAllAchievementsAndStats();
			}
		}

		private void OnToggleUIClick() {
			// Assigns visibility.Next(); the button text changes on the next UpdatePanel call,
			// which rebuilds the label from the new value.
			Managers.UI.visibility = Managers.UI.visibility.Next();
		}

		public void OnLoadStageClick() {
			ClearList();
			ShowList("Stages");
			// Adds one header per act, numbered from one (index 0 shows "Act 1"), followed by one
			// button per stage in that act. Each button is handed an action that calls
			// OnStageClick.
			for (int actCounter = 0; actCounter < Managers.Stage.stageList.actList.Count; actCounter++) {
				DeveloperStageButton.ClickAction action = new DeveloperStageButton.ClickAction(OnStageClick);
				GameObject label = Instantiate(listSectionHeaderPrefab, buttonList);
				TextMeshProUGUI labelText = label.GetComponent<TextMeshProUGUI>();
				labelText.text = string.Format("Act {0}", actCounter+1);
				foreach (LoadableStage stage in Managers.Stage.stageList.actList[actCounter].stages) {
					GameObject button = Instantiate(stageButtonPrefab, buttonList);
					DeveloperStageButton stageButton = button.GetComponent<DeveloperStageButton>();
					stageButton.SetStage(stage, action);
				}
			}
			// ShowList hid the message, so the warning is set and turned back on only after the
			// list is built.
			listMessage.text = "<color=red>WARNING</color>: Loading a Stage from this menu will reset Campaign progress to that stage.";
			listMessage.gameObject.SetActive(true);
		}

		public void OnUnlockWizardsClick() {
			foreach (UnlockableCharacter character in Managers.Progress.AllUnlockableCharacters) {
				// Every unlockable character is marked unlocked, and progress is saved once after
				// the loop.
				character.unlocked = true;
			}
			Managers.Save.SaveProgressData();
		}

		public void OnAddPerkPointsClick() {
			foreach (CharacterNames character in Managers.Characters.UnlockedCharacterList) {
				// Each currently unlocked character gains one perk point.
				Managers.Perks.AddPerkPoints(character, 1, false);
			}
			Managers.Save.SaveProgressData();
		}

		public void OnAddConfidenceClick() {
			Dev.Log("ConfCheat", "Conf click");
			// Confidence goes to every playable character, not only unlocked ones, five points
			// each, with the new total logged after each addition.
			foreach (CharacterNames character in CharacterManager.PlayableCharacterList) {
				Dev.Log("ConfCheat", "adding to char", character);
				Managers.ConfidencePoints.AddPoints(character, 5);
				Dev.Log("ConfCheat", "points after", Managers.ConfidencePoints.GetPoints(character));
			}
			Managers.Save.SaveProgressData();
		}

		public void OnTogglePerksClick() {
			ClearList();
			ShowList("All Perks");
			// Chained OrderBy calls re-sort the whole sequence, and LINQ's OrderBy is stable, so
			// the last key is primary. The result is grouped by character; within a character,
			// progress perks come before other perks (false sorts before true), then by display
			// name.
			var allPerks = Managers.Perks.AllPerks.OrderBy(_perk => _perk.displayName).
				OrderBy(_perk => !(_perk is ProgressPerk)).
				OrderBy(_perk => _perk.ApplicableCharacter);
			// Starting from None adds a header as soon as the first perk's character differs from
			// None. After that, a new header appears at each change of character in the sorted
			// order.
			CharacterNames characterTracker = CharacterNames.None;
			foreach (CharacterPerk perk in allPerks) {
				if (perk.ApplicableCharacter != characterTracker) {
					characterTracker = perk.ApplicableCharacter;
					GameObject label = Instantiate(listSectionHeaderPrefab, buttonList);
					label.GetComponent<TextMeshProUGUI>().text = characterTracker.ToString();
				}
				GameObject button = Instantiate(perkButtonPrefab, buttonList);
				DeveloperPerkButton perkButton = button.GetComponent<DeveloperPerkButton>();
				perkButton.SetPerk(perk, OnPerkClicked);
				
			}
		}

		public void OnAcquireProgressPerksClick() {
			foreach (CharacterPerk perk in Managers.Perks.AllProgressPerks) {
				// Acquires every progress perk in turn, then saves progress once.
				Managers.Perks.AcquirePerk(perk, false);
			}
			Managers.Save.SaveProgressData();
		}

		public void OnResetProgressClick() {
			// The save follows the reset, so the reset progress is what gets written.
			Managers.Save.ResetPermanentProgressData();
			Managers.Save.SaveProgressData();
		}



		private void ShowList(string _title) {
			listLabel.text = _title;
			listPanel.gameObject.SetActive(true);
			// The message is hidden whenever a list opens; handlers that need it switch it back on
			// after calling this.
			listMessage.gameObject.SetActive(false);
		}

		private void ClearList() {
			Dev.DestroyChildren(buttonList);
			listPanel.gameObject.SetActive(false);
		}

		public void OnStageClick(LoadableStage _stage) {
			// A null stage is logged and ignored instead of triggering a jump.
			if (_stage == null) {
				Dev.LogError("DeveloperMenu", "Called OnDialogFileClick for non TextAsset object:", _stage);
				return;
			}

			// Jumps to the chosen stage and overwrites campaign progress to match, as the list
			// warning says.
			Managers.Stage.OverwriteProgressAndJumpToStage(_stage.stageID, false);
			
		}

		/// <summary>
		/// The clicked object is not used; this handler only shows a notice that perk changes take
		/// effect after a restart.
		/// </summary>
		public void OnPerkClicked(Object _obj) {
			listMessage.text = "Perks Updated and Saved.  Restart Level to load new perks.";
			listMessage.gameObject.SetActive(true);
		}
	}
}
