/*
 * Runs the in-game quick perks menu for the wizards in the current level. It is editable only
 * during a flashback or in developer mode, and read-only otherwise. OnActivatePanel sets the
 * read-only state and which buttons show, looks up the current stage to fetch suggested perk
 * points, and can jump straight to one character. SelectPerkCharacter builds one ability panel per
 * ability and places a purchase button for each shown perk into the matching panel, while
 * UpdatePanel keeps the assigned and suggested point labels current. Committing goes through a
 * confirmation popup whose accept path saves progress and restarts the level, while back exits the
 * menu and then calls LoadPerksData.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Wizards.People;
using Wizards.Perks;

namespace Wizards.UI
{
    /// <summary>
    /// Perks panel shown only in the quickPerks menu mode; the perk list, buttons and description
    /// panels it fills come from AbstractPerksPanel.
    /// </summary>
    public class QuickPerksPanel : AbstractPerksPanel
    {
        [Header("Quick Perks Configuration")]
        public GameObject perkAbilityPanelPrefab;
        public GameObject pointsPanel;
        public TextMeshProUGUI assignedLabel;
        public TextMeshProUGUI suggestedLabel;
        public GameObject saveableButtonPanel;
        public GameObject readOnlyButtonPanel;
        public MainMenuButton resumeButton;
        public GameObject confirmationPopup;
        public MainMenuButton confirmAcceptButton;
        public MainMenuButton confirmCancelButton;

        [TextArea]
        public string configurePerksDescription;

        /// <summary>
        /// Set on every activation: false during a flashback or in developer mode, true otherwise;
        /// PerksReadOnly exposes it.
        /// </summary>
        bool perksReadOnly = false;

        public override bool PerksReadOnly { get { return perksReadOnly; } }

        RectTransform myRectTra;

        [System.NonSerialized]
        public CharacterNames launchWithCharacter = CharacterNames.None; // when activating the panel, skip to the perks for this character, and open the character's perks

        /// <summary>
        /// Class data of the character last passed to SelectPerkCharacter; when the panel is
        /// editable, UpdatePanel dereferences it, so a character must be selected before that
        /// refresh.
        /// </summary>
        ClassData selectedClassData;

        /// <summary>
        /// Ability panels built for the current character, in ability order; SelectPerkCharacter
        /// searches them to place each perk button.
        /// </summary>
        List<PerkAbilityPanel> abilityPanels = new List<PerkAbilityPanel>();

        /// <summary>
        /// Maps each character to the suggested perk point total for the current stage; null when
        /// no stage was found, which hides the suggested label, and a character missing from the
        /// map counts as 0.
        /// </summary>
        public Dictionary<CharacterNames, int> suggestedPerkPoints { get; private set; }

        /// <summary>
        /// True in developer mode except while a flashback is running.
        /// </summary>
        public static bool InDevMode { get { return Managers.Debug.DeveloperMode() && !Managers.Level.InFlashback; } }

        public bool ButtonsAvailable {
            // False while the confirmation popup is open, which makes UpdatePanel hide both button
            // panels.
            get { return !confirmationPopup.activeSelf; }
        }

        protected override System.Collections.Generic.IEnumerable<CharacterNames> charactersToShow
        {
            get
            {
                // The character tabs come from the wizards of the current level.
                return Managers.Level.LevelWizards;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // Back and resume share one handler, so both leave the menu the same way.
            perkBackButton.AssignAction(OnQuickPerkBackClick);
            resumeButton.AssignAction(OnQuickPerkBackClick);
            confirmAcceptButton.AssignAction(OnConfirmAcceptClick);
            confirmCancelButton.AssignAction(OnConfirmCancelClick);
        }

        public override void OnActivatePanel()
        {
            // only editable when in flashback mode or developer mode.
            bool editable = Managers.Level.InFlashback || Managers.Debug.DeveloperMode();
            // Example: outside a flashback with developer mode off, editable is false, so the
            // back, commit and points controls are hidden and the read-only button panel is shown
            // instead.
            perksReadOnly = !editable;

            perkBackButton.gameObject.SetActive(editable);
            perkCommitButton.gameObject.SetActive(editable);
            pointsPanel.SetActive(editable);
            saveableButtonPanel.SetActive(!perksReadOnly);
            readOnlyButtonPanel.SetActive(perksReadOnly);
            // A popup left open from an earlier visit is closed on every activation.
            confirmationPopup.SetActive(false);

            base.OnActivatePanel();

            // grab the target stage for visualising perk progress
            suggestedPerkPoints = null;
            // suggestedPerkPoints is reset just above so an earlier activation's stage never
            // carries over; stage stays null unless a lookup below matches.
            Stages.LoadableStage stage = null;
            // Gameplay stages are found by level file and generated ones by recipe name; any other
            // stage type or a failed lookup leaves stage null.
            if (Managers.Stage.loadedStageType == Stages.StageType.Gameplay)
            {
                stage = Managers.Stage.stageList.FindStageByLevel(Managers.Level.currentFile);
            }
            else if (Managers.Stage.loadedStageType == Stages.StageType.Generated)
            {
                string recipeName = Managers.Level.GetCurrentRecipeName();
                // An empty or null recipe name skips the lookup entirely.
                if (!string.IsNullOrEmpty(recipeName))
                {
                    stage = Managers.Stage.stageList.FindStageByRecipeName(recipeName);
                }
            }
            if (stage != null)
            {
                suggestedPerkPoints = Managers.Perks.GetPerkProgressForStage(stage.stageID);
            }

            if (launchWithCharacter != CharacterNames.None)
            {
                SelectPerkCharacter(launchWithCharacter);
                // Reset so the jump to that character happens only on this activation.
                launchWithCharacter = CharacterNames.None;
            }

            // When editable, this shows the "Configure Perks" help text rather than hiding the
            // info panel.
            HideAbilityInfo();
        }

        /// <summary>
        /// Refreshes the point counter label
        /// </summary>
        protected override void UpdatePanel()
        {
            base.UpdatePanel();

            // While the popup is open both button panels are hidden; otherwise exactly one shows,
            // matching the read-only state.
            saveableButtonPanel.SetActive(ButtonsAvailable && !perksReadOnly);
            readOnlyButtonPanel.SetActive(ButtonsAvailable && perksReadOnly);

            // Point counts are hidden when read-only or when the selected class takes its perks
            // from another character.
            if (PerksReadOnly || selectedClassData.getPerksFromCharacter != CharacterNames.None)
            {
                pointsPanel.SetActive(false);
                return;
            }

            int assigned = Managers.Perks.GetCharacterPurchasedPerkCost(selectedCharacter);
            int available = Managers.Perks.GetTotalPerkPoints(selectedCharacter);
            // Example: 3 points spent out of 5 available gives "Perks Assigned: 3/5", with the
            // ratio in white.
            assignedLabel.text = "Perks Assigned: " + Dev.TextInColour(assigned + "/" + available, Color.white);

            // The label's parent object is toggled so its whole container hides along with the
            // text.
            var suggestedLabelObj = suggestedLabel.transform.parent.gameObject;
            if (suggestedPerkPoints == null)
            {
                suggestedLabelObj.SetActive(false);
            }
            else
            {
                int suggested = 0;
                if (suggestedPerkPoints.ContainsKey(selectedCharacter))
                {
                    suggested = suggestedPerkPoints[selectedCharacter];
                }

                // The colour compares spending with the suggestion: equal uses the friendly health
                // colour, over (for example 4 assigned with 3 suggested) uses the enemy health
                // colour, and under stays white.
                if (assigned == suggested)
                {
                    suggestedLabel.color = Managers.UI.friendlyHealthColour;
                }
                else if (assigned > suggested)
                {
                    suggestedLabel.color = Managers.UI.enemyHealthColour;
                }
                else
                {
                    suggestedLabel.color = Color.white;
                }
                suggestedLabel.text = "Suggested: " + Dev.TextInColour(suggested.ToString(), Color.white);
                suggestedLabelObj.SetActive(true);
            }

            pointsPanel.SetActive(true);
        }

        /// <summary>
        /// Hide ability info and show explanatory text for the perk menu
        /// </summary>
        public override void HideAbilityInfo()
        {
            // Does nothing when no ability info panel is assigned.
            if (abilityInfoPanel != null)
            {
                if (PerksReadOnly)
                {
                    // Don't want to show controls info when viewing stage perks, so hide ability info
                    base.HideAbilityInfo();
                }
                else
                {
                    abilityPanelTitle.text = "Configure Perks";
                    abilityPanelDescription.text = configurePerksDescription;
                    // Stats are blanked so values from a previously viewed ability do not remain
                    // on screen.
                    abilityPanelStats.text = "";
                    abilityInfoPanel.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Moves the description panel to match the mouse position
        /// </summary>
        void LateUpdate()
        {
            if (perkDescriptionPanel.activeInHierarchy)
            {
                // The RectTransform is fetched once on first use and cached.
                if (myRectTra == null)
                {
                    myRectTra = GetComponent<RectTransform>();
                }
                Vector2 vector2;
                // Converts the cursor's screen position into this panel's local space; a null
                // camera is the form Unity takes for a screen-space overlay canvas.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(myRectTra, Managers.Input.CursorPosition, null, out vector2);
                // Places the panel 50 units right of and 15 units below the cursor so it sits
                // beside the pointer.
                perkDescriptionPanel.transform.localPosition = vector2 + new Vector2(50,-15);
            }
        }

        /// <summary>
        /// Configures this panel for a new selected character
        /// </summary>
        public override void SelectPerkCharacter(CharacterNames _character)
        {
            base.SelectPerkCharacter(_character);

            // Grab the relevant character class data
            selectedClassData = Managers.Characters.GetClassData(_character);

            // If the perks come from a different character, replace the character name
            if (selectedClassData != null && selectedClassData.getPerksFromCharacter != CharacterNames.None) {
                // From here _character names the perk source, while selectedClassData and the
                // greying check below still describe the requested character.
                _character = selectedClassData.getPerksFromCharacter;
            }

            IEnumerable<CharacterPerk> perksToShow;

            // Grab all perks if the class has all perks. Otherwise, grab all perks that meet the prereq
            if (selectedClassData.hasAllPerks)
            {
                // A class with every perk lists all purchasable perks not hidden from quick perks,
                // whatever their prerequisites.
                perksToShow = Managers.Perks.GetByCharacter(_character).Where(_perk => { return (_perk is PurchasablePerk) && !_perk.hideInQuickPerks; });
            } 
            else
            {
                // Otherwise a perk is listed only when its prerequisites are met and, if it is
                // hidden until unlocked, it is already acquired.
                perksToShow = Managers.Perks.GetByCharacter(_character).Where(_perk => 
                {
                    return (_perk is PurchasablePerk) && 
                        !_perk.hideInQuickPerks && 
                        PurchasablePerkTools.PrereqsFulfilled(_perk) &&
                        (!_perk.hideUntilUnlocked || Managers.Perks.IsAcquired(_perk));
                })
                .OrderBy(perk => !PurchasablePerkTools.PrereqsFulfilled(perk));
            }

            // Perks granted only for this level to the source character are added; Union drops any
            // already in the list.
            perksToShow = perksToShow.Union(Managers.Level.singleLevelPerks.Where(p => p.applicableCharacter == _character));

            // Skipped when no character is selected, leaving the ability panel list as it was.
            if (selectedCharacter != CharacterNames.None)
            {
                var abilityOrder = Managers.Perks.GetCharacterAbilities(_character, selectedClassData.hasAllPerks);
                abilityPanels.Clear();
                Dev.Log("PerkPanels", "abpanel clear");
                foreach (var ability in abilityOrder)
                {
                    // Panels follow the order from GetCharacterAbilities, and an ability gets one
                    // only if some shown perk is an ability perk for it.
                    if (perksToShow.Select(p => p as IAbilityPerk).ExcludeNull().Any(p => p.ApplicableAbility == ability))
                    {
                        GameObject panelObject = Instantiate(perkAbilityPanelPrefab, perksByAbilityList.transform);
                        PerkAbilityPanel panel = panelObject.GetComponent<PerkAbilityPanel>();
                        panel.AssignAbility(ability, _character);
                        abilityPanels.Add(panel);
                    }
                }
            }

            foreach (CharacterPerk perk in perksToShow)
            {
                PerkPurchaseButton button = Instantiate(perkButtonPrefab).GetComponent<PerkPurchaseButton>();
                if (selectedClassData.character != _character)
                {
                    // Greyed out if perks come from another character
                    button.AssignPerk(perk, selectedClassData);
                }
                else
                {
                    // Not greyed out if it's the same character
                    button.AssignPerk(perk, null);
                }
                // Non-ability perks give a null ability here; the button goes into the first panel
                // whose ability matches and is left without a parent if none does.
                AbilitySO abilityToCheck = (perk as IAbilityPerk)?.ApplicableAbility;
                foreach (PerkAbilityPanel panel in abilityPanels)
                {
                    if (abilityToCheck == panel.ability)
                    {
                        panel.AddButtonToPanel(button.transform);
                        break;
                    }
                }
            }

            // Called with the perk source character, which can differ from the one requested.
            MoveCharacterButton(_character);
        }

        public override void OnPerkCommitClick()
        {
            // Commit only opens the popup; the actual commit happens in OnConfirmAcceptClick.
            confirmationPopup.SetActive(true);
        }

        public void OnConfirmCancelClick()
        {
            // Only the popup closes; nothing is saved or reverted.
            confirmationPopup.SetActive(false);
        }

        public void OnConfirmAcceptClick()
        {
            // When the temporary set already equals the acquired set, the temporary perks are
            // cleared before saving.
            if (Managers.Perks.TemporaryAcquiredPerks.HashSetEquals(Managers.Perks.AcquiredPerks))
            {
                Managers.Perks.ClearTemporaryPerks();
            }
            // Progress is saved before the level restarts, and the menu is closed last.
            Managers.Save.SaveProgressData();
            Managers.Level.RestartCurrentLevel();
            Managers.InGameMenu.MenuBack();
        }

        public override void OnPerkRewindClick()
        {
            // Overwrites the temporary selection with the acquired perks, then OnPerksChanged
            // refreshes the view.
            Managers.Perks.CopyAcquiredPerksToTemp();
            OnPerksChanged();
        }

        public void OnQuickPerkBackClick()
        {
            // Unlike the accept path, nothing is saved here; LoadPerksData runs after the menu has
            // been exited.
            Managers.InGameMenu.ExitMenu();
            Managers.Save.LoadPerksData();
        }

        public override bool ShouldBeActive(MenuMode _mode)
        {
            return _mode == MenuMode.quickPerks;
        }
    }
}
