/*
 * Drives campaign progression: it records which stage IDs are complete, tracks the stage being
 * played, and loads each stage's scene and contents through coroutines. Startup waits until the
 * save system has delivered data through LoadData and FinishLoadingData. It then resumes the saved
 * stage, picks the next uncompleted one, or in developer mode picks a stage that matches the open
 * scene. LoadNextStage chooses what follows from the completed set, folding runs of meta-menu
 * stages into one load. LoadStage saves progress and then either activates a stage already
 * preloaded behind a title card or runs the full load routine. The "without stage" loaders show
 * levels, menus and editor sessions and then clear currentStage, so SaveData records no stage for
 * them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Wizards.Dialog.Speech;
using Wizards.LevelBuilding;
using Wizards.People;
using Wizards.SaveSystem;
using Wizards.UI;
using static Wizards.UI.MetaMenu;

namespace Wizards.Stages
{
    /// <summary>
    /// Saved under SaveName through SaveData and LoadData; the persisted progress is the current
    /// stage ID, the incomplete-meta-menu flag and the set of completed stage IDs.
    /// </summary>
    public class StageManager : SaveProgressBehaviour, ISaveableComponent
    {
        /// <summary>
        /// mainMenuScene is loaded by LoadMainMenuScene; metaMenuScene is the scene
        /// LoadMetaMenuWithoutStage opens and the one LoadSceneRoutine gives an extra frame.
        /// </summary>
        public SceneReference mainMenuScene, defaultPerkScene, defaultTitleCardScene, defaultChapterScreenScene,
            defaultPerkUnlockScene, metaMenuScene;
        public StageListSO stageList;
        public SceneListSO gameplaySceneList;
        
        /// <summary>
        /// Marks the end of the campaign: it bounds the building lists below, feeds InLastStage and
        /// LastStageCompleted, and LoadNextStage keeps reloading this stage once it is complete.
        /// </summary>
        private static string campaignEndStageID = "SdMsn_3ProvingGroundsUnlock";
        /// <summary>
        /// When LoadNextStage reaches this stage, it marks it complete without achievements and
        /// moves past it, so this stage is never loaded through that path.
        /// </summary>
        private static string act3EndStageID = "Act_3_Beta_End_Screen";

        /// <summary>
        /// Stage IDs that count as anxiety dreams for InAnxietyDream; SkipDreamButtonPressed only
        /// acts while one of these is the current stage.
        /// </summary>
        private static string[] anxietyDreamStages = new[]
        {
            "Game_Lucid_Dream_Jen",
            "Game_Lucid_Dream_Banks",
            "Game_Lucid_Dream_Dall",
            "Game_Lucid_Dream_Rion",
            "Game_Lucid_Dream_Zan"
        };

        /// <summary>
        /// InitializeRoutine checks whether this file exists when deciding on developer-mode
        /// initialisation from the Bootstrap scene.
        /// </summary>
        public static string editorBootstrapFilename => Application.persistentDataPath + "/editor.stage";

        public override string SaveName => "StageManager";

        /// <summary>
        /// Null means no campaign stage is active; SaveData then writes no currentStage key.
        /// </summary>
        public LoadableStage currentStage { get; private set; }
        /// <summary>
        /// Kind of stage the opened scene represents; it picks the startup branch in
        /// InitializeRoutine and InitializeInDeveloperMode, and it lets LoadDialogFileRoutine reuse
        /// the open scene.
        /// </summary>
        [NonSerialized] public StageType loadedStageType;
        /// <summary>
        /// Stages covered by the last LoadStage call; NextStageIsMetaMenuStage treats them as done
        /// when looking ahead.
        /// </summary>
        public IEnumerable<LoadableStage> loadedStages { get; private set; } = Array.Empty<LoadableStage>();

        // Stage Completion Tracking
        private HashSet<string> completedStageIDs;
        /// <summary>
        /// Starts false in Awake and becomes true only through SetLoaded; InitializeRoutine polls
        /// it before touching any stage.
        /// </summary>
        public bool hasBeenLoaded { get; private set; }
        /// <summary>
        /// The stage following a title card, whose scene and contents were loaded while the title
        /// card showed; a later LoadStage of this exact stage only activates it.
        /// </summary>
        private LoadableStage delayedStage;
        /// <summary>
        /// True while a stage load routine runs; during that time LoadData keeps currentStage
        /// instead of replacing it from the save.
        /// </summary>
        private bool loadingStage;

        /// <summary>
        /// Set when a meta-menu stage is loaded and saved with progress; ContinueGame uses it to
        /// reopen the Perks meta menu.
        /// </summary>
        [NonSerialized] public bool incompleteMetaMenuStage;

        [NonSerialized] public MenuMode mainMenuLaunchMode = MenuMode.main;

        /// <summary>
        /// Used by LoadStageRoutine: Default reloads only when the active scene's name differs from
        /// the stage's scene, ForceSwitch always reloads, NoSwitch keeps the open scene. A stage of
        /// type Scene always reloads regardless of the mode.
        /// </summary>
        public enum SceneSwitchMode
        {
            Default = 0,
            NoSwitch = 1,
            ForceSwitch = 2
        }

        #region Confidence Goal Cache

        /// <summary>
        /// StageData of every Gameplay stage up to the campaign end stage; LoadAllConfidenceGoals
        /// treats each value as a building to read level files from.
        /// </summary>
        public IEnumerable<string> AllStageBuildings => stageList
            .GetStagesByTypeEndingAt(StageType.Gameplay, campaignEndStageID)
            .Select(_stage => _stage.StageData);

        /// <summary>
        /// Same sequence as AllStageBuildings, limited to stages whose IDs are in the completed
        /// set.
        /// </summary>
        public IEnumerable<string> CompletedBuildings => stageList
            .GetStagesByTypeEndingAt(StageType.Gameplay, campaignEndStageID).Where(
                _stage => completedStageIDs.Contains(_stage.stageID)).Select(_stage => _stage.StageData);

        /// <summary>
        /// Mission folders listed by every MissionUnlock stage, flattened into one sequence.
        /// </summary>
        public IEnumerable<string> AllStageDreamsBuildings =>
            stageList.GetStagesByType(StageType.MissionUnlock)
                .SelectMany(_stage => _stage.StageMissionUnlock.missionFolders);

        public IEnumerable<string> UnlockedDreamBuildings => Managers.Progress.AllUnlockableMissions
            .Where(_mission => _mission.unlocked).SelectMany(_unlock => _unlock.missionFolders);

        /// <summary>
        /// Covers both Gameplay and Generated stages, with no campaign-end bound, yielding IDs
        /// rather than StageData.
        /// </summary>
        public IEnumerable<string> CompletedGameplayStages => stageList.GetStagesByTypes(StageType.Gameplay,
            StageType.Generated).Where(_stage => completedStageIDs.Contains(_stage.stageID)).Select(_stage => _stage.stageID);

        /// <summary>
        /// Same as CompletedGameplayStages, minus the two stage IDs listed here.
        /// </summary>
        public IEnumerable<string> ReplayableGameplayStages =>
            CompletedGameplayStages.Where(_stageID => _stageID != "Game_Prologue" && _stageID != "Game_Flashback");

        /// <summary>
        /// Also true when no level manager exists, so code outside a loaded level counts as being
        /// in the campaign.
        /// </summary>
        public bool InCampaign => Managers.Level == null || Managers.Level.returnMode == LevelManager.ReturnMode.Campaign;
        public int NumberOfCompletedStages => completedStageIDs.Count();

        /// <summary>
        /// False whenever currentStage is null, for example after any of the "without stage"
        /// loaders.
        /// </summary>
        public bool InLastStage => currentStage != null && currentStage.stageID == campaignEndStageID;
        public bool LastStageCompleted => completedStageIDs.Contains(campaignEndStageID);

        public bool InAnxietyDream => currentStage != null && anxietyDreamStages.Contains(currentStage.stageID);

        /// <summary>
        /// Immutable snapshot of one confidence goal together with the level file it came from.
        /// </summary>
        public struct GoalData
        {
            public readonly LevelFile level;
            public readonly CharacterNames character;
            public readonly string goalName;
            public readonly bool isFinaleGoal;

            public GoalData(LevelFile _level, ConfidenceGoal _goal)
            {
                level = _level;
                character = _goal.character;
                goalName = _goal.SaveName;
                isFinaleGoal = _goal.isFinaleGoal;
            }

            /// <summary>
            /// Level save string and goal save name joined by a vertical bar; ToString returns the
            /// same text.
            /// </summary>
            public string SaveString => level.GetSaveDataString() + "|" + goalName;

            public override string ToString() { return SaveString; }
        }

        /// <summary>
        /// Null until LoadAllConfidenceGoals runs; each call replaces the list.
        /// </summary>
        public List<GoalData> allGoals { get; private set; }

        #endregion

        #region Initialization

        /// <summary>
        /// Creates the completed set here so LoadData, ResetProgress and the completion methods
        /// have a set to work on, and clears the loading flags before any save data arrives.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            hasBeenLoaded = false;
            loadingStage = false;
            completedStageIDs = new HashSet<string>();
            incompleteMetaMenuStage = false;
        }

        /// <summary>
        /// StartCoroutine runs InitializeRoutine synchronously up to its first yield, then
        /// ValidateStageList runs in the same frame.
        /// </summary>
        private void Start()
        {
            StartCoroutine(InitializeRoutine());
            stageList.ValidateStageList();
        }

        /// <summary>
        /// Waits frame by frame until save data has been applied, so a stage is never chosen from
        /// an empty completed set.
        /// </summary>
        IEnumerator InitializeRoutine()
        {
            Dev.Log("StageManager", "InitializeRoutine");
            while (!hasBeenLoaded)
            {
                yield return new WaitForEndOfFrame();
            }

            // Because && binds tighter than ||, developer-mode initialisation runs outside the
            // Bootstrap scene, or inside it when no editor bootstrap file exists but a previous
            // session does.
            if (Managers.Debug.DeveloperMode() && (loadedStageType != StageType.Bootstrap || (!File.Exists(editorBootstrapFilename)) && Managers.Save.PreviousSessionExists()))
            {
                InitializeInDeveloperMode();
            }
            else
            {
                // In the main menu scene nothing is loaded; the menu starts the game later.
                if (loadedStageType != StageType.MainMenu)
                {
                    if (currentStage != null)
                    {
                        Dev.Log("StageManager", "found stage:", currentStage);
                        yield return LoadStage(currentStage);
                    }
                    else
                    {
                        Dev.LogWarning("SaveSystem", "Current Stage not found, loading the next uncompleted stage.");
                        // The saved stage ID was missing or unknown, so the first stage the stage
                        // list reports as not in the completed set is loaded instead.
                        currentStage = stageList.GetNextStage(completedStageIDs);
                        yield return LoadStage(currentStage);
                    }
                }
            }

            yield return null;
            HandleEditorOptions();
        }

        private void HandleEditorOptions()
        {

        }

        /// <summary>
        /// Rebuilds allGoals from scratch. For every Gameplay building and every mission-unlock
        /// folder, it reads every official level file and adds one GoalData per confidence goal the
        /// save system returns for that level.
        /// </summary>
        public void LoadAllConfidenceGoals()
        {
            allGoals = new List<GoalData>();

            //pull goals from all stages and dreams
            foreach (string building in AllStageBuildings.Concat(AllStageDreamsBuildings))
            {
                foreach (LevelFile levelFile in LevelFile.GetLevelFiles(building, LevelFile.LevelType.Official))
                {
                    foreach (ConfidenceGoal goal in Managers.Save.LoadLevelConfidenceGoals(levelFile))
                    {
                        allGoals.Add(new GoalData(levelFile, goal));
                    }
                }
            }
        }

        /// <summary>
        /// Walks stageOrder from the start, so the result is the completed stage of that type that
        /// comes last in campaign order, not the one completed most recently; null when none match.
        /// </summary>
        public LoadableStage GetLastCompletedStageOfType(StageType _type)
        {
            LoadableStage lastCompletedStage = null;

            foreach (LoadableStage stage in stageList.stageOrder)
            {
                if (stage.Type == _type && completedStageIDs.Contains(stage.stageID))
                {
                    lastCompletedStage = stage;
                }
            }

            return lastCompletedStage;
        }

        public IEnumerable<string> GetActStageBuildings(int _act)
        {
            return stageList.GetActStagesByType(_act, StageType.Gameplay).Select(_stage => _stage.StageData);
        }
        
        #endregion

        #region Stage Loading

        /// <summary>
        /// Stopping every coroutine first keeps an in-flight load from overwriting currentStage
        /// after the jump. Turn states and the current level are cleared and saved before progress
        /// is reset to the target. A mission replay then goes through ContinueGame, while any other
        /// jump goes through LoadNextStage. An unknown ID is only logged, but coroutines have
        /// already been stopped by then.
        /// </summary>
        public void OverwriteProgressAndJumpToStage(string _stageID, bool _forMissionReplay = false)
        {
            Dev.LogWarning("StageManager", "Erasing campaign progress data and jumping to stage:", _stageID);

            StopAllCoroutines();
            LoadableStage _stage = stageList.GetStageByID(_stageID);

            if (_stage != null)
            {
                Managers.Save.DeleteAllTurnStates();
                Managers.Progress.CurrentLevel = LevelFile.none;
                Managers.Save.SaveProgressData();
                ResetProgressToStage(_stage, _forMissionReplay, _forMissionReplay);

                if (_forMissionReplay)
                {
                    ContinueGame();
                }
                else
                {
                    LoadNextStage();
                }
            }
            else
            {
                Dev.LogError("StageManager", "Passed stage ID from editor:", _stageID,
                                 ", but cannot find corresponding stage in list.");
            }
        }

        /// <summary>
        /// Loads the target's scene before resetting progress, then loads the stage itself; saved
        /// perk progress is ignored unless preselected perks are requested.
        /// </summary>
        IEnumerator JumpToStageRoutine(string _stageID, bool _usePreselectedPerks)
        {
            LoadableStage _stage = stageList.GetStageByID(_stageID);

            if (_stage != null)
            {
                Managers.Save.DeleteAllTurnStates();
                Managers.Progress.CurrentLevel = LevelFile.none;
                Managers.Save.SaveProgressData();
                yield return LoadSceneRoutine(_stage.SceneName);
                ResetProgressToStage(_stage, !_usePreselectedPerks);
                yield return LoadStage(_stage);
            }
            else
            {
                Dev.LogError("StageManager", "Passed stage ID from editor:", _stageID,
                                 ", but cannot find corresponding stage in list.");
            }
        }

        /// <summary>
        /// Sets currentStage, clears temporary perks and saves progress before any loading, so a
        /// save taken mid-load already names the new stage. The returned Coroutine lets callers
        /// yield until loading finishes.
        /// </summary>
        public Coroutine LoadStage(LoadableStage _stage, SceneSwitchMode _overrideSceneSwitch = SceneSwitchMode.Default, IEnumerable<LoadableStage> _loadedStages = null, bool _makeGameplayCheckpoint = false)
        {
            Dev.Log("StageManager", "Loading Stage:", _stage);

            currentStage = _stage;
            if (Managers.Perks != null)
            {
                Managers.Perks.ClearTemporaryPerks();
            }
            Managers.Save.SaveProgressData();

            if (_makeGameplayCheckpoint)
            {
                // A checkpoint is named after the Gameplay stage the stage list finds starting
                // from this stage, so a checkpoint made at a mission brief points to the mission's
                // level.
                LoadableStage checkpointLevelStage = stageList.GetStageOfTypeStartingAt(StageType.Gameplay, _stage.stageID);
                if (checkpointLevelStage != null)
                {
                    Dev.Log("MissionCheckpoint", "Creating Mission Checkpoint for", checkpointLevelStage.stageID,
                        "at stage", _stage.stageID);
                    Managers.Save.SaveMissionCheckpoint(checkpointLevelStage.stageID);
                }
                else
                {
                    Dev.LogError("MissionCheckpoint","Tried to create mission checkpoint at", _stage.stageID,"but found no subsequent Gameplay stage");
                }
            }

            // The stage was already preloaded behind a title card, so only its activation remains.
            if (currentStage == delayedStage)
            {
                return StartCoroutine(ActivateDelayedStageRoutine());
            }

            delayedStage = null;
            // Null gets a one-stage default, but an empty list is kept as is; LoadNextStage always
            // passes a list, which stays empty unless a meta-menu run was gathered.
            loadedStages = _loadedStages ?? new[] {currentStage};
            return StartCoroutine(LoadStageRoutine(_overrideSceneSwitch));
        }

        /// <summary>
        /// Checks run in order: a finished campaign opens the chapter screen; an interrupted
        /// meta-menu stage is reloaded with a forced switch; perk points or the saved meta-menu
        /// flag open the Perks menu; anything else loads the next stage.
        /// </summary>
        public void ContinueGame()
        {
            bool incompleteMetaMenu = false;
            if (currentStage != null && currentStage.Type.IsMetaMenuStage())
                incompleteMetaMenu = true;
            
            if (Managers.Stage.LastStageCompleted)
            {
                //EXCEPTION: If all campaign stages are complete, start with a chapter credits screen.
                LoadMetaMenuWithoutStage(MetaMenuScene.Chapter);            
            }
            else if (incompleteMetaMenu)
            {
                LoadStage(currentStage, SceneSwitchMode.ForceSwitch);
            }
            else if (Managers.Perks.AnyCharacterHasPoints || incompleteMetaMenuStage)
            {
                LoadMetaMenuWithoutStage(MetaMenuScene.Perks);   
            }
            else
            {
                LoadNextStage();
            }
        }

        /// <summary>
        /// Picks and loads the stage after the completed set, always with ForceSwitch. It passes a
        /// checkpoint request when that stage starts a mission brief.
        /// </summary>
        public void LoadNextStage()
        {
            Dev.Log("StageManager", "LoadNextStage");

            //If the game is complete, load the campaign end stage again
            LoadableStage lastStage = stageList.GetStageByID(campaignEndStageID);
            // Once the end stage is complete, every call reloads it instead of advancing.
            if (IsStageCompleted(lastStage))
            {
                if (lastStage != null)
                    LoadStage(lastStage, SceneSwitchMode.ForceSwitch);
                else
                    throw new Exception("End Stage with ID " + campaignEndStageID + " not found, failed to load stage after completing all stages");
                return;
            }

            LoadableStage nextStage = GetNextStage(out var missionStart);

            // Captured before the act-3 skip below, so the missionStart value recomputed there
            // does not change the checkpoint request.
            bool delayPerkScreen = missionStart;
            
            List<LoadableStage> metaMenuLoadedList = new List<LoadableStage>();
            if(nextStage != null && nextStage.stageID == act3EndStageID)
            {
                CompleteStageInternal(act3EndStageID, false);
                nextStage = GetNextStage(out missionStart);
            }
            
            // Nothing uncompleted remains, so the list's first stage is loaded.
            if (nextStage == null)
            {
                nextStage = stageList.FirstStage;
            }
            else if (nextStage.Type.IsMetaMenuStage())
            {
                // Multi-stage meta-menu data is cleared before a new run of meta-menu stages is
                // gathered.
                MetaMenu.ClearMultiStageData();
                nextStage = FindNextMetaMenuStageToLoad(metaMenuLoadedList);
            }
            else
            {
                // Each stage that asks to be skipped is completed with achievements, and the next
                // uncompleted stage is fetched until one should be played.
                while (nextStage.ShouldSkipStage())
                {
                    Dev.Log("StageManager", "skipping", nextStage);
                    CompleteStageInternal(nextStage.stageID, true);
                    nextStage = stageList.GetNextStage(completedStageIDs);
                }
            }
            
            Dev.Log("StageManager", "about to load stage");
            LoadStage(nextStage, SceneSwitchMode.ForceSwitch, metaMenuLoadedList, delayPerkScreen);
        }

        /// <summary>
        /// Walks the run of meta-menu stages that follow the completed set. Non-Map stages are
        /// unlocked, completed and saved at once. Map stages are left uncompleted and stepped over
        /// with GetStageAfter. The first Map or Perks stage met is kept as the stage to load, and
        /// the walk stops when a second Map or Perks stage appears. Example: Map M directly
        /// followed by Perks P picks M, and the walk ends on reaching P. Every visited stage except
        /// the one that ends the walk goes into _loadedList.
        /// </summary>
        private LoadableStage FindNextMetaMenuStageToLoad(List<LoadableStage> _loadedList)
        {
            LoadableStage stageToLoad = null;
            
            // The caller only gets here when the next stage is a meta-menu stage, so the loop runs
            // at least once and stageToLoad is set before the final log.
            LoadableStage metaMenuStage = stageList.GetNextStage(completedStageIDs);
            while (metaMenuStage != null && metaMenuStage.Type.IsMetaMenuStage())
            {
                if (stageToLoad != null &&
                    (stageToLoad.Type == StageType.Map || stageToLoad.Type == StageType.Perks))
                {
                    if (metaMenuStage.Type == StageType.Map || metaMenuStage.Type == StageType.Perks)
                    {
                        //Done loading, last stage is a map and current stage is a perk or another map unlock.
                        return stageToLoad;
                    }
                }
                
                _loadedList?.Add(metaMenuStage);
                
                if (metaMenuStage.Type == StageType.Map)
                {
                    Dev.Log("MetaMenuAggregate","Found map stage, must load:",metaMenuStage.stageID);
                    //This is a map stage, need to be loaded.
                    stageToLoad = metaMenuStage;
                    metaMenuStage =
                        stageList.GetStageAfter(metaMenuStage); //Skip over any loaded maps to the next map stage.
                }
                else
                {
                    Dev.Log("MetaMenuAggregate","Unlocking progress for stage:",metaMenuStage.stageID);
                    //This is NOT a map stage, can complete directly.
                    metaMenuStage.UnlockStageProgressWithoutLoading(true);
                    CompleteStageInternal(metaMenuStage.stageID, true);
                    Managers.Save.SaveProgressData();
                    // Once a Map or Perks stage is chosen it is kept; otherwise the latest
                    // completed stage becomes the choice.
                    if (stageToLoad == null || (stageToLoad.Type != StageType.Map && stageToLoad.Type != StageType.Perks))
                    {
                        stageToLoad = metaMenuStage;
                    }

                    metaMenuStage = stageList.GetNextStage(completedStageIDs);
                }
            }
            
            Dev.Log("MetaMenuAggregate","Selected stage to load:",stageToLoad.stageID);
            return stageToLoad;
        }

        /// <summary>
        /// Returns the next uncompleted stage and reports whether it starts a mission brief; a null
        /// stage reports false.
        /// </summary>
        LoadableStage GetNextStage(out bool _missionStart)
        {
            _missionStart = false;
            LoadableStage _nextStage = stageList.GetNextStage(completedStageIDs);
            if((_nextStage?.MissionBriefStart).HasTrueValue())
            {
                _missionStart = true;
            }
            return _nextStage;
        }

        public void ReloadCurrentStage()
        {
            Dev.Log("StageManager", "ReloadCurrentStage");
            LoadStage(currentStage, SceneSwitchMode.ForceSwitch);
        }

        /// <summary>
        /// Refuses a null stage. For a title card whose following stage is Gameplay or Dialog, it
        /// loads that stage's scene and contents without activating them. The title card's own
        /// scene switch is then skipped, so the card shows in the next stage's scene. Otherwise the
        /// scene switch follows SceneSwitchMode, the contents are loaded and activated, and the
        /// screen fades in.
        /// </summary>
        IEnumerator LoadStageRoutine(SceneSwitchMode _overrideSceneSwitch = SceneSwitchMode.Default)
        {
            if (currentStage == null)
                throw new NullReferenceException("LoadStageRoutine cannot run when StageManager.currentStage is null");

            loadingStage = true;

            bool performAdditiveSceneLoad = false;

            delayedStage = null;

            if (currentStage.Type == StageType.TitleCard)
            {
                // delayedStage is reset first, so a title card followed by any other stage type
                // leaves nothing pending.
                delayedStage = stageList.GetStageAfter(currentStage);

                if (delayedStage.Type == StageType.Gameplay || delayedStage.Type == StageType.Dialog)
                {
                    yield return StartCoroutine(LoadSceneRoutine(delayedStage.SceneName, false));
                    delayedStage.LoadStageContents(false);
                    performAdditiveSceneLoad = true;
                }
                else
                {
                    delayedStage = null;
                }
            }

            if (!performAdditiveSceneLoad)
            {
                if (_overrideSceneSwitch == SceneSwitchMode.ForceSwitch ||
                    (SceneManager.GetActiveScene().name != currentStage.SceneName &&
                     _overrideSceneSwitch == SceneSwitchMode.Default) ||
                    currentStage.Type == StageType.Scene)
                {
                    yield return StartCoroutine(
                        LoadSceneRoutine(currentStage.SceneName, performAdditiveSceneLoad));
                }
            }

            currentStage.LoadStageContents(true);
            if (currentStage.Type != StageType.Generated)
            {
                // The fade waits one frame after the contents load; Generated stages skip the fade
                // entirely.
                yield return null;
                Managers.Fade.FadeIn();
            }

            // Saved with progress, so ContinueGame can return to an unfinished meta-menu stage
            // after a restart.
            if (currentStage.stageID != null && currentStage.Type.IsMetaMenuStage())
            {
                incompleteMetaMenuStage = true;
            }
            
            loadingStage = false;
        }

        /// <summary>
        /// Second half of the title-card path: the contents were loaded earlier by
        /// LoadStageRoutine, so this only activates them and fades in.
        /// </summary>
        IEnumerator ActivateDelayedStageRoutine()
        {
            loadingStage = true;
            delayedStage = null;

            currentStage.ActivateStage();
            if (currentStage.Type != StageType.Generated)
            {
                yield return null;
                Managers.Fade.FadeIn();
            }
            
            loadingStage = false;
        }

        #endregion

        #region Stage Completion

        /// <summary>
        /// Gameplay, Generated or no stage is skipped by completing the level through the turn
        /// manager after a speech message; other stage types complete directly.
        /// </summary>
        public void SkipLevelButtonPressed()
        {
            Dev.Log("StageManager","skip button pressed");
            if (currentStage == null || currentStage.Type == StageType.Gameplay || currentStage.Type == StageType.Generated)
            {
                Managers.Speech.HandleMessage(GameSpeechManager.speechProgressedMessage);
                Managers.Turn.CompleteLevel(true);
            }
            else
            {
                CompleteStage();
            }
        }

        /// <summary>
        /// Only a Gameplay stage in the anxiety-dream list can be skipped. Its progress is unlocked
        /// first, then it is completed without achievements and the next stage loads.
        /// </summary>
        public void SkipDreamButtonPressed()
        {
            if (InAnxietyDream && currentStage.Type == StageType.Gameplay)
            {
                currentStage.UnlockStageProgressWithoutLoading(false);
                CompleteGameplayStage(false);
            }
            else
            {
                Dev.LogError("StageManager", "Tried to skip Anxiety Dream, but stage doesn not match:", currentStage?.stageID,"type:",currentStage?.Type);
            }
        }

        /// <summary>
        /// Dispatches on the current stage's type. Gameplay and Generated go through the level
        /// check. Perks is completed without loading the next stage. Map saves map data before
        /// completing. Every other type completes and advances.
        /// </summary>
        public void CompleteStage()
        {
            Dev.Log("ChapterLines", "CompleteStage called during", currentStage.stageID);

            if (currentStage.Type == StageType.Gameplay || currentStage.Type == StageType.Generated)
            {
                CompleteGameplayStage();
            }
            else if (currentStage.Type == StageType.Perks)
            {
                CompleteStageOfTypeWithoutLoadingNext(StageType.Perks);
            }
            else if (currentStage.Type == StageType.Map)
            {
                Managers.Save.SaveMapData();
                CompleteStageOfType(currentStage.Type);
            }
            else if (currentStage != null)
            {
                CompleteStageOfType(currentStage.Type);
            }
            else
            {
                Debug.LogError("Not sure what type current stage is");
            }
        }

        #endregion

        #region Loading MetaMenu Without Stage Changes

        /// <summary>
        /// A single flashback level, which leaves the level manager in FlashbackLevel return mode.
        /// </summary>
        public void LoadFlashbackLevel(LevelFile _level)
        {
            StartCoroutine(LoadFlashbackLevelRoutine(_level, true));
        }

        /// <summary>
        /// Starts a flashback at the first replayable level of the folder, in FlashbackMission
        /// return mode.
        /// </summary>
        public void LoadFlashbackMission(LevelFile _directory)
        {
            LevelFile firstLevel = _directory.GetFirstReplayableLevelInFolder();
            StartCoroutine(LoadFlashbackLevelRoutine(firstLevel, false));
        }

        /// <summary>
        /// Wraps the level in a temporary stage and sets the return mode only after the stage
        /// coroutine has finished.
        /// </summary>
        IEnumerator LoadFlashbackLevelRoutine(LevelFile _level, bool _singleLevel)
        {
            LoadableStage levelstage = LoadableStage.CreateTemporaryLevelStage(_level);
            yield return LoadStage(levelstage, SceneSwitchMode.ForceSwitch);

            Managers.Level.returnMode =
                _singleLevel ? LevelManager.ReturnMode.FlashbackLevel : LevelManager.ReturnMode.FlashbackMission;
        }

        public void LoadLevelEditor()
        {
            StartCoroutine(LoadLevelEditorRoutine());
        }

        public void EnterPlayModeFromLevelEditor(LevelFile levelFile)
        {
            StartCoroutine(EnterPlayModeFromLevelEditorRoutine(levelFile));
        }

        /// <summary>
        /// Loads the background scene chosen from the level manager's current mission data, opens
        /// the selected level in the editor and fades in. It then clears currentStage so the
        /// editing session is not saved as a campaign stage.
        /// </summary>
        IEnumerator LoadLevelEditorRoutine()
        {
            LevelFile _level = Managers.LevelEditor.SelectLevelToLoad();
            string backgroundScene = Managers.Stage.gameplaySceneList[Managers.Level.missionData.backgroundScene].SceneName;
            yield return StartCoroutine(LoadSceneRoutine(backgroundScene));
            Managers.Level.LoadLevelForEditor(_level);
            Managers.LevelEditor.StartLevelEditor();
            yield return null;
            yield return Managers.Fade.FadeIn(0.1f);
            currentStage = null;
        }

        /// <summary>
        /// In developer mode, an official level other than the current one resets campaign progress
        /// to that level's stage. It then reapplies unlock data from the earlier level files in
        /// order, stopping at the edited file. The level plays with Campaign return mode in that
        /// case and LevelEditor mode otherwise. currentStage is cleared at the end unless the
        /// campaign continues.
        /// </summary>
        IEnumerator EnterPlayModeFromLevelEditorRoutine(LevelFile level)
        {
            bool _continueCampaignFromLevel = level.IsOfficial() && Managers.Debug.DeveloperMode();

            if (_continueCampaignFromLevel && level != Managers.Progress.CurrentLevel)
            {
                //We are testing a level that was taken from the campaign in developer mode.
                //Load stage from that level, match campaign progress, and test normally.
                LoadableStage stageToLoad = stageList.FindStageByLevel(level);

                // With no matching stage, progress is not reset, but the unlock data below is
                // still applied on top of the existing progress.
                if (stageToLoad != null)
                {
                    Managers.Save.DeleteAllTurnStates();
                    Managers.Progress.CurrentLevel = LevelFile.none;
                    Managers.Save.SaveProgressData();
                    ResetProgressToStage(stageToLoad);
                    currentStage = stageToLoad;
                }

                LevelFile[] levelFiles = LevelFile.GetLevelFiles(level);
                if (levelFiles != null && levelFiles.Length != 0)
                {
                    for (int i = 0; i < levelFiles.Length; i++)
                    {
                        if (levelFiles[i] == level)
                        {
                            //We have hit the level file we are editing, stop loading.
                            break;
                        }

                        Managers.Save.LoadAndApplyUnlockDataFromLevelFile(levelFiles[i]);
                    }
                }

                Managers.Save.SaveProgressData();
            }

            // Mission data is loaded from the level first because its background scene index
            // chooses which scene to open.
            Managers.Level.missionData = Managers.Save.LoadMissionData(level);
            string backgroundScene = Managers.Stage.gameplaySceneList[Managers.Level.missionData.backgroundScene].SceneName;
            yield return StartCoroutine(LoadSceneRoutine(backgroundScene));

            if (_continueCampaignFromLevel)
            {
                Managers.Level.LoadLevel(level, LevelManager.ReturnMode.Campaign);
            }
            else
            {
                Managers.Level.LoadLevel(level, LevelManager.ReturnMode.LevelEditor);
            }

            Managers.Level.PlayCurrentLevel();
            yield return null;
            yield return Managers.Fade.FadeIn(0.1f);

            if (!_continueCampaignFromLevel)
            {
                currentStage = null;
            }
        }

        public void LoadMissionWithoutStage(LevelFile _missionDir)
        {
            StartCoroutine(LoadMissionWithoutStageRoutine(_missionDir));
        }

        /// <summary>
        /// Sets a temporary stage because LoadStageRoutine rejects null, and calls that routine
        /// directly instead of LoadStage. As a result, no progress is saved, temporary perks stay,
        /// and delayed-stage handling is bypassed. The stage is cleared once loading ends.
        /// </summary>
        IEnumerator LoadMissionWithoutStageRoutine(LevelFile _level)
        {
            LoadableStage generatedStage = LoadableStage.CreateTemporaryMissionStage(_level);
            currentStage = generatedStage;
            yield return StartCoroutine(LoadStageRoutine());

            currentStage = null; //Once loaded, clear the stage value, we are no longer in a campaign.
        }

        /// <summary>
        /// Records the requested menu mode before requesting the main menu scene.
        /// </summary>
        public void LoadMainMenuScene(MenuMode _menuMode = MenuMode.main)
        {
            mainMenuLaunchMode = _menuMode;
            SceneManager.LoadScene(mainMenuScene.SceneName);
        }

        /// <summary>
        /// Clears the stage before the routine starts, so a save during the scene load records no
        /// stage.
        /// </summary>
        public void LoadMetaMenuWithoutStage(MetaMenuScene _metaScene)
        {
            currentStage = null;
            StartCoroutine(LoadMetaMenuWithoutStageRoutine(_metaScene));
        }

        /// <summary>
        /// LoadSceneRoutine gives this scene two frames before LaunchScene is called; music and
        /// fade start after the scene is launched.
        /// </summary>
        IEnumerator LoadMetaMenuWithoutStageRoutine(MetaMenuScene _metaScene)
        {
            yield return StartCoroutine(LoadSceneRoutine(metaMenuScene.SceneName));
            Managers.MetaMenu.LaunchScene(_metaScene);
            Managers.Music.StartMusicForScene(false, null, 1f);
            Managers.Fade.FadeIn();
            currentStage = null;
        }

        #endregion

        #region Workshop

        public void LoadWorkshopLevel(LevelFile _level)
        {
            StartCoroutine(LoadWorkshopLevelRoutine(_level));
        }

        /// <summary>
        /// The return mode is set only after the stageless mission load finishes.
        /// </summary>
        IEnumerator LoadWorkshopLevelRoutine(LevelFile _level)
        {
            yield return StartCoroutine(LoadMissionWithoutStageRoutine(_level));
            Managers.Level.returnMode = LevelManager.ReturnMode.Workshop;
        }

        #endregion

        #region Save and Load

        /// <summary>
        /// Ignores the saved current stage and picks one that fits the open scene type. The open
        /// scene is reused (NoSwitch) except when starting from Bootstrap. Gameplay, Dialog and Map
        /// rewrite the completed set to match the chosen stage. If no stage is found outside the
        /// main menu it throws; Scene and ChapterScreen choose none, so they reach that throw.
        /// </summary>
        void InitializeInDeveloperMode()
        {
            Dev.LogWarning("StageManager",
                           "Stage Manager running in-editor initialization, ignoring progress data.");

            currentStage = null;
            var overrideSceneSwitch = SceneSwitchMode.NoSwitch;
            
            switch (loadedStageType)
            {
                case StageType.Bootstrap:
                {
                    overrideSceneSwitch = SceneSwitchMode.Default;

                    //testing previous session data first.
                    if (Managers.Save.PreviousSessionExists())
                    {
                        LevelFile previousLevel = Managers.Save.GetPreviousSessionLevel();
                        currentStage = stageList.FindStageByLevel(previousLevel);

                        if (currentStage == null)
                        {
                            StartCoroutine(LoadMissionWithoutStageRoutine(previousLevel));
                            return;
                        }
                    }

                    if (currentStage == null)
                    {
                        currentStage = stageList.GetNextStage(completedStageIDs);
                    }

                    break;
                }

                case StageType.Perks:
                {
                    Dev.Log("StageManager",
                                     "Stage Manager trying to load latest Perk stage into current scene.");

                    // Next uncompleted Perks stage, loaded into the open scene.
                    currentStage = stageList.GetNextStage(completedStageIDs, StageType.Perks);
                    break;
                }

                case StageType.Gameplay:
                {
                    Dev.Log("StageManager",
                        "Stage Manager trying to load latest Gameplay stage into current scene.");

                    // Resumes the previous session's level. If no stage uses it, the level is
                    // played directly in LevelEditor return mode and no stage is loaded.
                    if (Managers.Save.PreviousSessionExists())
                    {
                        LevelFile previousLevel = Managers.Save.GetPreviousSessionLevel();
                        currentStage = stageList.FindStageByLevel(previousLevel);
                        Dev.Log("StageManager", "Found gameplay stage:", currentStage);

                        if (currentStage == null)
                        {
                            Dev.Log("StageManager", "Loading level without stage:", previousLevel);
                            Managers.Level.LoadLevel(previousLevel, LevelManager.ReturnMode.LevelEditor);
                            Managers.Level.PlayCurrentLevel();
                            Managers.Fade.FadeIn();
                            return;
                        }

                        OverrideStageCompletion(currentStage);
                    }
                    
                    if (currentStage == null)
                    {
                            Dev.Log("StageManager", "No in-progress gameplay stage found, loading next gameplay stage");

                        currentStage = stageList.GetNextStage(completedStageIDs, StageType.Gameplay);
                    }

                    break;
                }

                case StageType.Dialog:
                {
                    Dev.Log("StageManager",
                                     "Stage Manager trying to Dialog stage based on last dialog file.");

                    // The dialog stage is found from the last dialog file the conversation manager
                    // played.
                    string lastConversationFile = Managers.Conversation.lastDialogFile;

                    currentStage = stageList.FindStageByDialogFile(StageType.Dialog, lastConversationFile);
                    Dev.Log("StageManager", "Found stage:", currentStage);
                    
                    if (currentStage == null)
                    {
                        if (!String.IsNullOrEmpty(lastConversationFile))
                            Dev.Log("StageManager", "Cannot load non-stage dialog files outside Unity Editor");
                    }
                    else
                    {
                        OverrideStageCompletion(currentStage);
                    }

                    if (currentStage == null)
                    {
                            Dev.Log("StageManager", "No in-progress dialog stage found, loading next dialog stage");

                        currentStage = stageList.GetNextStage(completedStageIDs, StageType.Dialog);
                    }

                    break;
                }

                case StageType.Map:
                {
                    // Map mode is switched on before the stage lookup, so it is set even when no
                    // map stage matches.
                    Mode.ChangeToMap();
                    Dev.Log("StageManager",
                                     "Stage Manager trying to Map stage based on current scene.");

                    string activeScene = SceneManager.GetActiveScene().name;

                    // Map stages are matched by the active scene's name; a miss is logged and the
                    // final null check then throws.
                    currentStage = stageList.FindStageByScene(StageType.Map, activeScene);

                    if (currentStage == null)
                    {
                        Dev.LogError("Couldn't find map stge with name", activeScene);
                        break;
                    }
                    
                    OverrideStageCompletion(currentStage);
                    break;
                }

                case StageType.TitleCard:
                {
                    Dev.Log("StageManager",
                                     "Stage Manager trying to load latest Title Card stage into current scene.");

                    currentStage = stageList.GetNextStage(completedStageIDs, StageType.TitleCard);

                    break;
                }

                case StageType.MainMenu:
                {
                    currentStage = null;
                    break;
                }

                case StageType.Scene:
                case StageType.ChapterScreen:
                    break;
                default:
                    throw new NotImplementedException("StageManager Editor init not implemented for stage type: " +
                                                      loadedStageType);
            }

            // Temporary: Force stage to be loaded on bootstrap
            if (currentStage == null)
            {
                 if (loadedStageType != StageType.MainMenu)
                    throw new NullReferenceException("Stage Manager couldn't find any stage to load!");
            }
            else
            {
                LoadStage(currentStage, overrideSceneSwitch);
            }
        }

        /// <summary>
        /// Developer-mode only. It clears the completed set and completes, without achievements,
        /// every stage that comes before the given one in stageOrder. Example: order A, B, C with
        /// target C leaves {A, B} completed. A target missing from the order completes every stage.
        /// </summary>
        void OverrideStageCompletion(LoadableStage _newCurrentStage)
        {
            if (!Managers.Debug.DeveloperMode())
            {
                Dev.LogError("StageManager", "StageManager.OverrideStageCompletion should ONLY be called in developer mode.  This function overwrites campaign progress and can destroy save data.");
                return;
            }
            
            Dev.Log("StageManager", "Overriding progress to match loaded stage:", _newCurrentStage);

            completedStageIDs.Clear();
            foreach (LoadableStage stage in stageList.stageOrder)
            {
                if (stage == _newCurrentStage)
                    return; //End once we hit the last stage
                CompleteStageInternal(stage.stageID, false);
            }
        }

        /// <summary>
        /// Replay resets only resettable progress, while any other call wipes permanent progress
        /// too. A replay with a valid mission checkpoint restores from it. Otherwise the completed
        /// set is rebuilt: stages before the target are unlocked and completed, the target is left
        /// open unless it is a Perks stage, and later stages stay open. Progress is saved at the
        /// end in every case.
        /// </summary>
        public void ResetProgressToStage(LoadableStage _progressStage, bool _ignoreSavedPerkProgress = false, bool _forMissionReplay = false)
        {
            Dev.Log("StageBootstrapProgress","Resetting Progress to stage: " + _progressStage.stageID);

            if (_forMissionReplay)
            {
                //Do not reset the confidence goals, preserves message history while replaying the mission.
                Managers.Save.ResetProgressData();
            }
            else
            {
                Dev.LogWarning("StageManager","ResetProgressToStage called NOT for mission replay, overwriting all save data");
                //Reset the save file completely, clearing things like confidence goal data
                Managers.Save.ResetPermanentProgressData();
            }

            bool loadedFromMissionCheckpoint = false;
            if (_forMissionReplay && Managers.Save.StageHasMissionCheckpointFile(_progressStage.stageID))
            {
                loadedFromMissionCheckpoint = Managers.Save.OverwriteDataFromMissionCheckpoint(_progressStage.stageID);
                if (loadedFromMissionCheckpoint)
                {
                    //We replaced the perk data from the mission checkpoint, unlock any map perks.
                    foreach (LoadableStage _stage in stageList.stageOrder)
                    {
                        // After the checkpoint replaces the data, every Map stage that
                        // IsStageCompleted reports is unlocked again.
                        if (_stage.Type == StageType.Map && Managers.Stage.IsStageCompleted(_stage))
                        {
                            _stage.UnlockStageProgressWithoutLoading(_ignoreSavedPerkProgress);
                        }
                    }
                }
            }
            
            if (!loadedFromMissionCheckpoint)
            {
                bool hasLoadedTarget = false;
                completedStageIDs.Clear();

                foreach (LoadableStage _stage in stageList.stageOrder)
                {
                    LoadableStage _compareStage = _stage;
                    // For a replay, a mission-brief stage stands in for its Gameplay stage.
                    // Example: order Brief, G1 with target G1 makes Brief count as the target, so
                    // both stay uncompleted and the replay starts at the brief.
                    if (_forMissionReplay && _stage.MissionBriefStart)
                    {
                        LoadableStage fullMissionStage = stageList.GetStageOfTypeStartingAt(StageType.Gameplay, _stage.stageID);
                        if (fullMissionStage != null)
                        {
                            _compareStage = fullMissionStage;
                        }
                    }
                    
                    if (_compareStage == _progressStage)
                    {
                        //Do not load the specified stage itself, but do unlock its perks unless it is a perk stage.
                        hasLoadedTarget = true;
                        if (_stage.Type == StageType.Perks)
                        {
                            _stage.UnlockStageProgressWithoutLoading(_ignoreSavedPerkProgress);
                            CompleteStageInternal(_stage.stageID, false);
                        }
                        else
                        {
                            Dev.Log("StageBootstrapProgress","Unlocked progress for all stages prior to: " + _progressStage.stageID + ".");
                            completedStageIDs.Remove(_stage.stageID);
                        }
                    }
                    else if (hasLoadedTarget)
                    {
                        completedStageIDs.Remove(_stage.stageID);
                    }
                    else
                    {
                        _stage.UnlockStageProgressWithoutLoading(_ignoreSavedPerkProgress);
                        CompleteStageInternal(_stage.stageID, false);
                    }
                }
            }
            
            Managers.Save.SaveProgressData();
        }

        /// <summary>
        /// Outside developer mode this only logs an error and still starts the routine.
        /// </summary>
        public void LoadDialogFile(TextAsset _dialogFile)
        {
            if (!Managers.Debug.DeveloperMode())
            {
                Dev.LogError("StageManager",
                    "StageManager.LoadDialogFile should only be called in developer mode, this does NOT load the scene for the dialog file");
            }
            
            StartCoroutine(LoadDialogFileRoutine(_dialogFile));
        }

        /// <summary>
        /// Reopens the open scene if it is a Dialog scene, otherwise the first Dialog stage's
        /// scene, then starts the given dialog file and switches to dialogue mode.
        /// </summary>
        IEnumerator LoadDialogFileRoutine(TextAsset _dialogFile)
        {
            if (loadedStageType != StageType.Dialog)
            {
                LoadableStage DialogStage = stageList.GetFirstStageOfType(StageType.Dialog); //Get a Dialog-type stage to set the scene up
                yield return StartCoroutine(LoadSceneRoutine(DialogStage.SceneName));
            }
            else
            {
                yield return StartCoroutine(LoadSceneRoutine(SceneManager.GetActiveScene().name));
            }

            Managers.Conversation.StartDialogStage(_dialogFile);
            Mode.ChangeToDialogue();
            currentStage = null; //Clear the stage so this cannot accidentally litter save data
        }

        /// <summary>
        /// Writes the current stage ID only when a stage is set. Completed IDs are written as
        /// repeated "completedStage" list entries, and only when the set is not empty.
        /// </summary>
        public void SaveData(IDataBlockRecorder _writer)
        {
            if (currentStage != null)
            {
                _writer.WriteData("currentStage", currentStage.stageID);
            }

            _writer.WriteData("incompleteMetaMenuStage", incompleteMetaMenuStage);

            if (completedStageIDs.Count > 0)
            {
                _writer.WriteComment("Complete Stages");
                foreach(string stageID in completedStageIDs)
                {
                    _writer.WriteListData("completedStage", stageID);
                }
            }
        }

        /// <summary>
        /// Keeps currentStage while a load routine is running; otherwise replaces it from the saved
        /// ID, where an unknown ID leaves it null with a warning. The completed set is always
        /// replaced, and a missing list leaves it empty.
        /// </summary>
        public void LoadData(DataBlock _data)
        {
            if (!loadingStage)
            {
                currentStage = null;
                if (_data.ContainsKey("currentStage"))
                {
                    currentStage = stageList.GetStageByID(_data.GetValueOrDefault("currentStage", ""));
                    if (currentStage == null)
                    {
                        Dev.LogWarning("SaveSystem","StageManager loaded currentStage doesn't exist");
                    }
                }
            }

            incompleteMetaMenuStage = _data.GetBoolValueOrDefault("incompleteMetaMenuStage", false);

            completedStageIDs.Clear();
            if (_data.ContainsKey("completedStage"))
            {
                Wizards.SaveSystem.DataList list = _data.FindList("completedStage");
                foreach (string _stageID in list)
                {
                    completedStageIDs.Add(_stageID);
                }
            }
        }

        /// <summary>
        /// Releases InitializeRoutine, which waits on hasBeenLoaded.
        /// </summary>
        public void FinishLoadingData()
        {
            SetLoaded();
        }

        #endregion

        #region Completion Functions

        /// <summary>
        /// Unknown IDs are logged and not recorded. The achievement is set only when asked and the
        /// stage names one. Adding an ID twice has no effect because the set is a HashSet.
        /// </summary>
        void CompleteStageInternal(string _stageID, bool _unlockAchievements)
        {
            LoadableStage _stage = stageList.GetStageByID(_stageID);
            if (_stage != null)
            {
                if (_unlockAchievements && !string.IsNullOrEmpty(_stage.CompletionAchievement))
                {
                    Managers.Steam.SetAchievement(_stage.CompletionAchievement);
                }
                
                completedStageIDs.Add(_stageID);
            }
            else
            {
                Dev.LogError("Tried to complete non-existant stage:", _stageID);
            }
        }

        /// <summary>
        /// Records completion only when the current stage matches the finished level as a gameplay
        /// or generated level. The next stage is loaded in every case, including on a mismatch or
        /// with no stage.
        /// </summary>
        public void CompleteGameplayStage(bool _unlockAchievements = true)
        {
            Dev.Log("StageManager", "Completed Level:", Managers.Level.currentFile);
            
            if (currentStage == null)
            {
                Dev.LogError("StageManager", "Tried to complete level, but currentStage is null");
            }
            else if (currentStage.MatchesGameplayLevel(Managers.Level.currentFile) || currentStage.MatchesGeneratedLevel(Managers.Level.currentFile))
            {
                CompleteStageInternal(currentStage.stageID, _unlockAchievements);
            }
            else
            {
                Dev.LogError("StageManager", "Completed level:", Managers.Level.currentFile, "doesn't match current stage:",
                    currentStage);
            }

            LoadNextStage();
        }

        public void CompleteStageOfTypeWithoutLoadingNext(StageType _type)
        {
            // For TitleCard the current stage's type is not compared with the requested type.
            if (_type == StageType.TitleCard || (currentStage != null && currentStage.Type == _type))
            {
                CompleteStageInternal(currentStage.stageID, true);
            }
            else
            {
                Dev.LogError("StageManager", "CompleteStageOfType mismatch, current:", currentStage, "expected:", _type);
            }
        }

        public void CompleteStageOfType(StageType _type)
        {
            Dev.Log("StageManager", "CompleteStageOfType:", _type);
            CompleteStageOfTypeWithoutLoadingNext(_type);
            LoadNextStage();
        }

        public bool IsStageCompleted(LoadableStage _stage)
        {
            return completedStageIDs.Contains(_stage.stageID);
        }

        public bool IsStageCompleted(string _stageID)
        {
            return completedStageIDs.Contains(_stageID);
        }

        public bool NextStageIsMetaMenuStage()
        {
            // Also treats every stage from the last LoadStage as done, so stages already loaded in
            // a meta-menu run are looked past.
            LoadableStage nextStage = stageList.GetNextStage(completedStageIDs.Union(loadedStages.Select(_stage => _stage.stageID)));
            return nextStage != null && nextStage.Type.IsMetaMenuStage();
        }

        #endregion

        #region Stage Loading Helpers

        /// <summary>
        /// Clears all stage progress and the meta-menu flag; nothing is saved here.
        /// </summary>
        public override void ResetProgress()
        {
            completedStageIDs.Clear();
            currentStage = null;
            incompleteMetaMenuStage = false;
        }

        /// <summary>
        /// Always loads in Single mode, replacing open scenes, then waits one frame so the new
        /// scene is in place before callers continue.
        /// </summary>
        IEnumerator LoadSceneRoutine(string _sceneName, bool _additiveTitleCardScene = false)
        {
            SceneManager.LoadScene(_sceneName, LoadSceneMode.Single);
            yield return null;

            if (_sceneName == metaMenuScene.SceneName)
            {
                //The MetaMenu scene has a convention of reporting to ready after loading a single frame of delay.
                yield return null;
            }
        }

        /// <summary>
        /// Called through FinishLoadingData once save data has been applied.
        /// </summary>
        public void SetLoaded()
        {
            hasBeenLoaded = true;
        }

        #endregion
    }
}
