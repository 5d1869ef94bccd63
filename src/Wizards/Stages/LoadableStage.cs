/*
 * Describes one serialized stage of a progression sequence and turns it into running game state
 * through the global Managers. The stageType field decides which of the other fields are read and
 * what stageData means: a level save-data string for Gameplay, character lists for Perks, and map
 * script text for Map and MapCredits. SceneName and GetScene resolve which scene hosts the stage.
 * LoadStageContents then dispatches on type to load or start the content, and afterwards runs
 * shared music and campaign-completion steps. When LoadStageContents runs with _activateStage
 * false, ActivateStage must be called later. UnlockStageProgressWithoutLoading applies a stage's
 * unlocks and saves without showing anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wizards.UI;
using Wizards.SaveSystem;
using Wizards.People;
using Wizards.LevelBuilding;
using Wizards.Perks;

namespace Wizards.Stages
{
    /// <summary>
    /// Unity serializes the private SerializeField members, so most values come from the inspector
    /// and only the factory methods below set them in code.
    /// </summary>
    [Serializable]
    public class LoadableStage 
    {
        /// <summary>
        /// Equality, perk point grants, perk and map progress lookups, and generated-mission
        /// matching are all keyed on this ID. A null ID marks a temporary stage, which
        /// LoadStageContents loads in Quick return mode instead of Campaign.
        /// </summary>
        public string stageID;
        public string displayName;
        [SerializeField] private StageType stageType;
        [SerializeField] private SceneReference scene;

        /// <summary>
        /// Meaning depends on stageType. Gameplay parses it with LevelFile.FromSaveDataString,
        /// Perks splits it at '|' into two character lists, and Map and MapCredits pass it to
        /// CreateMapScript.
        /// </summary>
        [SerializeField] private string stageData;

        [SerializeField] private TextAsset stageDialogFile;

        [SerializeField] private GameObject titleCardPrefab;

        /// <summary>
        /// Read for Generated stages, which use it for the background scene, for generation when no
        /// existing level is found, and for matching by recipe name.
        /// </summary>
        [SerializeField] private MissionRecipe stageRecipe;

        [SerializeField] private Wizards.SaveSystem.UnlockableMission stageMissionUnlock;
        /// <summary>
        /// Every entry is unlocked by ChatUnlock stages; a null list is logged rather than treated
        /// as empty.
        /// </summary>
        [SerializeField] private List<Wizards.SaveSystem.UnlockableChat> stageChatUnlock;

        /// <summary>
        /// Both music fields are passed to StartMusicForScene for every stage type except Gameplay
        /// and Generated.
        /// </summary>
        [SerializeField] bool dontInterruptMusic;
        [SerializeField] AudioClip musicTrack;

        [SerializeField] private AbilityPerk perkUnlock;

        /// <summary>
        /// When true, loading the stage marks the campaign complete, but only the first time (see
        /// the end of LoadStageContents).
        /// </summary>
        [SerializeField]
        bool endOfCampaign = false;

        /// <summary>
        /// An empty or whitespace-only flag means ShouldSkipStage never skips; otherwise it is
        /// compared with requiredFlagValue.
        /// </summary>
        [SerializeField]
        string requiresFlag;

        [SerializeField]
        bool requiredFlagValue;

        [SerializeField]
        bool missionBriefStart;

        [SerializeField]
        bool missionDebriefEnd;

        [SerializeField]
        string completionAchievement;


        /// <summary>
        /// Builds an unnamed Gameplay stage around an arbitrary level. Because stageID is null it
        /// loads with ReturnMode.Quick, and Equals treats any two such stages as equal.
        /// </summary>
        public static LoadableStage CreateTemporaryMissionStage(LevelFile _level)
        {
            LoadableStage stage = new LoadableStage()
            {
                stageID = null,
                stageType = StageType.Gameplay,
                stageData = _level.GetSaveDataString()
            };
            // Resolved at once through GetScene, which loads the level's mission data to pick its
            // background scene, so Managers.Save and Managers.Stage must already exist.
            stage.scene = stage.GetScene();

            return stage;
        }

        /// <summary>
        /// With flashback set, LoadStageContents loads exactly this level in FlashbackSingle mode
        /// instead of redirecting to the first level, the saved session or current progress.
        /// </summary>
        public static LoadableStage CreateTemporaryLevelStage(LevelFile _level)
        {
            LoadableStage stage = CreateTemporaryMissionStage(_level);
            stage.flashback = true;
            return stage;
        }

        /// <summary>
        /// Only the level source and scene are copied, so the copy has no ID, unlocks, music, flag
        /// requirement or campaign-end marker; the new instance's flashback property keeps its
        /// default of false.
        /// </summary>
        public static LoadableStage CreateCopyForFlashback(LoadableStage _original)
        {
            LoadableStage stage = new LoadableStage();
            if (_original.stageType == StageType.Gameplay)
            {
                stage.stageType = StageType.Gameplay;
                stage.stageData = _original.stageData;
                stage.scene = _original.scene;
            }
            else if (_original.stageType == StageType.Generated)
            {
                stage.stageType = StageType.Generated;
                stage.stageRecipe = _original.stageRecipe;
                stage.scene = _original.scene;
            }
            else
            {
                // Only Gameplay and Generated stages carry playable content that can be copied, so
                // any other type is rejected.
                throw new Exception("Cannot create Flashback copy of stage:" + _original.DebugString());
            }


            return stage;
        }

        /// <summary>
        /// Label for editor lists, falling back from displayName to stageID to a fixed placeholder
        /// when both are null or empty.
        /// </summary>
        public string EditorName
        {
            get
            {
                if (!string.IsNullOrEmpty(displayName))
                    return displayName;
                if (!string.IsNullOrEmpty(stageID))
                    return stageID;
                return "<NONE>";
            }
        }

        public StageType Type => stageType;
        /// <summary>
        /// Prefers the serialized scene and re-resolves through GetScene only when that has no
        /// name. Stage types that GetScene does not map give null.
        /// </summary>
        public string SceneName
        {
            get 
            {
                if (string.IsNullOrEmpty(scene.SceneName))
                {
                    var sceneRef = GetScene();
                    if (sceneRef != null)
                        return sceneRef.SceneName;
                    return null;
                }
                else
                {
                    return scene.SceneName; 
                }
            }
        }

        public SceneReference SceneReference => scene;

        public string StageData => stageData;
        /// <summary>
        /// Set only by CreateTemporaryLevelStage; serialized stages always load with it false.
        /// </summary>
        public bool flashback { get; private set; } = false;
        public TextAsset StageDialogFile => stageDialogFile;
        public GameObject TitleCardPrefab => titleCardPrefab;
        public MissionRecipe StageRecipe => stageRecipe;
        public UnlockableMission StageMissionUnlock => stageMissionUnlock;
        public IEnumerable<UnlockableChat> StageChatUnlock => stageChatUnlock;
        public bool DontInterruptMusic => dontInterruptMusic;
        public bool MusicTrack => musicTrack != null;
        public AbilityPerk PerkUnlock => perkUnlock;
        public bool EndOfCampaign => endOfCampaign;
        public string RequiresFlag => requiresFlag;
        public bool RequiredFlagValue => requiredFlagValue;
        public bool MissionBriefStart => missionBriefStart;
        public bool MissionDebriefEnd => missionDebriefEnd;
        public string CompletionAchievement => completionAchievement;

        /// <summary>
        /// Always false, so in Gameplay loading the session-resume decision rests only on the
        /// session pointer and ShouldLoadPreviousTurnState.
        /// </summary>
        public bool IgnorePreviousSession => false;

        public void ClearStageSavedData()
        {
            Dev.LogError("LoadableStage", "ClearStageSavedData only available in Unity Editor");
        }

        /// <summary>
        /// Skips when the flag's current state differs from the required one. For example, with
        /// requiredFlagValue true and the flag unset, true != false returns true and the stage is
        /// skipped.
        /// </summary>
        public bool ShouldSkipStage()
        {
            if (string.IsNullOrWhiteSpace(requiresFlag))
                return false;

            bool currentValue = Managers.Conversation.ProgressFlagSet(requiresFlag);

            Dev.Log("LoadableStage", "Requires Dialog Flag:", requiresFlag, "with value:", requiredFlagValue, "found value:", Managers.Conversation.ProgressFlagSet(requiresFlag));


            return requiredFlagValue != currentValue;
        }



        /// <summary>
        /// Maps each type to its hosting scene. Gameplay uses the mission's backgroundScene as a
        /// key into gameplaySceneList, Generated uses the recipe's background, and the meta types
        /// share Managers.Stage scenes. Dialog, Scene and MapCredits fall through to null.
        /// </summary>
        private SceneReference GetScene()
        {
            if (stageType == StageType.Gameplay)
            {
                LevelFile file = LevelFile.FromSaveDataString(stageData);
                MissionData mission = Managers.Save.LoadMissionData(file);
                return Managers.Stage.gameplaySceneList[mission.backgroundScene];
            }
            else if (stageType == StageType.Generated)
            {
                return stageRecipe.background;
            }
            else if(stageType == StageType.Perks
                || stageType == StageType.Map
                || stageType == StageType.ChatUnlock
                || stageType == StageType.MissionUnlock)
            {
                return Managers.Stage.metaMenuScene;
            }
            else if(stageType == StageType.TitleCard)
            {
                return Managers.Stage.defaultTitleCardScene;
            }
            else if (stageType == StageType.ChapterScreen)
            {
                return Managers.Stage.defaultChapterScreenScene;
            }
            else if (stageType == StageType.PerkUnlock)
            {
                return Managers.Stage.defaultPerkUnlockScene;
            }
            else if (stageType == StageType.PerkRatings)
            {
                return Managers.Stage.defaultPerkScene;
            }
            return null;
        }


        /// <summary>
        /// Editor-facing text that mirrors GetScene without needing Managers for Gameplay. It
        /// checks the folder and mission file on disk and loads mission data statically. Meta types
        /// return the name of the StageManager field rather than a real scene name, and problems
        /// return red rich-text messages.
        /// </summary>
        public string DefaultSceneName()
        {
            if (stageType == StageType.Gameplay)
            {
                if (stageData == null)
                    return "<color=red>MISSING MISSION FILE</color>";
                LevelFile file = LevelFile.FromSaveDataString(stageData);
                // The folder check comes before the mission file check, so a missing folder
                // reports NO SUCH MISSION and a folder without its file reports MISSING MISSION
                // FILE.
                if (!System.IO.Directory.Exists(file.FullFolderName))
                    return "<color=red>NO SUCH MISSION</color>";
                if(System.IO.File.Exists(file.GetMissionFile()))
                {
                    return SaveManager.LoadMissionDataStatic(file).backgroundScene;
                }
                return "<color=red>MISSING MISSION FILE</color>";
            }
            else if (stageType == StageType.Generated)
            {
                if (stageRecipe != null)
                    return stageRecipe.background.SceneName;
                return "<color=red>MISSING MISSION RECIPE</color>";

            }
            else if (stageType == StageType.Perks
                || stageType == StageType.Map
                || stageType == StageType.MissionUnlock
                || stageType == StageType.ChatUnlock)
            {
                return "StageManager.metaMenuScene";
            }
            else if (stageType == StageType.TitleCard)
            {
                return "StageManager.defaultTitleCardScene";
            }
            else if (stageType == StageType.ChapterScreen)
            {
                return "StageManager.defaultChapterScreenScene";
            }
            else if (stageType == StageType.PerkUnlock)
            {
                return "StageManager.defaultPerkUnlockScene";
            }
            else if (stageType == StageType.PerkRatings)
            {
                return "StageManager.defaultPerkScene";
            }
            return "<color=red>NONE</color>";
        }

        /// <summary>
        /// displayName wins when set; otherwise the name comes from the asset or data tied to the
        /// type, falling back to stageID.
        /// </summary>
        public string GetName()
        {
            if (!(string.IsNullOrEmpty(displayName)))
                return displayName;

            if (stageType == StageType.Gameplay)
                return LevelFile.FromSaveDataString(stageData).folder;
            if (stageType == StageType.Generated)
                return stageRecipe.name;
            if (stageType == StageType.Map || stageType == StageType.Scene)
                return SceneName;
            if (stageType == StageType.Dialog)
                return stageDialogFile.name;
            if (stageType == StageType.TitleCard)
                return titleCardPrefab.name;
            return stageID;
        }

        /// <summary>
        /// Loads the stage's content by type. Gameplay and Dialog honour _activateStage, while the
        /// other types start immediately; the music and campaign-end steps after the dispatch run
        /// for every type.
        /// </summary>
        public void LoadStageContents(bool _activateStage = true)
        {
            if (stageType == StageType.Gameplay)
            {
                LevelFile file = LevelFile.FromSaveDataString(stageData);
                bool fromPreviousSession = false;
                if(!flashback)
                {
                    // For non-flashback loads the level pointer is redirected. It starts at the
                    // folder's first level, then moves to the previous session level if that is in
                    // the same folder and the loaded progress is not outdated. Otherwise it moves
                    // to the current progress level if that shares the folder. For example, if the
                    // session is in another folder and progress sits on a later level of this
                    // folder, that later level loads.
                    file = file.GetFirstLevelInFolder();
                    LevelFile currentSessionPointer = Managers.Save.GetPreviousSessionLevel();
                    if(currentSessionPointer.GetDirectory() == file.GetDirectory()
                        && !Managers.Progress.LoadedOutdatedVersion()
                        )
                    {
                        file = currentSessionPointer;
                        fromPreviousSession = true;
                    }
                    if(!fromPreviousSession)
                    {
                        LevelFile currentProgress = Managers.Progress.CurrentLevel;
                        if(currentProgress.GetDirectory() == file.GetDirectory())
                        {
                            file = currentProgress;
                        }
                    }


                }

                // Gameplay loading needs a LevelManager in the current scene; without one it
                // throws instead of continuing.
                if (Managers.Level != null)
                {
                    if(flashback)
                    {
                        // Flashbacks never resume a session. The player goes to character select
                        // when the level belongs to a campaign stage, is a proving ground or is a
                        // completed dream level; any other level starts directly.
                        Managers.Level.LoadLevel(file, LevelManager.ReturnMode.FlashbackSingle, false);
                        if(Managers.Stage.stageList.FindStageByLevel(file) != null
                            || Managers.Level.missionData.isProvingGrounds 
                            || Managers.ConfidencePoints.IsDreamLevelCompleted(file))
                            Managers.Level.StartCharacterSelect();
                        else
                            Managers.Level.PlayCurrentLevel(false);
                    }
                    else
                    {
                        // A turn state is resumed only when the level came from the session
                        // pointer and the save says the previous turn state should be loaded.
                        bool loadPreviousSession = (fromPreviousSession
                                && (Managers.Save.ShouldLoadPreviousTurnState())
                                && !IgnorePreviousSession);
                        LevelManager.ReturnMode returnMode = stageID == null ? LevelManager.ReturnMode.Quick : LevelManager.ReturnMode.Campaign;
                        Managers.Level.LoadLevel(file, returnMode, loadPreviousSession);

                        if (_activateStage)
                        {
                            if(loadPreviousSession)
                                Managers.Level.PlayFromTurnState();
                            else
                                Managers.Level.PlayCurrentLevel(false);
                        }
                        else
                        {
                            // With delayed activation the level is only prepared behind a title
                            // card, and ActivateStage later plays it from the start. Because of
                            // this a pending session resume cannot be honoured, which is logged.
                            Managers.Level.PrepareLevelBehindTitleCard();
                            if (loadPreviousSession)
                                Dev.LogError("LoadableStage", "Cannot load session for delayed-activation stage");
                        }
                    }
                }
                else
                {
                    throw new NullReferenceException(String.Format("Tried to load level \"{0}\" into scene with no LevelManager", file.ShortName ));
                }

            }
            else if (stageType == StageType.Generated)
            {
                // Generated stages first look for an existing level generated for this stageID,
                // checking the previous session and then current progress by each mission's
                // generatedStageID and the file's existence. If the session does not match, all
                // turn states are deleted.
                LevelFile file = LevelFile.none;
                bool loadPreviousSession = false;
                LevelFile previousSessionFile = Managers.Save.GetPreviousSessionLevel();
                MissionData mission = Managers.Save.LoadMissionData(previousSessionFile);
                if (previousSessionFile != LevelFile.none
                    && mission.generatedStageID == this.stageID
                    && previousSessionFile.Exists())
                {
                    file = previousSessionFile;
                    loadPreviousSession = true;
                }
                else
                {
                    Managers.Save.DeleteAllTurnStates();
                }

                if (!loadPreviousSession)
                {
                    LevelFile currentProgress = Managers.Progress.CurrentLevel;
                    MissionData currentMission = Managers.Save.LoadMissionData(currentProgress);
                    if (currentProgress != LevelFile.none 
                        && currentMission.generatedStageID == this.stageID
                        && currentProgress.Exists())
                    {
                        file = currentProgress;
                    }
                }

                // Any match is loaded in Campaign mode, resuming a turn state only if it came from
                // the session, and the fade-in is triggered here.
                if (file != LevelFile.none)
                {
                    bool resumeSession = loadPreviousSession
                            && (Managers.Save.ShouldLoadPreviousTurnState());
                    LevelManager.ReturnMode returnMode = LevelManager.ReturnMode.Campaign;
                    Managers.Level.LoadLevel(file, returnMode, resumeSession);
                    if (resumeSession)
                        Managers.Level.PlayFromTurnState();
                    else
                        Managers.Level.PlayCurrentLevel(false);
                    Managers.Fade.FadeIn(-1f);
                }
                else
                {

                    // No existing level matches, so a new mission is generated from the recipe
                    // under this stageID while the generator progress menu is shown.
                    Managers.MissionGen.GenerateAndLoadMission(stageRecipe, stageID);
                    Managers.InGameMenu.LaunchInMode(MenuMode.generatorProgress, false);
                }
            }
            else if (stageType == StageType.Perks)
            {
                // Perk points are granted only while the stage is not yet completed, so reloading
                // a finished Perks stage does not grant them twice. The stage is marked complete
                // and progress saved before the perks scene opens.
                if (!Managers.Stage.IsStageCompleted(this))
                    Managers.Perks.AddPerkPointsToCharacters(stageID);
                Managers.Perks.ValidatePerkCounts();
                Managers.Stage.CompleteStageOfTypeWithoutLoadingNext(StageType.Perks);
                Managers.Save.SaveProgressData();

                Managers.MetaMenu.perksLock = true;
                Managers.MetaMenu.LaunchScene(MetaMenu.MetaMenuScene.Perks);
                Managers.Stage.loadedStageType = StageType.Perks;
            }
            else if (stageType == StageType.PerkUnlock)
            {
               // The perk is granted, the stage completed and progress saved before the
               // granted-perk screen is shown.
               Managers.Perks.AcquirePerk(perkUnlock, false);
               Managers.Stage.CompleteStageOfTypeWithoutLoadingNext(StageType.PerkUnlock);
               Managers.Save.SaveProgressData();

               PerkGrantedScreen.Find().AssignPerk(perkUnlock);
               Mode.ChangeToPerkUnlockScreen();
            }
            else if (stageType == StageType.PerkRatings)
            {
                Managers.Stage.loadedStageType = StageType.PerkRatings;
                Managers.InGameMenu.LaunchPerkRatingPanel();
                Managers.InGameMenu.perkRatingsPanel.inPerksScene = true;
                Managers.Fade.FadeIn();
            }
            else if (stageType == StageType.Map)
            {
                if (!Managers.Stage.IsStageCompleted(this))
                {
                    // The first visit unlocks the map panel, saves and sets mapLock; later visits
                    // skip this block.
                    Managers.Progress.mapPanel.unlocked = true;
                    Managers.Save.SaveProgressData();
                    Managers.MetaMenu.mapLock = true;
                }
                // The meta menu map scene is launched before the map is built or loaded.
                Managers.MetaMenu.LaunchScene(MetaMenu.MetaMenuScene.Map);
                if (!Managers.Stage.IsStageCompleted(this))
                {
                    // The map script is built from stageData only on the first visit; a completed
                    // stage reloads existing map data instead.
                    Managers.Map.CreateMapScript(stageData);
                }
                else
                {
                    Managers.Map.LoadDataIfNeeded();
                }
                Managers.Stage.loadedStageType = StageType.Map;
            }
            else if (stageType == StageType.MapCredits)
            {
                // Unlike Map, this saves and rebuilds the map script from stageData on every load,
                // whatever the completion state.
                Managers.Save.SaveProgressData();
                Managers.Map.CreateMapScript(stageData);
                Managers.Stage.loadedStageType = StageType.MapCredits;
            }
            else if (stageType == StageType.MissionUnlock)
            {
                // The dreams panel is unlocked every time. The side mission is added only when it
                // exists and is still locked, and otherwise a warning is logged, but the stage is
                // completed and saved either way.
                Managers.Progress.dreamsPanel.unlocked = true;

                if(stageMissionUnlock != null && !stageMissionUnlock.unlocked)
                {
                    Dev.Log("MissionUnlock", "Unlocking mission:", stageMissionUnlock.saveName);
                    stageMissionUnlock.unlocked = true;
                    Managers.Progress.NewSideMission(stageMissionUnlock);
                }
                else
                {
                    Dev.LogWarning("MissionUnlock", "Unable to unlock mission:", stageMissionUnlock?.saveName);
                }
                Managers.Stage.CompleteStageOfTypeWithoutLoadingNext(StageType.MissionUnlock);
                Managers.Save.SaveProgressData();

                Managers.MetaMenu.LaunchScene(MetaMenu.MetaMenuScene.Dreams);
                Managers.Stage.loadedStageType = StageType.MissionUnlock;
            }
            else if (stageType == StageType.ChatUnlock)
            {
                // Each chat still locked is unlocked and announced through NewChat; chats already
                // unlocked are only logged, so repeated loads do not add them again.
                Managers.Progress.chatPanel.unlocked = true;
                if (stageChatUnlock != null)
                {
                    foreach (UnlockableChat chat in stageChatUnlock)
                    {
                        if(!chat.unlocked)
                        {
                            Dev.Log("ChatUnlock", "Unlocking chat:", chat.saveName);
                            chat.unlocked = true;
                            Managers.Progress.NewChat(chat);
                        }
                        else
                        {
                            Dev.LogWarning("ChatUnlock", "Unable to unlock chat:", chat?.saveName);
                        }
                    }
                }
                else
                {
                    Dev.LogError("ChatUnlock", "No chat to unlock");
                }
                Managers.Stage.CompleteStageOfTypeWithoutLoadingNext(StageType.ChatUnlock);
                Managers.Save.SaveProgressData();

                Managers.MetaMenu.LaunchScene(MetaMenu.MetaMenuScene.ChatMenu);
                Managers.Stage.loadedStageType = StageType.ChatUnlock;
            }
            else if (stageType == StageType.Dialog)
            {
                // A missing dialog file is logged, but the mode change below still happens when
                // _activateStage is true.
                if (stageDialogFile == null)
                {
                    Dev.LogError("StageManager", "Invalid or missing Dialog File for dialog stage:", this);
                }
                else
                {
                    Managers.Conversation.StartDialogStage(stageDialogFile);
                }

                // With delayed activation the dialogue mode is entered later by ActivateStage.
                if (_activateStage)
                    Mode.ChangeToDialogue();
            }
            else if (stageType == StageType.TitleCard)
            {
                if (titleCardPrefab == null)
                {
                    Dev.LogError("StageManager", "Invalid Title Card Prefab for Title Card stage:", this);
                }
                else
                {
                    GameObject titleCard = GameObject.Instantiate(titleCardPrefab);
                    Mode.ChangeToTitleCard();
                }
            }
            else if (stageType == StageType.Scene)
            {

            }
            else if (stageType == StageType.ChapterScreen)
            {
                Managers.InGameMenu.LaunchChapterIntroPanel();
                Managers.InGameMenu.chapterSelectPanel.inChapterSelectScene = true;
                Managers.Fade.FadeIn();
            }
            else
            {
                Dev.LogError("StageManager", "Invalid StageType: ", stageType);
            }

            // Gameplay and Generated levels are left out of this music step. A Dialog stage with
            // delayed activation starts music here and again in ActivateStage.
            if (stageType != StageType.Gameplay && stageType != StageType.Generated)
            {
                Managers.Music.StartMusicForScene(DontInterruptMusic, musicTrack);
            }

            // Guarded by campaignComplete, so the analytics event, flag and save happen once even
            // if this stage loads again.
            if(endOfCampaign && !Managers.Progress.campaignComplete)
            {
                Managers.Analytics.CampaignCompleteEvent(false);
                Managers.Progress.campaignComplete = true;
                Managers.Save.SaveProgressData();
            }

        }

        /// <summary>
        /// Second half of a load made with _activateStage false. It sets loadedStageType and starts
        /// play or dialogue; other types only log an error.
        /// </summary>
        public void ActivateStage()
        {
            if(stageType == StageType.Gameplay)
            {
                Managers.Stage.loadedStageType = StageType.Gameplay;
                Managers.Level.PlayCurrentLevel(false);
            }
            else if (stageType == StageType.Dialog)
            {
                Managers.Stage.loadedStageType = StageType.Dialog;
                Mode.ChangeToDialogue();
                Managers.Music.StartMusicForScene(DontInterruptMusic, musicTrack);
            }
            else
            {
                Dev.LogError("LoadableStage", "Cannot ActivateStage for stage type:", stageType, "only Gameplay and Dialog support delayed activation");
            }
        }

        /// <summary>
        /// Only Gameplay stages report unlockable characters, read from their level's saved data;
        /// other types give an empty sequence.
        /// </summary>
        public IEnumerable<CharacterNames> GetCharacterUnlocks()
        {
            if(stageType == StageType.Gameplay)
            {
                LevelFile file = LevelFile.FromSaveDataString(stageData);
                return SaveManager.LoadUnlockableCharactersFromStage(file);
            }
            return Enumerable.Empty<CharacterNames>();
        }

        /// <summary>
        /// Load progress data and determine unlocks from this save.
        /// Does not activate the save, leave to the caller.
        /// </summary>
        /// <param name="_ignoreSavedPerkProgress">If it's a pre-perkserase perks stage and we've reset</param>
        public void UnlockStageProgressWithoutLoading(bool _ignoreSavedPerkProgress = false)
        {
            // Gameplay progress is loaded from the stage's level and saved back by SaveManager
            // without loading the level.
            if(stageType == StageType.Gameplay)
            {
                Dev.Log("StageBootstrapProgress", "Loading progress data for Gameplay stage:" + stageID);
                LevelFile file = LevelFile.FromSaveDataString(stageData);
                Managers.Save.LoadAndSaveGameplayStageProgressData(file);
            }
            else if (stageType == StageType.Perks)
            {
                Dev.Log("StageBootstrapProgress", "Loading progress data for Perks stage:" + stageID);
                // A saved perk progress file for this stageID is preferred unless the caller asks
                // to ignore it. Otherwise points are granted as in LoadStageContents, but the
                // stage is not marked complete here.
                if (!_ignoreSavedPerkProgress && Managers.Save.LoadPerkProgressForStage(stageID))
                {
                    Dev.Log("StageBootstrapProgress", "Loaded Perk Progress file for Perks stage:" + stageID);
                }
                else
                {
                    Dev.Log("StageBootstrapProgress", "No Perk Progress file for Perks stage, assigning Perk Points instead:" + stageID);
                    //Completing perk level meta stage gives perk points to recipients -- see next block
                    if (!Managers.Stage.IsStageCompleted(this))
                    {
                        // This path can run without a meta menu present, so the lock is set only
                        // when one exists.
                        if (Managers.MetaMenu != null)
                        {
                            Managers.MetaMenu.perksLock = true;
                        }
                        Managers.Perks.AddPerkPointsToCharacters(stageID);

                        Managers.Perks.ValidatePerkCounts();
                    }
                }
                Managers.Save.SaveProgressData();
            }
            else if (stageType == StageType.PerkUnlock)
            {
                // Grants the perk and saves, without completing the stage or showing the
                // granted-perk screen.
                Managers.Perks.AcquirePerk(perkUnlock, false);
                Managers.Save.SaveProgressData();
            }
            else if (stageType == StageType.MissionUnlock)
            {
                Managers.Progress.dreamsPanel.unlocked = true;

                if (stageMissionUnlock != null && !stageMissionUnlock.unlocked)
                {
                    stageMissionUnlock.unlocked = true;
                    Managers.Progress.NewSideMission(stageMissionUnlock);
                }
                else
                {
                    Dev.LogWarning("MissionUnlock", "Unable to unlock mission:", stageMissionUnlock?.saveName);
                }
                Managers.Save.SaveProgressData();
            }
            else if (stageType == StageType.ChatUnlock)
            {
                Managers.Progress.chatPanel.unlocked = true;
                if (stageChatUnlock != null)
                {
                    // Unlike LoadStageContents, every chat is unlocked and passed to NewChat
                    // whether or not it was already unlocked.
                    foreach (UnlockableChat chat in stageChatUnlock)
                    {
                        chat.unlocked = true;
                        Managers.Progress.NewChat(chat);
                    }
                }
                else
                {
                    Dev.LogWarning("LoadableStage", "UnlockStageProgressWithoutLoading failed for", stageID, "no StageChatUnlock");
                }
                Managers.Save.SaveProgressData();
            }
            else if (stageType == StageType.Map)
            {
                Managers.Progress.mapPanel.unlocked = true;
                // Map progress is copied from a file keyed by stageID; a missing file is only
                // warned about.
                if (Managers.Save.CopyMapProgressForStage(stageID))
                {
                    Dev.Log("StageBootstrapProgress", "Copied Map Progress file for Map stage:" + stageID);
                }
                else
                {
                    Dev.LogWarning("StageBootstrapProgress", "No Map Progress file for Map stage, subsequent map data may be corrupted :" + stageID);
                }
                Managers.Save.SaveProgressData();
            }
            else if (stageType == StageType.MapCredits)
            {
                // Same copy as Map, but the map panel is not unlocked.
                if (Managers.Save.CopyMapProgressForStage(stageID))
                {
                    Dev.Log("StageBootstrapProgress", "Copied Map Credits Progress file for Map stage:" + stageID);
                }
                else
                {
                    Dev.LogWarning("StageBootstrapProgress", "No Map Credits Progress file for Map stage, subsequent map data may be corrupted :" + stageID);
                }
                Managers.Save.SaveProgressData();
            }
            else
            {
                Dev.Log("StageBootstrapProgress", $"No progress data to load for {stageType} stage: {stageID}");
            }

        }


        /// <summary>
        /// Matches only Official levels, comparing stageData directly with the level's folder
        /// string.
        /// </summary>
        public bool MatchesGameplayLevel(LevelFile _file)
        {
            return (stageType == StageType.Gameplay
                && _file.levelType == LevelFile.LevelType.Official
                && stageData == _file.folder);
        }

        public bool MatchesGeneratedLevel(LevelFile _file)
        {
            // Mission data is loaded before the type check, so this reads save data even for
            // stages that are not Generated. A match compares the recipe asset name with the
            // mission's generatedRecipeName.
            MissionData mission = Managers.Save.LoadMissionData(_file);
            return (stageType == StageType.Generated
                && _file.levelType == LevelFile.LevelType.Generated
                && stageRecipe.name == mission.generatedRecipeName);
        }

        /// <summary>
        /// Returns the official level directory named by stageData for Gameplay stages whose folder
        /// exists, and LevelFile.none otherwise.
        /// </summary>
        public LevelFile GetStageBuildingFolder()
        {
            if(stageType == StageType.Gameplay)
            {
                if (LevelFile.FolderExists(stageData, LevelFile.LevelType.Official))
                    return LevelFile.Directory(stageData, LevelFile.LevelType.Official);
            }
            return LevelFile.none;
        }

        public IEnumerable<CharacterNames> GetPerkPointRecipients()
        {
            if(stageType == StageType.Perks)
            {
                return ParsePerkPointRecipients(stageData);
            }
            return Enumerable.Empty<CharacterNames>();
        }

        /// <summary>
        /// Reads the part of stageData before the first '|' as comma-separated CharacterNames, or
        /// all of it when there is no '|'. For "X,Y|Z" the recipients are X and Y if both parse.
        /// Unparseable names are logged and skipped, and the HashSet drops duplicates.
        /// </summary>
        static IEnumerable<CharacterNames> ParsePerkPointRecipients(string _stageData)
        {
            if (string.IsNullOrWhiteSpace(_stageData))
                return Enumerable.Empty<CharacterNames>();
            string characters = _stageData;
            if (_stageData.IndexOf('|') != -1)
            {
                characters = _stageData.Substring(0, _stageData.IndexOf('|'));
            }
            // Data starting with '|' leaves an empty prefix, so "|Z" gives no recipients.
            if(string.IsNullOrEmpty(characters))
                return Enumerable.Empty<CharacterNames>();

            var s = new HashSet<CharacterNames>();

            foreach(var c in characters.Split(','))
            {
                if(Enum.TryParse(c, out CharacterNames name))
                {
                    s.Add(name);
                }
                else
                {
                    Dev.LogError("PerkStage", "Invalid perk point recipient:", c, _stageData);
                }

            }

            return s;
        }

        public IEnumerable<CharacterNames> GetRequiredPerkRecipients()
        {
            if (stageType == StageType.Perks)
            {
                return ParseRequiredPerkRecipients(stageData);
            }
            return Enumerable.Empty<CharacterNames> ();
        }

        /// <summary>
        /// Reads the part after the first '|' in the same comma-separated way. For "X,Y|Z" the
        /// result is Z; data with no '|' or with nothing after it gives an empty sequence.
        /// </summary>
        static IEnumerable<CharacterNames> ParseRequiredPerkRecipients(string _stageData)
        {
            if (string.IsNullOrWhiteSpace(_stageData) || _stageData.IndexOf('|') == -1)
                return Enumerable.Empty<CharacterNames>();

            string characters = _stageData.Substring(_stageData.IndexOf('|') + 1);

            if (string.IsNullOrEmpty(characters))
                return Enumerable.Empty<CharacterNames>();

            var s = new HashSet<CharacterNames>();

            foreach (var c in characters.Split(','))
            {
                if (Enum.TryParse(c, out CharacterNames name))
                {
                    s.Add(name);
                }
                else
                {
                    Dev.LogError("PerkStage", "Invalid perk point recipient:", c);
                }

            }

            return s;
        }


        /// <summary>
        /// Falls back to a fixed placeholder for temporary stages, whose ID is null.
        /// </summary>
        public override string ToString()
        {
            if (stageID != null)
                return stageID;
            return "<Missing Stage ID>";
        }

        public string DebugString()
        {
            return stageID + ":" + stageType + ":" + stageData;
        }


        /// <summary>
        /// Identity rests only on stageID, so differently configured stages with the same ID are
        /// equal, and so are two stages with null IDs.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is LoadableStage stage &&
                   stageID == stage.stageID;
        }

        /// <summary>
        /// The hash depends only on stageID, keeping it consistent with Equals; a null ID uses the
        /// default string comparer's hash for null.
        /// </summary>
        public override int GetHashCode()
        {
            return 425748152 + EqualityComparer<string>.Default.GetHashCode(stageID);
        }

        /// <summary>
        /// Handles a null left side explicitly; a null right side fails the type pattern in Equals
        /// and compares unequal.
        /// </summary>
        public static bool operator == (LoadableStage a, LoadableStage b)
        {
            if (a is null)
                return b is null;

            return a.Equals(b);
        }

        public static bool operator !=(LoadableStage a, LoadableStage b)
        {
            return !(a == b);
        }


        /// <summary>
        /// Colors assignable to particular states
        /// </summary>
        public static Color GetTypeColor(StageType _type)
        {
            // Types without a branch here, such as TitleCard, PerkUnlock, PerkRatings and
            // MapCredits, fall through to white, and ChatUnlock and MissionUnlock share one color.
            if (_type == StageType.Gameplay)
                return new Color(0.5f, 1.0f, 0.5f); //light green

            if (_type == StageType.Generated)
                return new Color(0.5f, 1.0f, 0.75f); //light teal
            
            if (_type == StageType.Scene)
                return new Color(0.5f, 0.5f, 1.0f); //periwinkle
            
            if (_type == StageType.ChapterScreen)
                return new Color(0.5f, 1.0f, 1.0f); //teal

            if (_type == StageType.Dialog)
                return new Color(0.75f, 0.75f, 0.5f); // beige

            if (_type == StageType.Map)
                return new Color(1.0f, 0.5f, 0.75f); //pink

            if (_type == StageType.Perks)
                return new Color(0.8f, 0.3f, 1.0f); //purple

            if (_type == StageType.ChatUnlock 
                || _type == StageType.MissionUnlock)
                return new Color(0.4f, 0.4f, 0.4f); //gray

            return Color.white;
        }

    }
}
