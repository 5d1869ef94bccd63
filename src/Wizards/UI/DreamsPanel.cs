/*
 * Builds the dream mission select screen: on first activation it sorts unlocked official mission
 * folders into dream and proving-grounds lines, assigning one per polaroid and counting new
 * missions. Clicking a polaroid clones it and animates the clone toward a fixed anchor while
 * fading in a level card popup, and closing reverses the animation and destroys the clone.
 * Starting a mission or single level only records the target and fades out; UpdatePanel performs
 * the load once the fade has finished.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Wizards.UI
{
    
    public class DreamsPanel : AbstractMenuPanel
    {
        public ChapterLineBehaviour dreamsLine;
        public ChapterLineBehaviour provingGroundsLine;
        public ScriptedActionList actions;

        [Header("Mission Select Components")] 
        public ChapterSelectLevelsCard missionLevelsPopup;
        public CanvasGroup missionLevelsPopupCanvasGroup;

        public RoundedPanel missionLevelsPopupBackground;
        public Transform polaroidDummyPosition;
        public MainMenuButton closeLevelCardButton;
        public MainMenuButton levelCardMessageOKButton;
        public float transitionTime;
        public AnimationCurve polaroidMoveCurve;

        /// <summary>
        /// The clicked original; only its clone is moved or destroyed.
        /// </summary>
        private MissionPolaroid selectedPolaroid;
        
        /// <summary>
        /// The animated clone and its starting transform, recorded after reparenting so both lerp
        /// endpoints share the same parent.
        /// </summary>
        private Transform dummyPolaroid;
        private TransformData dummyPolaroidOriginalPosition;

        public override bool ShouldBeActive(MenuMode _mode)
        {
            return _mode is MenuMode.dreamSelect;
        }

        public int newMissionCount { get; private set; }

        /// <summary>
        /// Input is allowed only after setup, after the scripted actions finish, and while the
        /// level card popup is not showing.
        /// </summary>
        public bool Interactive => initialized
                                   && actions.finished 
                                   && !missionLevelsPopup.gameObject.activeInHierarchy;

        private bool initialized;
        
        public override void OnActivatePanel()
        {
            base.OnActivatePanel();

            
            // Mission lists are built once per panel instance; later activations reuse them.
            if (!initialized)
            {
                InitializePanel();
                
                if (actions != null)
                {
                    // The intro actions play from the start only when there are new missions to
                    // reveal; otherwise they jump to their end state.
                    if (Managers.Progress.GetNewMissionCount() > 0)
                    {
                        actions.StartFromTheTop();
                    }
                    else
                    {
                        actions.InstantComplete();
                    }
                }
                
                closeLevelCardButton.AssignAction(OnCloseLevelCardClick);
                levelCardMessageOKButton.AssignAction(OnCloseLevelCardClick);

                missionLevelsPopupBackground.FadeAlpha = 0;

                initialized = true;
            }
            else if (actions != null)
            {
                actions.InstantComplete();
            }

            // Every activation resets the popup to hidden and non-interactive and destroys any
            // clone left by an unfinished close.
            missionLevelsPopup.gameObject.SetActive(false);
            missionLevelsPopupBackground.gameObject.SetActive(false);
            missionLevelsPopupCanvasGroup.interactable = false;

            if (dummyPolaroid != null)
            {
                dummyPolaroid.gameObject.SetActive(false);
                Destroy(dummyPolaroid.gameObject);
                dummyPolaroid = null;
            }
        }

        private void InitializePanel()
        {
            List<Wizards.SaveSystem.LevelFile> sideMissions
                = new List<Wizards.SaveSystem.LevelFile>();
            List<Wizards.SaveSystem.LevelFile> provingGrounds
                = new List<Wizards.SaveSystem.LevelFile>();
            
            // Only unlocked missions are scanned; each can list several folders, each handled on
            // its own.
            var unlockableMissions 
                = Managers.Progress.AllUnlockableMissions.Where(_mission => _mission.unlocked);

            int normalNewMissions = 0;
            int coreNewMissions = 0;
            
            foreach (var unlockableMission in unlockableMissions)
            {
                foreach (var missionFolder in unlockableMission.missionFolders)
                {
                    // A listed folder with no official level folder is logged and skipped, so it
                    // gets no polaroid.
                    if (Wizards.SaveSystem.LevelFile.FolderExists(
                            missionFolder, 
                            Wizards.SaveSystem.LevelFile.LevelType.Official
                        )
                    )
                    {
                        var missionDirectory = Wizards.SaveSystem.LevelFile
                            .Directory(missionFolder, 
                                Wizards.SaveSystem.LevelFile.LevelType.Official
                            );
                    
                        var missionData = Wizards.SaveSystem.SaveManager.LoadMissionDataStatic(missionDirectory);

                        // The mission data decides which line a folder joins; the new-mission
                        // check runs per folder, so a new mission with two folders counts twice.
                        if (missionData.isProvingGrounds)
                        {

                            provingGrounds.Add(missionDirectory);
                            if (Managers.Progress.IsNewSideMission(unlockableMission))
                            {
                                coreNewMissions++;
                            }
                        }
                        else
                        {
                            sideMissions.Add(missionDirectory);
                            if (Managers.Progress.IsNewSideMission(unlockableMission))
                            {
                                normalNewMissions++;
                            }
                        }
                    }
                    else
                    {
                        Dev.LogError("Dreams", "No mission folder found for unlocked mission:", missionFolder);
                    }
                }
            }
            
            // Sorting by folder fixes the order in which missions fill the polaroids.
            sideMissions.SortBy(_level => _level.folder);
            provingGrounds.SortBy(_level => _level.folder);

            // Fills polaroids in order until missions or polaroids run out; extra missions beyond
            // the polaroid count get no slot.
            var slot = 0;
            dreamsLine.MakePolaroidList();
            foreach (var polaroid in dreamsLine.polaroids)
            {
                if (slot >= sideMissions.Count)
                {
                    break;
                }
                
                polaroid.SetDreamMission(sideMissions[slot]);
                polaroid.isCompleted = true;
                slot++;
                dreamsLine.missionsToReveal++;
                // Capped by the reveal count: with 2 new missions, filling three slots gives 1,
                // then 2, then 2.
                dreamsLine.missionsNewThisTime = Mathf.Min(normalNewMissions, dreamsLine.missionsToReveal);
            }
            
            dreamsLine.canBeShown = true;
            dreamsLine.DreamsPanelInitialize();
            
            slot = 0;
            provingGroundsLine.MakePolaroidList();
            foreach (var polaroid in provingGroundsLine.polaroids)
            {
                if (slot >= provingGrounds.Count)
                {
                    break;
                }
                
                polaroid.SetDreamMission(provingGrounds[slot]);
                polaroid.isCompleted = true;
                slot++;
                provingGroundsLine.missionsToReveal++;
                provingGroundsLine.missionsNewThisTime = Mathf.Min(coreNewMissions, provingGroundsLine.missionsToReveal);
            }
            provingGroundsLine.canBeShown = true;
            provingGroundsLine.DreamsPanelInitialize();

            // Total of both lines, counted over folders that exist.
            newMissionCount = normalNewMissions + coreNewMissions;
        }
        
        protected override void UpdatePanel()
        {
            base.UpdatePanel();

            // A pending load waits until the fade reports fully faded out; the mission load takes
            // precedence and returns, so a pending single level waits for a later update.
            if (loadingDirectory != Wizards.SaveSystem.LevelFile.none
                && Managers.Fade.FadedOut())
            {
                Managers.Progress.ClearNewSideMissions();
                Managers.Stage.LoadFlashbackMission(loadingDirectory);
                // Reset to none so the load happens once.
                loadingDirectory = Wizards.SaveSystem.LevelFile.none;
                return;
            }

            if (loadingSingleLevel != Wizards.SaveSystem.LevelFile.none
                && Managers.Fade.FadedOut())
            {
                Managers.Progress.ClearNewSideMissions();
                Managers.Stage.LoadFlashbackLevel(loadingSingleLevel);
                loadingSingleLevel = Wizards.SaveSystem.LevelFile.none;
            }
        }

        public void MissionPolaroidClicked(MissionPolaroid _polaroid)
        {
            selectedPolaroid = _polaroid;
            
            // The clone is animated instead of the original so the mission line keeps its layout.
            MissionPolaroid dummy = Object.Instantiate(selectedPolaroid);

            dummyPolaroid = dummy.transform;
                
            dummy.ConvertToDummy();

            Dev.CopyTransformFromAndTo(selectedPolaroid.transform, dummy.transform, true);
                
            // Reparented beside the anchor so the recorded start and the anchor transform share a
            // parent for the lerp.
            dummyPolaroid.transform.SetParent(polaroidDummyPosition.transform.parent);

            dummyPolaroidOriginalPosition = new TransformData(dummyPolaroid);
            
            // Last sibling draws on top of the other UI under the same parent.
            dummyPolaroid.transform.SetAsLastSibling();

            StartCoroutine(ShowPopup());
            missionLevelsPopup.gameObject.SetActive(true);
            missionLevelsPopup.SetDirectory(_polaroid.myDreamMission);
        }

        /// <summary>
        /// Shows the popup at the start pose, waits one frame, then steps with unscaled time so it
        /// runs even when the time scale is zero; input is enabled only after the final exact pose.
        /// </summary>
        private IEnumerator ShowPopup()
        {
            missionLevelsPopupCanvasGroup.interactable = false;
            missionLevelsPopup.gameObject.SetActive(true);

            missionLevelsPopupBackground.gameObject.SetActive(true);
            
            missionLevelsPopupBackground.enabled = true;
            
            LerpPopup(0);
            
            yield return null;
            
            // If transitionTime is zero or less the loop is skipped and the popup jumps straight
            // to its final pose.
            for (float _timer = 0; _timer < transitionTime; _timer += Time.unscaledDeltaTime)
            {
                LerpPopup(_timer / transitionTime);
                yield return null;
            }
            
            LerpPopup(1);

            missionLevelsPopupCanvasGroup.interactable = true;
        }

        /// <summary>
        /// Mirrors ShowPopup from 1 down to 0, then hides the popup and destroys the clone.
        /// </summary>
        private IEnumerator HidePopup()
        {
            missionLevelsPopupCanvasGroup.interactable = false;

            for (float _timer = 0; _timer < transitionTime; _timer += Time.unscaledDeltaTime)
            {
                LerpPopup(1 - _timer / transitionTime);
                yield return null;
            }
            
            LerpPopup(0);
            
            missionLevelsPopup.gameObject.SetActive(false);
            missionLevelsPopupBackground.enabled = false;
            missionLevelsPopupBackground.gameObject.SetActive(false);

            if (dummyPolaroid != null)
            {
                dummyPolaroid.gameObject.SetActive(false);
                Destroy(dummyPolaroid.gameObject);
                dummyPolaroid = null;
            }
        }

        /// <summary>
        /// The first half of the delta fades in the background and the second half the card: at
        /// 0.25 the background is 0.5 and the card 0; at 0.75 the background is 1 and the card 0.5.
        /// Needs dummyPolaroid to be set.
        /// </summary>
        private void LerpPopup(float _delta)
        {
            float first = Mathf.Clamp01(_delta * 2);
            float second = Mathf.Clamp01(_delta* 2 - 1);

            // The clone's move follows the curve over the whole delta, independent of the two
            // fades.
            dummyPolaroid.ApplyData(
                TransformData.Lerp(dummyPolaroidOriginalPosition, polaroidDummyPosition, polaroidMoveCurve.Evaluate(_delta))
            );

            missionLevelsPopupBackground.FadeAlpha = first;
            missionLevelsPopupCanvasGroup.alpha = second;
        }

        /// <summary>
        /// None means no load is pending; a set value is consumed by UpdatePanel after fade-out.
        /// </summary>
        private Wizards.SaveSystem.LevelFile loadingDirectory = Wizards.SaveSystem.LevelFile.none;
        private Wizards.SaveSystem.LevelFile loadingSingleLevel = Wizards.SaveSystem.LevelFile.none;

        /// <summary>
        /// Records the level and starts the fade; loading happens later in UpdatePanel, not here.
        /// </summary>
        public void LoadSingleLevel(Wizards.SaveSystem.LevelFile _level)
        {
            loadingSingleLevel = _level;
            
            if (Managers.MetaMenu != null)
            {
                Managers.MetaMenu.OnBeforeLeaveMetaMenu();
            }
            
            Managers.Fade.FadeOut(-1);
        }

        /// <summary>
        /// Same deferred pattern as LoadSingleLevel, but loads through the flashback mission path.
        /// </summary>
        public void LoadDreamMission(Wizards.SaveSystem.LevelFile _directory)
        {
            loadingDirectory = _directory;
            
            if (Managers.MetaMenu != null)
            {
                Managers.MetaMenu.OnBeforeLeaveMetaMenu();
            }
            
            Managers.Fade.FadeOut(-1); 
        }
        
        /// <summary>
        /// Starts the closing animation, which makes the panel interactive again once the popup is
        /// inactive.
        /// </summary>
        public void OnCloseLevelCardClick()
        {
            StartCoroutine(HidePopup());
        }
    }
}
