/*
 * Wraps the Steamworks.NET API in one Unity component that starts the Steam API, pumps its
 * callbacks every frame and shuts it down when destroyed. Init picks an App ID from a text file,
 * may relaunch the game through Steam, calls SteamAPI.Init and requests user stats. OnEnable then
 * registers the handlers, which only fire when Update calls SteamAPI.RunCallbacks. Achievements
 * are either stored at once or flagged as pending and stored together later. Workshop uploads run
 * as a chain: write the preview image, CreateItem for new items, UpdateItem, then save the
 * returned ID into the level's mission data, with the shared uploadData field allowing one chain
 * at a time.
 */
using UnityEngine;
using Steamworks;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System;
using System.Linq;
using Wizards.UI;
using Wizards.People;
using Wizards.SaveSystem;
using Wizards.Stages;

namespace Wizards.Steam {
    /// <summary>
    /// The attribute only blocks a second copy on the same GameObject; Start separately destroys
    /// any other SteamManager that is not the one registered in Managers.Steam.
    /// </summary>
    [DisallowMultipleComponent]
    public class SteamManager : MonoBehaviour {
        /// <summary>
        /// Only one of these three IDs ends up in appID, chosen by GetAppID from the AppVersion
        /// read in LoadAppVersion.
        /// </summary>
        static readonly AppId_t testingAppID = new AppId_t(1);
        static readonly AppId_t playtestAppID = new AppId_t(2);
        static readonly AppId_t releaseAppID = new AppId_t(3);

        /// <summary>
        /// DLC IDs checked only through DlcIsOwned, whose answers are cached per ID.
        /// </summary>
        static readonly AppId_t commentaryAppID = new AppId_t(4);
        static readonly AppId_t costumeAppID = new AppId_t(5);

        /// <summary>
        /// Compared against each building ID in MetaMenuAchievementChecks to award an extra
        /// achievement when that building's dreams are all completed.
        /// </summary>
        static readonly string heatSigBuilding = "Dream Heatsig";

        /// <summary>
        /// Accepts only a decimal unsigned 64-bit string such as "12345"; null, negative,
        /// non-numeric or out-of-range input is logged and yields default(PublishedFileId_t)
        /// instead of throwing.
        /// </summary>
        public static PublishedFileId_t ParseFileID(string _fileID) {
            if ( UInt64.TryParse( _fileID, out ulong _convertedId ) ) {
                return new PublishedFileId_t( _convertedId );
            } else {
                Dev.LogError( "Steam", "Cannot parse PublishedFileId from string:", _fileID );
            }
            return default;
        }

        /// <summary>
        /// Installed once by OnEnable; the severity argument is ignored and every message is logged
        /// at the same level.
        /// </summary>
        static void SteamAPIWarningMessageHook(int _severity, StringBuilder _message) {
            Dev.Log("Steam", "Steam Warning Message:", _message);
        }

        /// <summary>
        /// Static path set in Start; the upload entry points write the screenshot here, UpdateItem
        /// attaches it as the preview, and a successful submit deletes it again.
        /// </summary>
        static string previewFile;

        /// <summary>
        /// Set only by a successful SteamAPI.Init; nearly every public method checks it and
        /// silently does nothing, or returns false, when it is false.
        /// </summary>
        public bool initialized { get; private set; } = false;
        /// <summary>
        /// Set by OnUserStatsReceived on an OK result; all three achievement methods need both this
        /// flag and initialized.
        /// </summary>
        public bool statsInitialized { get; private set; } = false;
        /// <summary>
        /// Rebuilt by GetSubscribedItems; titles and descriptions are filled in later, when the
        /// query result arrives.
        /// </summary>
        public List<SubscribedItem> subscribedItems { get; private set; }
        /// <summary>
        /// True from the moment GetSubscribedItemInfo sends its query until
        /// OnSubscribedItemInfoResult handles the answer; it is false straight away when there is
        /// nothing to query.
        /// </summary>
        public bool subscribedItemsBusy { get; private set; }
        public bool WorkshopBusy {
            // True from the moment an upload or update is accepted until the create or submit
            // finishes or UpdateItem gives up. While it is true, both upload entry points refuse new work.
            get { return uploadData != null; }
        }
        /// <summary>
        /// Mirrors the latest GameOverlayActivated_t callback.
        /// </summary>
        public bool overlayOpen { get; private set; }

        /// <summary>
        /// Static so it outlives this component; once the API has been started, Init refuses to
        /// start it again in the same process, even after OnDestroy has shut it down.
        /// </summary>
        private static bool everInitialized;
        
        /// <summary>
        /// Kept in a field so the delegate passed to native code stays referenced and is not
        /// garbage collected.
        /// </summary>
        SteamAPIWarningMessageHook_t steamAPIWarningMessageHook;
        
        /// <summary>
        /// Each CallResult receives the answer to one specific API call once Set is given that
        /// call's handle.
        /// </summary>
        CallResult<CreateItemResult_t> createItemResultCallback;
        CallResult<SubmitItemUpdateResult_t> updateItemResultCallback;
        CallResult<SteamUGCQueryCompleted_t> subscribedItemInfoCallback;
        CallResult<DownloadItemResult_t> downloadItemCallback;
        CallResult<SteamUGCQueryCompleted_t> itemQueryResultCallback;

        /// <summary>
        /// Each Callback receives every broadcast of its struct type, whether or not this class
        /// started the request.
        /// </summary>
        Callback<GameOverlayActivated_t> overlayCallback;
        Callback<GamepadTextInputDismissed_t> textInputDismissedCallback;
        Callback<UserStatsReceived_t> userStatsReceivedCallback;
        Callback<UserStatsStored_t> userStatsStoredCallback;
        Callback<UserAchievementStored_t> userAchievementStoredCallback;
        Callback<DownloadItemResult_t> downloadItemResultCallback;

