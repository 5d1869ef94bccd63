/*
 * Drives the difficulty options screen, showing the description of the hovered or current
 * difficulty mode and of the hovered setting. It tracks whether anything was edited and shows
 * either a back button or cancel/accept buttons to match. Hover state is set by the hover
 * callbacks and cleared at the end of every UpdatePanel pass. When accepting during a loaded
 * gameplay stage outside the menu scene, it asks for confirmation, then saves and restarts the
 * current level.
 */
using System.Collections.Generic;

namespace Wizards.UI
{
    public class DifficultyOptionsPanel : AbstractMenuPanel, CloseActionPanel
    {
        /// <summary>
        /// False while the restart confirmation popup is showing; the hover callbacks are ignored
        /// in that state for the same reason.
        /// </summary>
        public bool ButtonsAvailable => !showConfirmPopup;

        public UnityEngine.GameObject normalDescription;
        public UnityEngine.GameObject hardDescription;
        public UnityEngine.GameObject easyDescription;

        public UnityEngine.GameObject customDescription;

        public UnityEngine.GameObject settingDescriptionPanel;
        public TMPro.TextMeshProUGUI settingDescription;
       
        public UnityEngine.GameObject backButton;
        public UnityEngine.GameObject changedButtons;
        public MainMenuButton cancelButton;
        public MainMenuButton acceptButton;
        public UnityEngine.GameObject confirmPopup;
        public MainMenuButton confirmCancelButton;
        public MainMenuButton confirmAcceptButton;
        
        /// <summary>
        /// Set by the hover callbacks and cleared after each UpdatePanel, so they take effect only
        /// if set again before the next update.
        /// </summary>
        private System.Nullable<Difficulty.Mode> hoverMode;
        private System.Nullable<Difficulty.Setting> hoverSetting;

        /// <summary>
        /// True once any edit has been reported; every exit path through save or load resets it to
        /// false.
        /// </summary>
        public bool anythingChanged { get; private set; }

        private bool showConfirmPopup;

        /// <summary>
        /// Keyed by setting; a hovered setting with no entry here hides the description panel
        /// rather than showing empty text.
        /// </summary>
        public static readonly Dictionary<Difficulty.Setting, string> settingDescriptions = new Dictionary
        <Difficulty.Setting, 
            string
        > 
        {
            {Difficulty.Setting.reinforcementArrival, 
                "This setting controls how soon you come under pressure.\n\n" +
                "If you're feeling too pressured before you've dealt with the initial enemies, making them arrive later may " +
                "help.\n\n" +
                "If you're clearing rooms turn 1 and finding the reinforcements easy to mop up, consider making them arrive " +
                "sooner."
            }, {Difficulty.Setting.reinforcementTotal,
                "This changes how important it is to seal reinforcement doors.\n\n" +
                "On Normal, if you don't seal them early, some will run out of enemies anyway. \n\n" +
                "On Increased, most doors have 3x as many enemies to bring in, so things will keep getting worse til you " +
                "seal them. For doors that can't be sealed, we only increase the total a smaller amount, to avoid the level " +
                "getting boringly long."
            },{Difficulty.Setting.teamHealth,
                "Having more health makes the game more forgiving without really changing what the optimal strategies " +
                "are - you can still challenge yourself to lose as little health as possible.\n\n"+
                "Having less health becomes more challenging later in the game, when some kinds of " +
                "damage are hard or impossible to avoid: you'll have to be strategic about who takes the hit and when." 
            },{Difficulty.Setting.startingMana,
                "Starting with no mana will push you to engage more with the layout of the level, and think more about " +
                "which wizards can make the best use of it in this particular situation. " +
                "In some cases we add extra intel items to ensure certain levels are not impossible or excessively mana-scarce.\n\n" +
                "Increasing it to two lets you use the game's most powerful abilities pretty freely, and may make others less useful by comparison." 
            },{Difficulty.Setting.manaFromObjectives,
                "With this set to None, your only source of mana is intel items.\n\nThis makes mana a rare and precious " +
                "thing, and pushes you to think hard about who gets it, who uses it, and when. In some cases we add extra " +
                "intel items to ensure certain levels are not impossible or excessively mana-scarce."
            },{Difficulty.Setting.actionsPerTurn,
                "Increasing this to 2 almost doubles your overall power.\n\n" +
                "It's not used by any standard difficulty mode, but might be useful if Easier Mode is still feeling too " +
                "tough.\n\nWe ignore this setting on some levels where it could break the story."
            },{Difficulty.Setting.enemyDamage,
                "This changes how much damage enemy attacks cause."

            }  
        };
        
        
        /// <summary>
        /// Any edit flags the panel as changed, but only an edit to a single setting forces the
        /// mode to custom, since the values no longer match a preset.
        /// </summary>
        public void SomethingChanged(bool _individualSetting = false)
        {
            anythingChanged = true;

            if (_individualSetting)
            {
                Managers.Options.SetDifficultyMode(Difficulty.Mode.custom);
            }
        }

