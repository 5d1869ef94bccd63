// Stand-in for Steamworks.NET (namespace Steamworks): a plain local Steam client, no network.
// Launch and licence answer as Steam does for a copy not launched through Steam by an owner (RestartAppIfNecessary
// true, Init false) unless a test sets SteamApps.TestLaunchedByOwner; calls queue their results, and SteamAPI.RunCallbacks delivers them to the registered
// Callback<T>/CallResult<T> handlers. Achievements are kept locally and stored (StoreStats) in a file under
// Application.persistentDataPath/SteamStandIn; workshop items (SteamUGC) are kept in folders there too.
// DLC is not owned unless a test adds it to SteamApps.TestOwnedDlc. A web page opened in the overlay stays open until a test
// closes it (SteamFriends.TestCloseOverlay).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace Steamworks
{
    public struct AppId_t : IEquatable<AppId_t>
    {
        public uint m_AppId;
        public AppId_t(uint _value) { m_AppId = _value; }
        public bool Equals(AppId_t _other) => m_AppId == _other.m_AppId;
        public override bool Equals(object _other) => _other is AppId_t o && Equals(o);
        public override int GetHashCode() => m_AppId.GetHashCode();
        public override string ToString() => m_AppId.ToString();
    }

    public struct PublishedFileId_t : IEquatable<PublishedFileId_t>
    {
        public ulong m_PublishedFileId;
        public PublishedFileId_t(ulong _value) { m_PublishedFileId = _value; }
        public bool Equals(PublishedFileId_t _other) => m_PublishedFileId == _other.m_PublishedFileId;
        public override bool Equals(object _other) => _other is PublishedFileId_t o && Equals(o);
        public override int GetHashCode() => m_PublishedFileId.GetHashCode();
        public static bool operator ==(PublishedFileId_t a, PublishedFileId_t b) => a.m_PublishedFileId == b.m_PublishedFileId;
        public static bool operator !=(PublishedFileId_t a, PublishedFileId_t b) => a.m_PublishedFileId != b.m_PublishedFileId;
        public override string ToString() => m_PublishedFileId.ToString();
    }

    public struct SteamAPICall_t { public ulong m_SteamAPICall; public SteamAPICall_t(ulong _value) { m_SteamAPICall = _value; } }
    public struct UGCQueryHandle_t { public ulong m_UGCQueryHandle; public UGCQueryHandle_t(ulong _value) { m_UGCQueryHandle = _value; } }
    public struct UGCUpdateHandle_t { public ulong m_UGCUpdateHandle; public UGCUpdateHandle_t(ulong _value) { m_UGCUpdateHandle = _value; } }
    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

    public enum EResult { k_EResultNone = 0, k_EResultOK = 1, k_EResultFail = 2, k_EResultInvalidParam = 8, k_EResultFileNotFound = 9 }
    [Flags] public enum EItemState { k_EItemStateNone = 0, k_EItemStateSubscribed = 1, k_EItemStateLegacyItem = 2, k_EItemStateInstalled = 4, k_EItemStateNeedsUpdate = 8, k_EItemStateDownloading = 16, k_EItemStateDownloadPending = 32 }
    public enum EGamepadTextInputMode { k_EGamepadTextInputModeNormal = 0, k_EGamepadTextInputModePassword = 1 }
    public enum EGamepadTextInputLineMode { k_EGamepadTextInputLineModeSingleLine = 0, k_EGamepadTextInputLineModeMultipleLines = 1 }
    public enum EWorkshopFileType { k_EWorkshopFileTypeCommunity = 0, k_EWorkshopFileTypeMicrotransaction = 1, k_EWorkshopFileTypeCollection = 2 }
    public enum ERemoteStoragePublishedFileVisibility { k_ERemoteStoragePublishedFileVisibilityPublic = 0, k_ERemoteStoragePublishedFileVisibilityFriendsOnly = 1, k_ERemoteStoragePublishedFileVisibilityPrivate = 2 }

    public struct CreateItemResult_t { public EResult m_eResult; public PublishedFileId_t m_nPublishedFileId; }
    public struct SubmitItemUpdateResult_t { public EResult m_eResult; public PublishedFileId_t m_nPublishedFileId; }
    public struct SteamUGCQueryCompleted_t { public UGCQueryHandle_t m_handle; public EResult m_eResult; public uint m_unNumResultsReturned; public uint m_unTotalMatchingResults; }
    public struct DownloadItemResult_t { public AppId_t m_unAppID; public PublishedFileId_t m_nPublishedFileId; public EResult m_eResult; }
    public struct GameOverlayActivated_t { public byte m_bActive; }
    public struct GamepadTextInputDismissed_t { public bool m_bSubmitted; public uint m_unSubmittedText; }
    public struct UserStatsReceived_t { public EResult m_eResult; }
    public struct UserStatsStored_t { public EResult m_eResult; }
    public struct UserAchievementStored_t { public string m_rgchAchievementName; }
    public struct SteamUGCDetails_t
    {
        public PublishedFileId_t m_nPublishedFileId; public EResult m_eResult; public AppId_t m_nConsumerAppID;
        public string m_rgchTitle; public string m_rgchDescription; public uint m_rtimeCreated; public uint m_rtimeUpdated;
        public ERemoteStoragePublishedFileVisibility m_eVisibility; public string m_rgchTags;
    }

    /// <summary>
    /// Always true here; Steamworks.NET's Packsize.Test returns false when the struct packing
    /// doesn't match the platform's.
    /// </summary>
    public static class Packsize { public static bool Test() => true; }
    public static class DllCheck { public static bool Test() => true; }

    /// <summary>Results waiting for RunCallbacks: broadcast callbacks, and call results keyed by API call id.</summary>
    static class Dispatch
    {
        internal interface IHandler { bool Handle(ulong _call, object _result); }
        internal static readonly List<IHandler> callbacks = new List<IHandler>();
        internal static readonly List<(ulong call, object result)> queue = new List<(ulong, object)>();
        static ulong lastCall;
        internal static SteamAPICall_t Post(object _result, bool _callResult)
        {
            var call = _callResult ? ++lastCall : 0;
            queue.Add((call, _result));
            return new SteamAPICall_t(call);
        }
        internal static string Folder(string _sub)
        {
            var dir = Path.Combine(UnityEngine.Application.persistentDataPath, "SteamStandIn", _sub);
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    public class Callback<T> : IDisposable, Dispatch.IHandler
    {
        public delegate void DispatchDelegate(T param);
        readonly DispatchDelegate handler;
        Callback(DispatchDelegate _handler) { handler = _handler; Dispatch.callbacks.Add(this); }
        public static Callback<T> Create(DispatchDelegate _func) => new Callback<T>(_func);
        public void Dispose() => Dispatch.callbacks.Remove(this);
        bool Dispatch.IHandler.Handle(ulong _call, object _result)
        {
            if (_call != 0 || !(_result is T value)) return false;
            handler(value);
            return false;
        }
    }

    public class CallResult<T> : IDisposable, Dispatch.IHandler
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);
        readonly APIDispatchDelegate handler;
        ulong call;
        CallResult(APIDispatchDelegate _handler) { handler = _handler; Dispatch.callbacks.Add(this); }
        public static CallResult<T> Create(APIDispatchDelegate _func = null) => new CallResult<T>(_func);
        /// <summary>Waits for this API call's result; a newer Set replaces the one waited for.</summary>
        public void Set(SteamAPICall_t _call, APIDispatchDelegate _func = null) => call = _call.m_SteamAPICall;
        public void Dispose() => Dispatch.callbacks.Remove(this);
        bool Dispatch.IHandler.Handle(ulong _call, object _result)
        {
            if (call == 0 || call != _call || !(_result is T value)) return false;
            call = 0;
            // bIOFailure is always false here; in Steamworks.NET it is true when the call failed
            // to complete.
            handler?.Invoke(value, false);
            return true;
        }
    }

    public static class SteamAPI
    {
        public static bool IsRunning { get; private set; }
        public static bool RestartAppIfNecessary(AppId_t _ownAppID) => !SteamApps.TestLaunchedByOwner;
        public static bool Init() { IsRunning = SteamApps.TestLaunchedByOwner; return IsRunning; }
        public static void Shutdown() { IsRunning = false; Dispatch.queue.Clear(); }

        /// <summary>Delivers every result queued before this call to the handlers registered for its type.</summary>
        public static void RunCallbacks()
        {
            var ready = Dispatch.queue.ToList();
            Dispatch.queue.Clear();
            foreach (var (call, result) in ready)
                foreach (var handler in Dispatch.callbacks.ToList())
                    if (handler.Handle(call, result)) break;
        }
    }

    public static class SteamClient
    {
        internal static SteamAPIWarningMessageHook_t warningHook;
        /// <summary>
        /// The hook is only kept and never called here, unlike Steamworks.NET, where the Steam
        /// client passes its warning messages to it.
        /// </summary>
        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t _function) => warningHook = _function;
    }

    public static class SteamUserStats
    {
        static Dictionary<string, bool> achievements;
        static string StoreFile => Path.Combine(Dispatch.Folder(""), "achievements.json");
        static Dictionary<string, bool> Stored() => File.Exists(StoreFile)
            ? JsonSerializer.Deserialize<Dictionary<string, bool>>(File.ReadAllText(StoreFile)) : new Dictionary<string, bool>();

        /// <summary>Loads the stored achievements; UserStatsReceived_t follows at RunCallbacks.</summary>
        public static bool RequestCurrentStats()
        {
            achievements = Stored();
            Dispatch.Post(new UserStatsReceived_t { m_eResult = EResult.k_EResultOK }, false);
            return true;
        }
        public static bool GetAchievement(string _name, out bool _achieved)
        {
            _achieved = false;
            if (achievements == null) return false;
            // Any name answers true here (not achieved for one never set), while Steam returns
            // false for a name not defined for the app; SetAchievement likewise accepts any name.
            achievements.TryGetValue(_name, out _achieved);
            return true;
        }
        public static bool SetAchievement(string _name) { if (achievements == null) return false; achievements[_name] = true; return true; }

        /// <summary>Writes the local achievements to the store; each newly stored unlock raises UserAchievementStored_t.</summary>
        public static bool StoreStats()
        {
            if (achievements == null) return false;
            var stored = Stored();
            File.WriteAllText(StoreFile, JsonSerializer.Serialize(achievements));
            Dispatch.Post(new UserStatsStored_t { m_eResult = EResult.k_EResultOK }, false);
            foreach (var a in achievements.Where(a => a.Value && !(stored.TryGetValue(a.Key, out var was) && was)))
                Dispatch.Post(new UserAchievementStored_t { m_rgchAchievementName = a.Key }, false);
            return true;
        }
        public static bool ResetAllStats(bool _achievementsToo)
        {
            if (_achievementsToo) { File.Delete(StoreFile); achievements = null; }
            return true;
        }
    }

    public static class SteamApps
    {
        /// <summary>For tests only: DLC the user owns (all else answers "not owned").</summary>
        public static readonly HashSet<AppId_t> TestOwnedDlc = new HashSet<AppId_t>();
        /// <summary>For tests only: the game was launched through Steam by a user who owns it (else the launch and licence checks refuse).</summary>
        public static bool TestLaunchedByOwner;
        public static bool BIsDlcInstalled(AppId_t _appID) => TestOwnedDlc.Contains(_appID);
        /// <summary>
        /// Only owned DLC is counted here; Steam's GetDLCCount counts all of the app's DLC, owned
        /// or not.
        /// </summary>
        public static int GetDLCCount() => TestOwnedDlc.Count;
        public static bool BGetDLCDataByIndex(int _index, out AppId_t _appID, out bool _available, out string _name, int _nameBufferSize)
        {
            bool ok = _index >= 0 && _index < TestOwnedDlc.Count;
            _appID = ok ? TestOwnedDlc.ElementAt(_index) : default;
            _available = ok;
            // The name is made from the id and _nameBufferSize is ignored; Steam gives the DLC's
            // store name, cut to the buffer size.
            _name = ok ? "DLC " + _appID : "";
            return ok;
        }
    }

    public static class SteamUtils
    {
        static string enteredText;
        /// <summary>The stand-in runs on a desktop.</summary>
        public static bool IsSteamRunningOnSteamDeck() => false;
        public static bool ShowGamepadTextInput(EGamepadTextInputMode _inputMode, EGamepadTextInputLineMode _lineMode, string _description, uint _maxChars, string _existingText)
        {
            // No text input is shown: the text handed back is _existingText, and no
            // GamepadTextInputDismissed_t is ever posted, whereas Steam posts it when the player
            // closes the input.
            enteredText = _existingText;
            return true;
        }
        public static bool GetEnteredGamepadTextInput(out string _text, uint _length)
        {
            _text = enteredText ?? "";
            if (_text.Length > _length) _text = _text.Substring(0, (int)_length);
            return enteredText != null;
        }
    }

    public static class SteamFriends
    {
        public static void ActivateGameOverlayToWebPage(string _url)
        {
            // _url is ignored and no page is shown; only the overlay's activation is reported, as
            // Steam would report it.
            Dispatch.Post(new GameOverlayActivated_t { m_bActive = 1 }, false);
        }
        /// <summary>The player closes the overlay (a test's call, as Shift+Tab in Steam).</summary>
        public static void TestCloseOverlay() => Dispatch.Post(new GameOverlayActivated_t { m_bActive = 0 }, false);
    }
}