        /// <summary>
        /// Keyed by the decimal workshop ID string. A null value means a details query was started
        /// but has not answered yet, which stops RequestItemDetails from sending it twice.
        /// </summary>
        public Dictionary<string, PlayerWorkshopData> workshopItemData;
        /// <summary>
        /// Holds an item's title and its most recent time. Example: created 1000 and updated 0
        /// gives 1000; created 1000 and updated 1500 gives 1500.
        /// </summary>
        public class PlayerWorkshopData {
            public readonly uint updateTime;
            public readonly string name;
            public PlayerWorkshopData(string _name, uint _uploadTime, uint _updateTime) {
                name = _name;
                updateTime = _updateTime > _uploadTime ? _updateTime : _uploadTime;
            }
        }

        /// <summary>
        /// Set when SetAchievementNoSync unlocks something new. It is cleared only by a successful
        /// OnUserStatsStored or by a reset, so a failed store is retried at the next sync.
        /// </summary>
        bool pendingAchievements = false;

        /// <summary>
        /// Non-null for the whole upload chain; for new items OnCreateItemResult fills in its
        /// fileID before UpdateItem reads it.
        /// </summary>
        WorkshopUploadData uploadData;
        TextInputHelper activeInput; // hold a reference to the current text input when bringing up the Steam Keyboard
        
        /// <summary>
        /// LoadAppVersion matches these names against the file contents without regard to case, so
        /// their spelling is part of the file format.
        /// </summary>
        public enum AppVersion {
            release = 0,
            testing = 1,
            playtest = 2,
        }
        // Filename for streaming assets that configures which App ID is used
        public static string appVersionFilename = "appver.txt";
        /// <summary>
        /// Static and overwritten by AssignAppVersion during Init; RestartAppIfNecessary,
        /// CreateItem, StartItemUpdate and the workshop hub URL all read it.
        /// </summary>
        public static Steamworks.AppId_t appID = testingAppID;
        // The version used by workshop items, must be changed to invalidate all existing items
        // Set v##.##.## to the game version when this change is released.
        public static readonly string workshopFileVersion = "v24.07.24";

        /// <summary>
        /// The first answer for each DLC ID is kept for the rest of the session, so an ownership
        /// change during the session is not seen.
        /// </summary>
        Dictionary<AppId_t, bool> dlcOwnershipCache = new Dictionary<AppId_t, bool>();

        /// <summary>
        /// Unity calls OnEnable before Start, while initialized is still false, so OnEnable returns
        /// early there. That is why Start calls it again after Init.
        /// </summary>
        void Start() {
            previewFile = Application.persistentDataPath + "/workshopPreview.jpg";
            uploadData = null;
            subscribedItems = new List<SubscribedItem>();
            workshopItemData = new Dictionary<string, PlayerWorkshopData>();
            overlayOpen = false;
            pendingAchievements = false;

            // A second manager destroys its whole GameObject before it touches the Steam API,
            // leaving the registered instance as the only one.
            if (Managers.Steam != null && Managers.Steam != this) {
                Dev.LogWarning("Steam", "Duplicate SteamManager, destroying");
                Destroy(gameObject);
                return;
            }

            bool liveSteam = false; // SteamAutoInit is set to Never Auto Init in Editor
            // Since liveSteam is false, developer mode always returns here without starting Steam;
            // Initialize can start it later.
            if (Managers.Debug.DeveloperMode() && !liveSteam) {
                Dev.LogWarning("Steam", "SteamManager does not auto-initialize when in DeveloperMode");
                return;
            }
            if (liveSteam) Dev.LogWarning("Editor", "Initializing Steam in Developer Mode due to Steam Auto Init setting");

            // Auto inits Steam, disabling auto requires maintaining a reference to the SteamManager
            Init(); // Disabled in DeveloperMode due to Steam quiting if it doesn't think the game is launched via Steam (steam_appid.txt doesn't count)
            // Registers the callback handlers now that initialized may be true; this has to happen
            // before the next Update pumps callbacks.
            OnEnable();
        }

        /// <summary>
        /// Public entry point for starting Steam when Start skipped it. Init rejects a repeat call,
        /// but OnEnable still recreates the handlers.
        /// </summary>
        public void Initialize() {
            Init();
            OnEnable();
        }