        /// <summary>
        /// Buttons are reassigned and hover and popup state reset on every activation, so no popup
        /// or hover carries over from an earlier visit.
        /// </summary>
        public override void OnActivatePanel()
        {
            base.OnActivatePanel();
            
            cancelButton.AssignAction(OnCancelClicked);
            acceptButton.AssignAction(OnAcceptClicked);
            confirmCancelButton.AssignAction(OnConfirmCancelClicked);
            confirmAcceptButton.AssignAction(OnConfirmAcceptClicked);
            
            hoverMode = null;
            hoverSetting = null;

            showConfirmPopup = false;
        }

        protected override void UpdatePanel()
        {
            base.UpdatePanel();

            // A hovered mode takes priority over the stored mode, so the matching description
            // previews before anything is chosen.
            Difficulty.Mode displayMode = Managers.Options.difficultyMode;
            if (hoverMode != null)
            {
                displayMode = hoverMode.Value;
            }
            
            // Exactly one of the four mode descriptions is active for any of the four listed
            // modes.
            normalDescription.SetActive(displayMode == Difficulty.Mode.normal);
            hardDescription.SetActive(displayMode ==  Difficulty.Mode.hard);
            easyDescription.SetActive(displayMode ==  Difficulty.Mode.easy);
            customDescription.SetActive(displayMode == Difficulty.Mode.custom);
            
            // Shown only when a setting is hovered and has a description entry.
            if (hoverSetting != null
                && settingDescriptions.ContainsKey(hoverSetting.Value)
            )
            {
                settingDescription.text = settingDescriptions[hoverSetting.Value];
                settingDescriptionPanel.SetActive(true);
            }
            else
            {
                settingDescriptionPanel.SetActive(false);
            }
            
            // With no edits only the back button shows; with edits the cancel/accept pair shows,
            // unless the confirmation popup has replaced it.
            backButton.SetActive(!anythingChanged);
            changedButtons.SetActive(anythingChanged && !showConfirmPopup);
            confirmPopup.SetActive(showConfirmPopup);
            
            hoverMode = null;
            hoverSetting = null;
        }

        public void HoverDifficultyMode(Difficulty.Mode _mode)
        {
            if (showConfirmPopup) return;
            
            hoverMode = _mode;
        }

        public void HoveringSetting(Difficulty.Setting _setting)
        {
            if (showConfirmPopup) return;
            
            hoverSetting = _setting;
        }

        /// <summary>
        /// Loads options data before leaving, the opposite of the accept path, which saves it.
        /// </summary>
        public void OnCancelClicked()
        {
            Managers.Save.LoadOptionsData();
            
            anythingChanged = false;
            MenuHelper.Back();
        }

        public void OnAcceptClicked()
        {
            // Outside the menu scene with a gameplay stage loaded, saving is deferred to the
            // confirmation popup because accepting there restarts the level.
            if (!Mode.MenuScene() && Managers.Stage.loadedStageType == Stages.StageType.Gameplay)
            {
                showConfirmPopup = true;
                return;
            }
            
            Managers.Save.SaveOptionsData();
            anythingChanged = false;
            MenuHelper.Back();
        }

        /// <summary>
        /// Saves, then restarts the current level; the popup flag is cleared last.
        /// </summary>
        public void OnConfirmAcceptClicked()
        {
            Managers.Save.SaveOptionsData();
            anythingChanged = false;
            Managers.Level.RestartCurrentLevel(false);
            showConfirmPopup = false;
        }
        
        /// <summary>
        /// Only hides the popup; edits stay pending and the cancel/accept buttons reappear.
        /// </summary>
        public void OnConfirmCancelClicked()
        {
            showConfirmPopup = false;
        }

        public override bool ShouldBeActive(MenuMode _mode)
        {
            return _mode == MenuMode.difficultyOptions;
        }

        /// <summary>
        /// Closing with unsaved edits loads options data, the same as cancel, so edits are only
        /// kept through accept.
        /// </summary>
        public void OnPanelClosed()
        {
            if (anythingChanged)
            {
                Managers.Save.LoadOptionsData();
                anythingChanged = false;
            }
        }
    }
}
