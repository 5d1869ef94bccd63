/*
 * Runs the perk-spending menu. On its first activation it animates XP gains for each character if
 * a perks stage is loaded, or otherwise shows their completed levels; later activations only clear
 * the ability selection and refresh costumes. Picking a character builds ordered ability buttons
 * and restarts a delayed slide-and-fade of the ability list. Picking an ability fills the perk
 * list with purchase buttons. UpdatePanel runs on each refresh: it sets the commit, rewind and
 * back buttons from the scene and remaining points, and advances the two EggTimers that drive the
 * list animation. Commit saves and clears pending perks, while rewind reloads the saved perks and
 * rebuilds the view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wizards;
using TMPro;
using UnityEngine.UI;
using Wizards.UI;

namespace Wizards.UI
{
    public class PerksPanel : AbstractPerksPanel
    {
        /// <summary>
        /// Cleared on both commit and rewind; the rewind button is enabled while this set or
        /// pendingPerks has any entry.
        /// </summary>
        public HashSet<Perks.CharacterPerk> refundedPerks { get; private set; } = new HashSet<Perks.CharacterPerk>();

        [Header("Perks Scene Menu Configuration")]
        public GameObject perkCharacterLevelUpButtonPrefab;
        public GameObject perkAbilityButtonPrefab;
        /// <summary>
        /// Taken from perksByAbilityList in Awake; UpdatePanel sets its alpha each refresh to fade
        /// the ability list in.
        /// </summary>
        CanvasGroup abilityListCanvasGroup;
        [UnityEngine.Serialization.FormerlySerializedAs("resetPerksButton")]
        public MainMenuButton devResetPerksButton;
        public MainMenuButton savePerkProgressButton;
        public GameObject perkPanel;
        public GameObject perkList;
        public GameObject noPerksMessage;
        public GameObject availableText;
        public GameObject pointsRemainWarning;
        public GameObject respecPointsMessage;
        public TextMeshProUGUI respecPointsMessageUsesText;
        public TextMeshProUGUI respecPointsMessageDescriptionText;
        [UnityEngine.Serialization.FormerlySerializedAs("abilityButtonMovement")]
        public AnimationCurve perksBreakdownMoveCurve;
        public AnimationCurve perksBreakdownFadeCurve;
        public float abilityButtonMovementDistance;
        public float abilityButtonMovementDuration;
        public float abilityButtonMovementDelay;
        float abilityButtonMovementTimeRemaining;
        /// <summary>
        /// Total length of the ability list entrance, for example a 0.2 s delay plus a 0.5 s
        /// movement gives 0.7 s.
        /// </summary>
        public float perksByAbilityTransitionDuration => abilityButtonMovementDelay + abilityButtonMovementDuration;

        /// <summary>
        /// Started whenever the selected character changes; when it pings, UpdatePanel starts
        /// perksBreakdownTransition and plays perkPanelSound.
        /// </summary>
        public EggTimer perksBreakdownTransitionDelay = new EggTimer(0, true);
        public EggTimer perksBreakdownTransition = new EggTimer(0, true);

        /// <summary>
        /// Only meaningful while noTabSelected is false; a null value in that state means the
        /// innate "Charms" tab.
        /// </summary>
        AbilitySO selectedAbility;
        public bool noTabSelected { get; private set; }
        public bool inPerksScene { get; set; }
        /// <summary>
        /// Recomputed in every UpdatePanel as the inverse of inPerksScene.
        /// </summary>
        bool perksReadOnly;
        List<PerkAbilityButton> abilityButtons = new List<PerkAbilityButton>();
        LayoutGroup abilityListLayout;

        public override bool PerksReadOnly => perksReadOnly;
        /// <summary>
        /// Lets only the first OnActivatePanel run the base setup and the XP display; Awake resets
        /// it to false.
        /// </summary>
        bool alreadyActivated;
        public bool TimeShouldProgress => Managers.InGameMenu.MenuMode == MenuMode.perks && inPerksScene;
        public AudioClip rotateSound;
        public AudioClip perkPanelSound;
        /// <summary>
        /// True once no perk points remain and nothing is pending; it is false while Managers.Perks
        /// is null.
        /// </summary>
        public bool Completed => Managers.Perks != null && Managers.Perks.GetMaxPerkPoints() <= 0 && !(pendingPerks.Count > 0);

        public override bool ShouldBeActive(MenuMode _mode) => _mode == MenuMode.perks;

        /// <summary>
        /// The dev buttons start hidden, and UpdatePanel shows them only in developer mode with a
        /// current stage.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            devResetPerksButton.AssignAction(OnDevResetPerksClick);
            devResetPerksButton.gameObject.SetActive(false);
            savePerkProgressButton.AssignAction(OnSavePerkProgressClick);
            savePerkProgressButton.gameObject.SetActive(false);
            respecPointsMessage.SetActive(false);
            abilityButtonMovementTimeRemaining = 0;
            alreadyActivated = false;
            abilityListCanvasGroup = perksByAbilityList.GetComponent<CanvasGroup>();
            abilityListLayout = perksByAbilityList.GetComponent<LayoutGroup>();
        }
        public IEnumerable<People.CharacterNames> levelUpCharacters { get; private set; } = Enumerable.Empty<People.CharacterNames>();
        public void SetLeveledUpCharacters(IEnumerable<People.CharacterNames> _characters)
        {
            // Copies the sequence into a new list, so later changes to the caller's collection are
            // not picked up.
            levelUpCharacters = new List<People.CharacterNames>(_characters);
        }
        /// <summary>
        /// Returns the level-up variant of the character button prefab inside the perks scene and
        /// the regular one elsewhere.
        /// </summary>
        protected override GameObject PerkCharacterButtonPrefab { get {
            if (!inPerksScene)
                return perkCharacterButtonPrefab;
            else
                return perkCharacterLevelUpButtonPrefab;
        } }

        public override void OnActivatePanel()
        {
            // Repeat activations skip the XP display so it is not replayed.
            if (alreadyActivated)
            {
                ClearPerkAbility();
                if (sceneCharacters != null)
                {
                    sceneCharacters.UpdateAllCostumes();
                }
                return;
            }
            base.OnActivatePanel();
            alreadyActivated = true;

            // A loaded perks-type stage means XP was just earned, so the gain is animated;
            // otherwise the last completed perks stage is shown statically.
            if (Managers.Stage.loadedStages.Any(s => s.Type == Stages.StageType.Perks))
            {
                StartCoroutine(LevelUpRoutine());
            }
            else
                ShowCurrentLevel();
        }
        protected override void InitializePerksPanel()
        {
            base.InitializePerksPanel();
            ClearPerkAbility();
        }
        void ShowCurrentLevel()
        {
            // The null-conditional leaves the ID null when no perks stage has been completed yet.
            string lastPerksStageID = Managers.Stage.GetLastCompletedStageOfType(Stages.StageType.Perks)?.stageID;

            var characters = GetComponentsInChildren<PerkCharacterLevelUpButton>();
            var stageData = Managers.Perks.experienceData.GenerateExperienceStageData(Managers.Stage.stageList, Managers.Perks.perkList);
            foreach (var character in characters)
                character.ShowCompleted(stageData, lastPerksStageID);
        }
        public float delayBetweenCharacters;
        IEnumerator LevelUpRoutine()
        {
            // Last throws if nothing matches, so this routine must only start after
            // OnActivatePanel has found a loaded perks stage.
            string lastPerksStageID = Managers.Stage.loadedStages.Last(s => s.Type == Stages.StageType.Perks)?.stageID;

            var characters = GetComponentsInChildren<PerkCharacterLevelUpButton>();
            var stageData = Managers.Perks.experienceData.GenerateExperienceStageData(Managers.Stage.stageList, Managers.Perks.perkList);
            // Waits one frame, so preparation runs on the frame after the coroutine starts.
            yield return null;
            foreach (var character in characters)
            {
                // Every character is prepared before any of them starts its gain.
                character.PrepareXpGain(stageData, lastPerksStageID);
            }


            // Staggers the starts: with three characters and a 0.5 s delay, the gains begin at 0,
            // 0.5 and 1.0 s.
            for (int i = 0; i < characters.Length; i++)
            {
                if (i != 0)
                    yield return new WaitForSeconds(delayBetweenCharacters);
                characters[i].XpGainRoutine(stageData, lastPerksStageID);
            }
        }

        protected override void UpdatePanel()
        {
            base.UpdatePanel();
            perksReadOnly = !inPerksScene;
            bool noPerksLeft = Managers.Perks.GetMaxPerkPoints() <= 0;

            // Commit and rewind appear only in the perks scene, and the back button only outside
            // it.
            perkCommitButton.gameObject.SetActive(!PerksReadOnly);
            perkBackButton.gameObject.SetActive(PerksReadOnly && !inPerksScene);
            // Commit is enabled only when every point is spent and something is still pending.
            perkCommitButton.SetButtonEnabled(noPerksLeft && !Completed);
            perkRewindButton.SetButtonEnabled(pendingPerks.Any() || refundedPerks.Any());
            perkRewindButton.gameObject.SetActive(!PerksReadOnly);

            this.availableText.SetActive(false);
            // Warns about unspent points only while the pointer hovers the commit button.
            this.pointsRemainWarning.SetActive(perkCommitButton.isHovering && !noPerksLeft);

            if (Managers.Perks.respecPoints > 0 && !Managers.Stage.LastStageCompleted)
            {
                respecPointsMessage.SetActive(true);
                respecPointsMessageUsesText.text = Managers.Perks.respecPoints.ToString();
                // Pluralizes by count: 1 gives "Perk Refund available", 3 gives "Perk Refunds
                // available".
                respecPointsMessageDescriptionText.text = "Perk Refund" + (Managers.Perks.respecPoints == 1 ? "" : "s") + " available";
            }
            else
            {
                respecPointsMessage.SetActive(false);
            }


            if (Managers.Debug.DeveloperMode() && Managers.Stage.currentStage != null)
            {
                devResetPerksButton.gameObject.SetActive(true);
                devResetPerksButton.myText.text = "DEV: Refund all Perk Points";

                savePerkProgressButton.gameObject.SetActive(true);
                // The label says overwrite or save depending on whether this stage already has a
                // perk progress file.
                if (Managers.Save.StageHasPerkProgressFile(Managers.Stage.currentStage.stageID))
                    savePerkProgressButton.myText.text = "DEV: Overwrite Perks for this Stage\n" + Managers.Stage.currentStage.stageID;
                else
                    savePerkProgressButton.myText.text = "DEV: Save Perks for this Stage\n" + Managers.Stage.currentStage.stageID;
            }
            else
            {
                devResetPerksButton.gameObject.SetActive(false);
                savePerkProgressButton.gameObject.SetActive(false);
            }

            // Left padding for the ability list; it stays 0 unless the transition is ticking.
            float listMove = 0;
            if (perksBreakdownTransitionDelay.PingIfReady())
            {
                perksBreakdownTransition.Start();
                Managers.Sound.PlaySound(perkPanelSound, SoundType.Gameplay);
            }
            // Three states: before the transition starts the list is hidden, while it ticks it
            // fades and slides, and after it ends the list is fully visible.
            if (!perksBreakdownTransition.started)
                abilityListCanvasGroup.alpha = 0;
            else if (perksBreakdownTransition.Ticking)
            {
                abilityListCanvasGroup.alpha = perksBreakdownFadeCurve.Evaluate(perksBreakdownTransition.FractionProgressed);
                // Uses the fraction remaining, so the offset shrinks as time passes; with a
                // distance of 100 and a curve value of 0.4 the padding is 40.
                listMove = abilityButtonMovementDistance * perksBreakdownMoveCurve.Evaluate(perksBreakdownTransition.FractionRemaining);
                perksBreakdownTransition.PingIfReady();
            }
            else
            {
                abilityListCanvasGroup.alpha = 1;
            }

            // Applied on every update, so the padding returns to 0 once the transition finishes.
            abilityListLayout.padding = new RectOffset(Mathf.RoundToInt(listMove), 0, 0, 0);
        }

        public override void SelectPerkCharacter(People.CharacterNames _character)
        {
            // Stored before the base call changes selectedCharacter, so a real change can be
            // detected afterwards.
            var lastCharacter = selectedCharacter;
            base.SelectPerkCharacter(_character);
            if (selectedCharacter != People.CharacterNames.None)
            {
                var abilities = new List<AbilitySO>
                (
                    Managers.Perks.GetCharacterAbilitiesWithPurchasablePerks(_character)
                );

                abilityButtons.Clear();
                // Reorders the abilities with Dev.Prioritize, using rules keyed on Move, main
                // ability, action point and mana costs, context and cover abilities and
                // autoselectPriority; buttons are then created in that order.
                Dev.Prioritize(abilities,
                    Dev.FirstIf<AbilitySO>(_abl => _abl is Move),
                    Dev.FirstIf<AbilitySO>(_abl => _abl.isMainAbility),
                    Dev.FirstIf<AbilitySO>(_abl => _abl.actionPointCost > 0),
                    Dev.FirstIf<AbilitySO>(_abl => _abl.inspectorManaCost > 0),
                    Dev.LastIf<AbilitySO>(_abl => _abl.isContextAbility),
                    Dev.LastIf<AbilitySO>(_abl => _abl is TakeCover),
                    Dev.LastIf<AbilitySO>(_abl => _abl is LeaveCover),
                    Dev.Descending<AbilitySO>((_abl) => _abl.autoselectPriority));

                foreach (var ability in abilities)
                {
                    var buttonGO = Instantiate(perkAbilityButtonPrefab, perksByAbilityList.transform);
                    var button = buttonGO.GetComponent<PerkAbilityButton>();
                    button.AssignAbility(ability, _character);
                    abilityButtons.Add(button);
                }
            }
            // The perk panel stays hidden until an ability is picked for the new character.
            ClearPerkAbility();
            // Picking the same character again does not replay the list animation.
            if (lastCharacter != selectedCharacter)
                StartPerkBreakdownTransition();
        }

        public bool AbilityIsSelected(AbilitySO _ability) => noTabSelected ? false : (selectedAbility == _ability);

        void ClearPerkAbility()
        {
            noTabSelected = true;
            perkPanel.gameObject.SetActive(false);
            HideAbilityInfo();
        }


        void StartPerkBreakdownTransition()
        {
            // The rotate sound plays only if the delay timer had already been started by an
            // earlier character change.
            if (perksBreakdownTransitionDelay.started)
                Managers.Sound.PlaySound(rotateSound, SoundType.Gameplay);
            perksBreakdownTransitionDelay.Start();
            // Stopping the transition puts UpdatePanel back in the hidden state until the delay
            // pings again.
            perksBreakdownTransition.Stop();
        }

        /// <summary>
        /// Unlike ClearPerkAbility, this leaves perkPanel active.
        /// </summary>
        public void DeselectAbility()
        {
            noTabSelected = true;
            HideAbilityInfo();
        }
        public void SelectPerkAbility(AbilitySO _ability)
        {
            noTabSelected = false;
            selectedAbility = _ability;
            IEnumerable<Perks.CharacterPerk> allAbilityPerks;
            // A null ability selects the character's innate perks under the "Charms" title.
            if (_ability == null)
            {
                ShowCharacterInfo(selectedCharacter);
                perkPanelTitle.text = "Charms";
                allAbilityPerks = Managers.Perks.GetInnateCharacterPerks(selectedCharacter);
            }
            else
            {
                ShowAbilityInfo(_ability);
                perkPanelTitle.text = perkWord;
                allAbilityPerks = Managers.Perks.GetAbilityPerks(selectedCharacter, _ability);
            }


            // Hides the panel when the tab has no perks at all.
            perkPanel.gameObject.SetActive(allAbilityPerks.Any());

            // The key is false for perks whose prerequisites are met, and false sorts before true,
            // so those perks come first.
            var sorted = allAbilityPerks.OrderBy(perk => !Perks.PurchasablePerkTools.PrereqsFulfilled(perk, false));
            // Removes the previous tab's buttons before new ones are added.
            Dev.DestroyChildren(perkList.transform);

            foreach (var perk in sorted)
            {
                // Perks marked hideUntilUnlocked get no button until they are acquired.
                if (!Managers.Perks.IsAcquired(perk, false) && perk.hideUntilUnlocked)
                    continue;
                var purchaseButton = Instantiate(perkButtonPrefab, perkList.transform).GetComponent<PerkPurchaseButton>();
                purchaseButton.AssignPerk(perk, null);
            }
        }

        public override void OnPerksChanged()
        {
            // Captured before the base call and reapplied after it; because SelectPerkAbility sets
            // noTabSelected to false, a tab is always open afterwards, with null meaning Charms.
            var ability = selectedAbility;
            base.OnPerksChanged();
            SelectPerkAbility(ability);
            if (Managers.MetaMenu != null)
                Managers.MetaMenu.UpdateButtonCounts();
        }
        public override void OnPerkCommitClick()
        {
            Managers.Save.SavePerksData();
            // Analytics receive pendingPerks before it is cleared, so this order must hold.
            Managers.Analytics.PerksEvent(pendingPerks);
            pendingPerks.Clear();
            refundedPerks.Clear();
            // Outside the perks scene, every wizard in Lists.Wizards applies the committed perks
            // right away.
            if (!inPerksScene)
            {
                foreach (var wizard in Lists.Wizards)
                {
                    wizard.ApplyPerks();
                }
            }
        }
        public override void OnPerkRewindClick()
        {
            // The pending sets are cleared and the saved perks reloaded before OnPerksChanged
            // rebuilds the buttons from that state.
            pendingPerks.Clear();
            refundedPerks.Clear();
            Managers.Save.LoadPerksData();
            OnPerksChanged();
        }

        public void OnDevResetPerksClick()
        {
            Managers.Stage.ResetProgressToStage(Managers.Stage.currentStage, true, false);
        }

        public void OnSavePerkProgressClick()
        {
            Managers.Save.SavePerkProgressForStage();
        }
    }
}