        /// <summary>
        /// Order matters: assign the App ID, possibly relaunch through Steam, call SteamAPI.Init,
        /// request stats, then mark the process as initialized.
        /// </summary>
        void Init() {
            if (initialized) {
                Dev.LogError("Tried to Initialize SteamManager multiple times, ignored");
                return;
            }
            if (everInitialized) {
                //This is almost always an error.
                //The most common case of this happening is when SteamManager gets destroyed,
                //because of Application.Quit(), and then some Steamworks code in some other OnDestroy gets called,
                //which gets us back here.
                //Dont ever call SteamAPI_Init() after Steam has been shutdown.
                Dev.LogError("Steam", "Tried to Initialize the SteamAPI twice in one session!");
                return;
            }

            // We're going to assert that our Struct/Enum/etc 
            // Packing/Sizes are still valid.
            if ( !Packsize.Test() ) {
                // A failed packsize or DLL check is only logged, and initialization carries on.
                Dev.LogError("Steam", "Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.");
            }
            if ( !DllCheck.Test() ) {
                Dev.LogError("Steam", "DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.");
            }

            // Must come before RestartAppIfNecessary, which reads appID.
            AssignAppVersion();

            try {
                // Developer mode skips the relaunch check. Otherwise, when Steam reports that the
                // game must be relaunched, this process quits and leaves the relaunch to Steam.
                if (!Managers.Debug.DeveloperMode() && SteamAPI.RestartAppIfNecessary(appID)) {
                    Dev.LogWarning("Steam", "Not started through Steam, needs to restart");
                    Application.Quit();
                    return;
                }
            } catch (System.DllNotFoundException e) { // We catch this exception here, as it will be the first occurrence of it.
                Dev.LogError("Steam", "Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n", e);
                Application.Quit();
                return;
            }

            // Initializes the Steamworks API.
            // If this returns false then this indicates one of the following conditions:
            // [*] The Steam client isn't running. A running Steam client is required to provide implementations of the various Steamworks interfaces.
            // [*] The Steam client couldn't determine the App ID of game. If you're running your application from the executable or debugger directly then you must have a [code-inline]steam_appid.txt[/code-inline] in your game directory next to the executable, with your app ID in it and nothing else. Steam will look for this file in the current working directory. If you are running your executable from a different directory you may need to relocate the [code-inline]steam_appid.txt[/code-inline] file.
            // [*] Your application is not running under the same OS user context as the Steam client, such as a different user or administration access level.
            // [*] Ensure that you own a license for the App ID on the currently active Steam account. Your game must show up in your Steam library.
            // [*] Your App ID is not completely set up, i.e. in Release State: Unavailable, or it's missing default packages.
            // Valve's documentation for this is located here:
            // https://partner.steamgames.com/doc/sdk/api#initialization_and_shutdown
            initialized = SteamAPI.Init();
            // The stats request is sent before OnEnable registers OnUserStatsReceived. This still
            // works because the answer is only dispatched in RunCallbacks, and Update runs that
            // after Start or Initialize has called OnEnable.
            if (initialized) {
                Dev.Log("Steam", "SteamAPI successfully initialized with App ID:", appID);
                RequestUserStats();
            } else {
                Dev.LogWarning("Steam", "SteamAPI.Init() failed. Refer to Valve's documentation or the comment above this line for more information.");
                // Returning before everInitialized is set means a failed attempt does not block a
                // later Initialize call.
                return;
            }
            everInitialized = true;

            // Debug listing only: it checks every DLC reported by Steam, and each check goes
            // through DlcIsOwned, so it also fills the ownership cache.
            if (Managers.Debug.DeveloperMode()) {
                var count = SteamApps.GetDLCCount();
                for (int i = 0; i < count; i++) {
                    if (SteamApps.BGetDLCDataByIndex(i, out AppId_t dlcAppId, out bool available, out string name, 128)) {
                        Dev.Log("Steam", "Found DLC:", name, dlcAppId, "available:", available, "ownership:", DlcIsOwned(dlcAppId));
                    }
                }
            }
        }

        /// <summary>
        /// True only when Steam is initialized and reports this DLC as installed.
        /// </summary>
        public bool CommentaryDlcAvailable() {
            return DlcIsOwned(commentaryAppID);
        }

        public bool CostumeDlcAvailable() {
            return DlcIsOwned(costumeAppID);
        }

        /// <summary>
        /// Queries BIsDlcInstalled once per ID and caches the answer. Before initialization it
        /// returns false without caching, so a call after Init still asks Steam.
        /// </summary>
        bool DlcIsOwned(AppId_t appID) {
            if (initialized) {
                if (!dlcOwnershipCache.ContainsKey(appID)) {
                    dlcOwnershipCache.Add(appID, SteamApps.BIsDlcInstalled(appID));
                }

                return dlcOwnershipCache[appID];
            } else {
                Dev.LogWarning("Steam", "Cannot check DLC ownership before SteamManager is initialized");
                return false;
            }
        }
        #region Steam Deck
        /// <summary>
        /// A null value means Steam has not been asked yet; the answer is only fetched and cached
        /// once initialized is true.
        /// </summary>
        bool? steamdeckCached;
        public bool RunningOnSteamdeck {
            get {
                if (initialized) {
                    if (steamdeckCached == null) steamdeckCached = SteamUtils.IsSteamRunningOnSteamDeck();
                    return steamdeckCached.Value;
                } else {
                    return false;
                }
            }
        }
        #endregion
        #region Input
        /// <summary>
        /// Remembers the input so OnTextInputDismissed knows where the text goes. The line mode
        /// follows the helper's multiline flag, and a null current text is sent as an empty string.
        /// </summary>
        public void ShowKeyboard(TextInputHelper _input) {
            if (initialized && _input != null) {
                activeInput = _input;
                var mode = _input.multiline ? EGamepadTextInputLineMode.k_EGamepadTextInputLineModeMultipleLines : EGamepadTextInputLineMode.k_EGamepadTextInputLineModeSingleLine;
                var text = _input.GetText() ?? "";
                SteamUtils.ShowGamepadTextInput(EGamepadTextInputMode.k_EGamepadTextInputModeNormal, mode, _input.description, _input.maxSize, text);
            }
        }

        /// <summary>
        /// Writes back only when the user submitted. A submitted length of zero clears the field,
        /// and a cancel leaves it untouched; activeInput is kept afterwards, so the next dismissal
        /// targets the same helper unless ShowKeyboard replaces it.
        /// </summary>
        public void OnTextInputDismissed(GamepadTextInputDismissed_t _result) {
            if (_result.m_bSubmitted && activeInput != null) {
                if (_result.m_unSubmittedText > 0) {
                    SteamUtils.GetEnteredGamepadTextInput(out string result, _result.m_unSubmittedText);
                    activeInput.SetText(result);
                } else {
                    activeInput.SetText("");
                }
            }
        }
        #endregion
        #region Achievements
        /// <summary>
        /// Only an immediate false return is reported here; the actual stats arrive later in
        /// OnUserStatsReceived.
        /// </summary>
        public void RequestUserStats() {
            if (!SteamUserStats.RequestCurrentStats()) {
                Dev.LogError("Steam", "Unable to request User Stats");
            }
        }

        /// <summary>
        /// Any result other than OK leaves statsInitialized false, which keeps every achievement
        /// method disabled.
        /// </summary>
        void OnUserStatsReceived(UserStatsReceived_t _result) {
            if (_result.m_eResult == EResult.k_EResultOK) {
                statsInitialized = true;
            } else {
                Dev.LogError("Steam", "Failed to request User Stats:", _result.m_eResult);
            }
        }

        /// <summary>
        /// Reads the current unlock state first, so StoreStats, an upload, runs only for a new
        /// unlock. An already unlocked achievement is still set but not stored.
        /// </summary>
        public void SetAchievement(string _achievementName) {
            if (initialized && statsInitialized) {
                // https://partner.steamgames.com/doc/api/ISteamUserStats#SetAchievement
                // "Changes are not permanent until they're submitted with StoreStats()"
                // "If you don't plan on reading the Steam stats back in a while, call StoreStats() to upload them to Steam straight away."
                if (SteamUserStats.GetAchievement(_achievementName, out bool unlocked)) {
                    if (SteamUserStats.SetAchievement(_achievementName)) {
                        if (!unlocked) {
                            if (!SteamUserStats.StoreStats()) {
                                Dev.LogError("Steam", "Unable to store user stats/achievements");
                            }
                        } else {
                            Dev.Log("Steam", "User already unlocked achievement", _achievementName, ", not updating Steam at this time");
                        }
                    } else {
                        Dev.LogError("Steam", "Unable to set Achievement:", _achievementName);
                    }
                } else {
                    Dev.LogError("Steam", "Unable to get Achievement status:", _achievementName);
                }
            } else {
                Dev.LogWarning("Steam", "Cannot set achievement while Steam not initialized:", _achievementName);
            }
        }

        /// <summary>
        /// Works like SetAchievement but defers the upload: a new unlock only raises
        /// pendingAchievements, and SyncPendingAchievements later stores several unlocks in one
        /// StoreStats call.
        /// </summary>
        public void SetAchievementNoSync(string _achievementName) {
            if (initialized && statsInitialized) {
                // https://partner.steamgames.com/doc/api/ISteamUserStats#SetAchievement
                // "Changes are not permanent until they're submitted with StoreStats()"
                // "If you don't plan on reading the Steam stats back in a while, call StoreStats() to upload them to Steam straight away."
                if (SteamUserStats.GetAchievement(_achievementName, out bool unlocked)) {
                    if (SteamUserStats.SetAchievement(_achievementName)) {
                        if (!unlocked) {
                            pendingAchievements = true;
                        }
                    } else {
                        Dev.LogError("Steam", "Unable to set Achievement:", _achievementName);
                    }
                } else {
                    Dev.LogError("Steam", "Unable to get Achievement status:", _achievementName);
                }
            } else {
                Dev.LogWarning("Steam", "Cannot set achievement while Steam not initialized:", _achievementName);
            }
        }

        /// <summary>
        /// Calls StoreStats only when something is pending. The flag is cleared later by
        /// OnUserStatsStored, not here.
        /// </summary>
        public void SyncPendingAchievements() {
            if (initialized && statsInitialized) {
                if (pendingAchievements && !SteamUserStats.StoreStats()) {
                    Dev.LogError("Steam", "Unable to store user stats/achievements");
                }
            } else {
                Dev.LogWarning("Steam", "Cannot sync achievements while Steam not initialized");
            }
        }

        void OnUserAchievementStored(UserAchievementStored_t _result) {
            Dev.Log("Steam", "Stored user achievement:", _result.m_rgchAchievementName);
        }

        /// <summary>
        /// Only an OK store clears the pending flag; a failure leaves it set for the next sync.
        /// </summary>
        void OnUserStatsStored(UserStatsStored_t _result) {
            if (_result.m_eResult == EResult.k_EResultOK) {
                pendingAchievements = false;
                Dev.Log("Steam", "User stats stored");
            } else {
                Dev.LogError("Steam", "Failed to store user stats/achievements:", _result.m_eResult);
            }
        }

        // Should only be used for debugging
        public void ResetAllAchievementsAndStats() {
            // Passing true also resets achievements. The current stats are then requested again,
            // so the local view matches the reset values.
            if (SteamUserStats.ResetAllStats(true)) {
                pendingAchievements = false;

                if (!SteamUserStats.RequestCurrentStats()) {
                    Dev.LogError("Steam", "Failed to request current stats after resetting");
                }
            } else {
                Dev.LogError("Steam", "Failed to reset all stats");
            }
        }

        /// <summary>
        /// Loads the goal list if needed, grants achievements for characters and dream buildings
        /// that are fully completed, then stores every new unlock in one sync at the end.
        /// </summary>
        public void MetaMenuAchievementChecks() {
            if (Managers.Stage.allGoals == null) {
                Managers.Stage.LoadAllConfidenceGoals();
            }

            // Collects characters with at least one unfinished goal, so a character with no goals
            // at all counts as complete.
            var incompleteCharacters = new HashSet<CharacterNames>();
            foreach (StageManager.GoalData goal in Managers.Stage.allGoals) {
                if (!Managers.ConfidencePoints.GoalPreviouslyCompleted(goal)) {
                    incompleteCharacters.Add(goal.character);
                }
            }

            // https://partner.steamgames.com/doc/features/achievements/ACH_guide?highlight=With-great-or-immense-difficulty
            if (!incompleteCharacters.Contains(CharacterNames.NavySeer))  SetAchievementNoSync("ACH_CONF_ZAN");
            if (!incompleteCharacters.Contains(CharacterNames.WitchCop))  SetAchievementNoSync("ACH_CONF_JEN");
            if (!incompleteCharacters.Contains(CharacterNames.NecroMedic))  SetAchievementNoSync("ACH_CONF_BANKS");
            if (!incompleteCharacters.Contains(CharacterNames.RiotPriest))  SetAchievementNoSync("ACH_CONF_DALL");
            if (!incompleteCharacters.Contains(CharacterNames.Druid)) {
                SetAchievementNoSync("ACH_CONF_RION");
            }

            bool foundIncompleteDream = false;
            // For each building, the proving-grounds flag is read from the mission data of its
            // first official level and applies to the whole building.
            foreach (string heistID in Managers.Stage.AllStageDreamsBuildings) {
                bool allHeistDreamsCompleted = true;
                bool isProvingGrounds = false;
                LevelFile[] levels = LevelFile.GetLevelFiles(heistID, LevelFile.LevelType.Official);
                LevelFile firstLevel = levels.FirstOrDefault();
                isProvingGrounds = Managers.Save.LoadMissionData(firstLevel).isProvingGrounds;
                foreach (LevelFile level in levels) {
                    if (!Managers.ConfidencePoints.IsDreamLevelCompleted(level)) {
                        allHeistDreamsCompleted = false;
                        // Unfinished proving-grounds levels block only ACH_PROVING_GROUNDS, not
                        // ACH_ALL_DREAMS.
                        if (!isProvingGrounds) {
                            foundIncompleteDream = true;
                        }
                    }
                }

                // Example: a normal building whose three levels are all completed earns
                // ACH_DREAM_COMPLETE, plus ACH_HEAT_SIGNATURE when its ID equals heatSigBuilding;
                // one unfinished level earns nothing for it and also blocks ACH_ALL_DREAMS.
                if (allHeistDreamsCompleted) {
                    if (isProvingGrounds) {
                        SetAchievementNoSync("ACH_PROVING_GROUNDS");
                    } else {
                        SetAchievementNoSync("ACH_DREAM_COMPLETE");
                        if (heistID == heatSigBuilding) {
                            SetAchievementNoSync("ACH_HEAT_SIGNATURE");
                        }
                    }
                }
            }
            if (!foundIncompleteDream) {
                SetAchievementNoSync("ACH_ALL_DREAMS");
            }
            // One upload covers every unlock flagged above, and nothing is sent when none of them
            // was new.
            SyncPendingAchievements();
        }
        #endregion
        #region Subscriptions
        /// <summary>
        /// Sizes the array from the first count, then uses the count returned by
        /// GetSubscribedItems, which is how many IDs were actually written. Items in the Other
        /// state are left out.
        /// </summary>
        private void GetSubscribedItems() {
            uint itemCount = SteamUGC.GetNumSubscribedItems();
            PublishedFileId_t[] subscribedItemIDs = new PublishedFileId_t[itemCount];

            itemCount = SteamUGC.GetSubscribedItems(subscribedItemIDs, itemCount);
            subscribedItems.Clear();
            for (int i = 0; i < (int)itemCount; ++i) {
                SubscribedItem item = new SubscribedItem(subscribedItemIDs[i]);
                if (item.state != SubscribedItem.State.Other) {
                    subscribedItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Rebuilds the local list at once, then sends one UGC details query for all the items;
        /// titles arrive later, in OnSubscribedItemInfoResult.
        /// </summary>
        public void GetSubscribedItemInfo() {
            if (initialized) {
                subscribedItemsBusy = true;
                GetSubscribedItems();
                if (subscribedItems.Count > 0) {
                    PublishedFileId_t[] fileIDs = subscribedItems.Select(item => item.fileId).ToArray();
                    // https://partner.steamgames.com/doc/api/ISteamUGC#CreateQueryUGCDetailsRequest
                    UGCQueryHandle_t handle = SteamUGC.CreateQueryUGCDetailsRequest(fileIDs, (uint)fileIDs.Length);
                    // Allows Steam to answer from a cache up to 60 * 15 = 900 seconds old.
                    SteamUGC.SetAllowCachedResponse(handle, 60 * 15);
                    SteamUGC.SetReturnMetadata(handle, true);
                    SteamAPICall_t call = SteamUGC.SendQueryUGCRequest(handle);

                    subscribedItemInfoCallback.Set(call);
                    Dev.Log("Steam", "Called SteamUGC.SendQueryUGCRequest for Subscribed Items");
                } else {
                    subscribedItemsBusy = false;
                }
            } else {
                subscribedItemsBusy = false;
                subscribedItems.Clear();
            }
        }

        /// <summary>
        /// Matches each returned detail to the local items by file ID and then releases the query
        /// handle. On failure the list is emptied; in both cases the busy flag ends here.
        /// </summary>
        void OnSubscribedItemInfoResult(SteamUGCQueryCompleted_t _result, bool _ioFail) {
            if (!_ioFail && _result.m_eResult == EResult.k_EResultOK) {
                // Set extra details like the Title and Description
                UGCQueryHandle_t handle = _result.m_handle;
                for (uint i = 0; i < _result.m_unNumResultsReturned; i++) {
                    SteamUGCDetails_t UGCDetails;
                    SteamUGC.GetQueryUGCResult(handle, i, out UGCDetails);

                    foreach (var item in subscribedItems) {
                        if (item.fileId == UGCDetails.m_nPublishedFileId) {
                            item.SetTitleAndDescription(UGCDetails.m_rgchTitle, UGCDetails.m_rgchDescription);
                        }
                    }
                }
                Dev.Log("Steam", "Received info for", _result.m_unNumResultsReturned, "subscribed items");
                SteamUGC.ReleaseQueryUGCRequest(handle);
            } else {
                LogFailure("SteamUGC.SendQueryUGCRequest (Subscribed Item Info)", _ioFail, _result.m_eResult);
                subscribedItems.Clear();
            }
            subscribedItemsBusy = false;
        }

        /// <summary>
        /// Asks Steam to download the item with high priority and refreshes its state right away;
        /// completion comes back through OnDownloadItemResult.
        /// </summary>
        public void DownloadSubscribedItem(SubscribedItem _item) {
            if (initialized) {
                // https://partner.steamgames.com/doc/api/ISteamUGC#DownloadItem
                SteamUGC.DownloadItem(_item.fileId, true);
                _item.RefreshInfo();
            }
        }

        /// <summary>
        /// Called both as a CallResult and, through the broadcast Callback registered in OnEnable,
        /// with ioFail set to false. On success it refreshes every item with the reported file ID.
        /// </summary>
        void OnDownloadItemResult(DownloadItemResult_t _result, bool _ioFail) {
            if (!_ioFail && _result.m_eResult == EResult.k_EResultOK) {
                foreach (var item in subscribedItems) {
                    if (item.fileId == _result.m_nPublishedFileId) {
                        item.RefreshInfo();
                    }
                }
                Dev.Log("Steam", "Download completed for", _result.m_nPublishedFileId);
            } else {
                LogFailure("SteamUGC.DownloadItem", _ioFail, _result.m_eResult);
                subscribedItems.Clear();
            }
        }
        #endregion

        #region Workshop
        /// <summary>
        /// Refuses while another chain is running. Otherwise it claims uploadData, writes the
        /// preview file, drops the screenshot bytes from memory and starts with CreateItem.
        /// </summary>
        public void UploadNewWorkshopItem(WorkshopUploadData _data) {
            if (uploadData != null) {
                Dev.LogWarning("Steam", "Cannot upload new workshop item, existing item in progress:", uploadData.title);
                return;
            }
            uploadData = _data;

            // Delete and re-write file before proceeding
            FileTools.DeleteFile(previewFile);
            // The screenshot must be on disk now because UpdateItem attaches the preview by path,
            // after the bytes have been cleared from uploadData.
            File.WriteAllBytes(previewFile, uploadData.screenshotData);
            // Delete the picture from the UploadData
            uploadData.ClearScreenshot();
            // Start with CreateItem to associate the workshop item with our App ID
            CreateItem();
        }

        /// <summary>
        /// Needs an existing file ID and skips CreateItem. Visibility is not passed, so an update
        /// leaves the item's current visibility unchanged; a null note becomes "" and UpdateItem
        /// then turns it into no note.
        /// </summary>
        public void UpdateWorkshopItem(WorkshopUploadData _data, string _changeNotes) {
            if (!_data.fileID.HasValue) {
                Dev.LogWarning("Steam", "Cannot update an existing workshop item without a Published File ID");
                return;
            }
            if (uploadData != null) {
                Dev.LogWarning("Steam", "Cannot upload new workshop item, existing item in progress:", uploadData.title);
                return;
            }
            uploadData = _data;

            // Delete and re-write file before proceeding
            FileTools.DeleteFile(previewFile);
            File.WriteAllBytes(previewFile, uploadData.screenshotData);
            // Delete the picture from the UploadData
            uploadData.ClearScreenshot();
            // Can jump straight to UpdateItem since the workshop item is already created
            UpdateItem(false, _changeNotes.NonNullString());
        }

        /// <summary>
        /// Steps two and three of the chain start from OnCreateItemResult once Steam has assigned
        /// the new ID.
        /// </summary>
        void CreateItem() {
            if (initialized) {
                // https://partner.steamgames.com/doc/api/ISteamUGC#CreateItem
                SteamAPICall_t call = SteamUGC.CreateItem(appID, EWorkshopFileType.k_EWorkshopFileTypeCommunity);

                createItemResultCallback.Set(call);
                Dev.Log("Steam", "Called SteamUGC.CreateItem");
            }
        }

        /// <summary>
        /// On success it stores the new ID in uploadData and submits the content with public
        /// visibility; on failure it clears uploadData so a new upload can start.
        /// </summary>
        void OnCreateItemResult(CreateItemResult_t _result, bool _ioFail) {
            if (!_ioFail && _result.m_eResult == EResult.k_EResultOK) {
                // https://partner.steamgames.com/doc/api/ISteamUGC#CreateItemResult_t
                Dev.Log("Steam", "Created new workshop item:", _result.m_nPublishedFileId);
                if (uploadData != null) {
                    uploadData.SetFileID(_result.m_nPublishedFileId);
                    UpdateItem(true);
                } else {
                    Dev.LogError("Steam", "Created new item, but uploadData is null");
                }
            } else {
                LogFailure("SteamUGC.CreateItem", _ioFail, _result.m_eResult);
                uploadData = null;
            }
        }

        /// <summary>
        /// Builds one update: title, description, version tag, content folder, visibility only for
        /// new items, and the preview if the file exists. The result comes back through
        /// OnUpdateItemResult.
        /// </summary>
        void UpdateItem(bool _makeVisible, string _changeNote = null) {
            if (initialized) {
                if (uploadData != null && uploadData.fileID != null) {
                    UGCUpdateHandle_t handle = SteamUGC.StartItemUpdate(appID, uploadData.fileID.Value);
                    SteamUGC.SetItemTitle(handle, uploadData.title);
                    SteamUGC.SetItemDescription(handle, uploadData.description);
                    // List of workshop item tags: https://partner.steamgames.com/doc/store/tags#workshoptags
                    SteamUGC.SetItemTags(handle, new List<string> { workshopFileVersion });
                    SteamUGC.SetItemContent(handle, uploadData.folder);
                    if (_makeVisible) {
                        // Private or FriendsOnly are other options
                        SteamUGC.SetItemVisibility(handle, ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic);
                    }
                    if (File.Exists(previewFile)) {
                        SteamUGC.SetItemPreview(handle, previewFile);
                    } else {
                        Dev.LogWarning("Steam", "No screenshot file, not uploading preview:", previewFile);
                    }
                    // A blank or whitespace-only note is sent as no note at all.
                    if (String.IsNullOrWhiteSpace(_changeNote)) _changeNote = null;
                    SteamAPICall_t call = SteamUGC.SubmitItemUpdate(handle, _changeNote);

                    updateItemResultCallback.Set(call);
                    Dev.Log("Steam", "Called SteamUGC.SubmitItemUpdate to upload workshop item content");
                    return;
                }

                Dev.LogError("Steam", "Unable to submit item content, uploadData or PublishedFileID is missing");
                uploadData = null; // Don't soft lock
            }
        }

        /// <summary>
        /// On success it deletes the preview, saves the workshop ID into the level's mission data,
        /// drops the cached details so the next RequestItemDetails asks again, and opens the item
        /// page. uploadData is cleared on both paths, so the chain always ends here.
        /// </summary>
        void OnUpdateItemResult(SubmitItemUpdateResult_t _result, bool _ioFail) {
            if (!_ioFail && _result.m_eResult == EResult.k_EResultOK) {
                Dev.Log("Steam", "Uploaded workshop item content:", _result.m_nPublishedFileId);
                FileTools.DeleteFile(previewFile);
                if (uploadData != null && uploadData.fileID != null) {
                    LevelFile uploadLevel = LevelFile.DirectoryFromFullPath(uploadData.folder);
                    MissionData data = Managers.Save.LoadMissionData(uploadLevel);
                    data.workshopID = uploadData.fileID.Value.ToString();
                    if (workshopItemData.ContainsKey(data.workshopID)) workshopItemData.Remove(data.workshopID);
                    Managers.Save.SaveMissionData(uploadLevel, data);
                    ShowWorkshopItemPage(uploadData.fileID.Value.ToString());
                } else {
                    Dev.LogError("Steam", "Unable to show workshop item page, uploadData or PublishedFileID is missing");
                }
                uploadData = null;
                Dev.Log("Steam", "Upload New Workshop Item workflow complete.");
            } else {
                LogFailure("SteamUGC.SubmitItemUpdate", _ioFail, _result.m_eResult);
                uploadData = null;
            }
        }

        /// <summary>
        /// Inserting the null entry first means repeated calls for the same ID send only one query.
        /// An ID that does not parse keeps its null entry for the rest of the session.
        /// </summary>
        public void RequestItemDetails(string _workshopID) {
            if (initialized && !workshopItemData.ContainsKey(_workshopID)) {
                workshopItemData.Add(_workshopID, null);
                if (UInt64.TryParse(_workshopID, out ulong idValue)) {
                    PublishedFileId_t fileID = new PublishedFileId_t(idValue);
                    SteamAPICall_t apiCall = SteamUGC.SendQueryUGCRequest(SteamUGC.CreateQueryUGCDetailsRequest(new PublishedFileId_t[] { fileID }, 1));
                    itemQueryResultCallback = CallResult<SteamUGCQueryCompleted_t>.Create(OnQueryItemResult);
                    itemQueryResultCallback.Set(apiCall);
                }
            }
        }

        /// <summary>
        /// Stores each returned item under its decimal ID string, replacing the null entry left by
        /// RequestItemDetails.
        /// </summary>
        void OnQueryItemResult(SteamUGCQueryCompleted_t _result, bool _ioFail) {
            if (!_ioFail && _result.m_eResult == EResult.k_EResultOK) {
                UGCQueryHandle_t handle = _result.m_handle;
                for (uint i = 0; i < _result.m_unNumResultsReturned; i++) {
                    SteamUGCDetails_t UGCDetails;
                    SteamUGC.GetQueryUGCResult(handle, i, out UGCDetails);
                    workshopItemData[UGCDetails.m_nPublishedFileId.ToString()] = new PlayerWorkshopData(UGCDetails.m_rgchTitle, UGCDetails.m_rtimeCreated, UGCDetails.m_rtimeUpdated);
                }
                Dev.Log("Steam", "Received info for", _result.m_unNumResultsReturned, "workshop upload");
                SteamUGC.ReleaseQueryUGCRequest(handle);
            } else {
                LogFailure("SteamUGC.SendQueryUGCRequest (Workshop Item Info)", _ioFail, _result.m_eResult);
            }
        }

        /// <summary>
        /// Opens the item's community page inside the Steam overlay; it does nothing before
        /// initialization.
        /// </summary>
        public void ShowWorkshopItemPage(string _fileID) {
            if (initialized) {
                string url = string.Format( "steam://url/CommunityFilePage/{0}", _fileID );
                SteamFriends.ActivateGameOverlayToWebPage( url );
                Dev.Log( "Steam", "Opening URL for new workshop item:", url );
            }
        }

        /// <summary>
        /// In the editor, or before Steam is initialized, the page opens in the system browser
        /// instead of the overlay.
        /// </summary>
        public void OpenWorkshopTOS() {
            string tosPath = "http://steamcommunity.com/sharedfiles/workshoplegalagreement";
            if (initialized && !UnityEngine.Application.isEditor) {
                SteamFriends.ActivateGameOverlayToWebPage(tosPath);
            } else {
                UnityEngine.Application.OpenURL(tosPath);
            }
        }

        /// <summary>
        /// Opens the workshop listing for the current appID, sorted by most recent, in the overlay.
        /// </summary>
        public void OpenWorkshopHub() {
            if (initialized) {
                string hubPath = "https://steamcommunity.com/workshop/browse/?appid=" + appID.m_AppId + "&browsesort=mostrecent&section=readytouseitems";
                SteamFriends.ActivateGameOverlayToWebPage(hubPath);
                Dev.Log("Steam", "Opening workshop:", hubPath);
            }
        }
        #endregion

        private void OnOverlayActivated(GameOverlayActivated_t _result) {
            // m_bActive is a byte, and any nonzero value means the overlay is open.
            overlayOpen = _result.m_bActive != 0;
            Dev.Log("Steam", "Overlay Activated:", overlayOpen);
        }

        /// <summary>
        /// Does nothing until Steam is initialized. The warning hook is installed once, while every
        /// handler is created again each time this runs.
        /// </summary>
        void OnEnable() {
            if (!initialized) return;
            if (steamAPIWarningMessageHook == null) {
                // Set up our callback to receive warning messages from Steam.
                // You must launch with "-debug_steamapi" in the launch args to receive warnings.
                steamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIWarningMessageHook);
                SteamClient.SetWarningMessageHook(steamAPIWarningMessageHook);
            }

            createItemResultCallback = CallResult<CreateItemResult_t>.Create(OnCreateItemResult);
            updateItemResultCallback = CallResult<SubmitItemUpdateResult_t>.Create(OnUpdateItemResult);
            subscribedItemInfoCallback = CallResult<SteamUGCQueryCompleted_t>.Create(OnSubscribedItemInfoResult);
            downloadItemCallback = CallResult<DownloadItemResult_t>.Create(OnDownloadItemResult);
            itemQueryResultCallback = CallResult<SteamUGCQueryCompleted_t>.Create(OnQueryItemResult);

            overlayCallback = Callback<GameOverlayActivated_t>.Create(OnOverlayActivated);
            textInputDismissedCallback = Callback<GamepadTextInputDismissed_t>.Create(OnTextInputDismissed);
            userStatsReceivedCallback = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
            userStatsStoredCallback = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
            userAchievementStoredCallback = Callback<UserAchievementStored_t>.Create(OnUserAchievementStored);
            // The broadcast struct carries no I/O failure flag, so false is passed to share
            // OnDownloadItemResult.
            downloadItemResultCallback = Callback<DownloadItemResult_t>.Create(_result => OnDownloadItemResult(_result, false));

            Dev.Log("Steam", "Configured Steam API callbacks");
        }

        void LogFailure(string _callName, bool _ioFail, EResult _result) {
            Dev.LogWarning("Steam", "Call failed:", _callName, "IO failure:", _ioFail, "Result:", _result);
        }

        /// <summary>
        /// Shuts the API down only if Init succeeded; everInitialized stays true, so Init will not
        /// start it again in this process.
        /// </summary>
        void OnDestroy() {
            if (!initialized) return;

            // Try to shut down Steam regardless
            Dev.Log("Steam", "Shutting down Steam API");
            SteamAPI.Shutdown();
        }

        /// <summary>
        /// Every registered Callback and CallResult handler runs here on the main thread; nothing
        /// arrives while initialized is false.
        /// </summary>
        void Update() {
            if (!initialized) return;

            // Run Steam client callbacks
            SteamAPI.RunCallbacks();
        }

        /// <summary>
        /// Defaults to testing. The file text is trimmed and lowercased, so " Release\n" selects
        /// release, while unknown text, or a missing file (logged as an error), keeps testing.
        /// </summary>
        public static AppVersion LoadAppVersion() {
            AppVersion version = AppVersion.testing;
            try {
                string fileContent = File.ReadAllText(appVersionFilename).ToLowerInvariant().Trim();
                foreach (AppVersion checkVersion in Enum.GetValues(typeof(AppVersion))) {
                    if (checkVersion.ToString().ToLowerInvariant() == fileContent) {
                        version = checkVersion;
                        break;
                    }
                }
                Dev.Log("Steam", "Loaded app version:", version, "from file:", Path.GetFullPath(appVersionFilename));
            } catch (Exception ex) {
                Dev.LogError("Failed to read version from file:", ex.Message);
            }
            return version;
        }

        /// <summary>
        /// Any enum value outside the three named ones throws, which would stop Init before the API
        /// starts.
        /// </summary>
        public static AppId_t GetAppID(AppVersion _version) {
            if (_version == AppVersion.release) {
                return releaseAppID;
            } else if (_version == AppVersion.testing) {
                return testingAppID;
            } else if (_version == AppVersion.playtest) {
                return playtestAppID;
            } else {
                throw new Exception("Invalid App Version: " + _version);
            }
        }

        /// <summary>
        /// Reads the version file and sets the static appID from it; Init calls this on every
        /// attempt, before the relaunch check.
        /// </summary>
        void AssignAppVersion() {
            SteamManager.appID = GetAppID(LoadAppVersion());
        }
    }
}
