/*
 * Builds diagnostic text about the running game and sends player feedback and bug reports through
 * a TrelloService created in Awake from three serialized strings. InitializeTrello starts the
 * service's Initialize coroutine, and both send methods refuse with false until that has finished
 * or while a send is busy. Each report body joins a type or severity line, the player's text, a
 * fresh AppInfo snapshot and, if asked, the system info cached in Start, then hands it to a
 * service coroutine with an optional screenshot. The other report methods only log an error and
 * return false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class FeedbackManager : MonoBehaviour
{
    [SerializeField]
    private string trelloKey;
    [SerializeField]
    private string trelloToken;
    [SerializeField]
    private string trelloBoard;

    private TrelloService trello;

    /// <summary>
    /// These properties read the service's state, so they need Awake to have run first; Busy is
    /// also true before initialization, so callers can treat "not ready" the same as "busy".
    /// </summary>
    public bool Ready {get {return trello.initialized;}}
    public bool Busy {get {return !trello.initialized || trello.busy;}}
    public string ErrorMessage {get {return trello.errorMessage;}}
    /// <summary>
    /// Recomputed on each read, with the application version appended as a prefilled form field.
    /// </summary>
    public string feedbackLink
    {
        get
        {
            return "https://docs.google.com/forms/d/e/FEEDBACK_FORM_ID/viewform?usp=pp_url" +
            "&entry.1378046791=" + Application.version;
        }
    }

    void Awake()
    {
        // The service exists from Awake on, but it is not usable until InitializeTrello has been
        // called and its coroutine has finished.
        trello = new TrelloService(trelloKey, trelloToken, trelloBoard);
    }

    public void InitializeTrello()
    {
        // Retries are throttled: nothing starts while initialized or mid-attempt, or within 10
        // realtime seconds of the last error, so after an error at 30s a call at 35s does nothing
        // and one at 41s starts again.
        if(!trello.initialized && !trello.busy && trello.errorTime < Time.realtimeSinceStartup - 10)
        {
            StartCoroutine(trello.Initialize());
        }
    }

    /// <summary>
    /// Filled once in Start, since hardware details don't change during a run; a report built
    /// before Start appends nothing here, because concatenating a null string adds nothing.
    /// </summary>
    string systemInfo;

    void Start()
    {
        systemInfo = "\n\nSystem Info\n---" +
            "\nOS: " + SystemInfo.operatingSystem + " (" + SystemInfo.operatingSystemFamily + ")" +
            "\nProcessor: " + SystemInfo.processorType + "(" + SystemInfo.processorCount + " threads)" +
            "\nMemory: " + SystemInfo.systemMemorySize + "mb" +
            "\nGraphics API: " + SystemInfo.graphicsDeviceType +
            "\nGraphics Processor: " + SystemInfo.graphicsDeviceName +
            "\nGraphics Memory: " + SystemInfo.graphicsMemorySize + "mb" +
            "\nGraphics Vendor: " + SystemInfo.graphicsDeviceVendor + 
            "\nMax Tex Size: " + SystemInfo.maxTextureSize;
    }

    /// <summary>
    /// Rebuilt for every report because it records changing state such as run time, frame count,
    /// memory, scene, turn and level.
    /// </summary>
    private string AppInfo()
    {
        string output = "\n\nApplication Info\n---" +
            "\nVersion: " + Application.version +
            "\nUnity: " + Application.unityVersion +
            "\nQuality: \"" + QualitySettings.names[QualitySettings.GetQualityLevel()] +  "\"" +
            "\nResolution: " + Screen.currentResolution + " " + Screen.fullScreenMode +
            "\nSteam-Initialized: " + 
                (Managers.Steam.initialized ? 
                    ("Yes (" + Wizards.Steam.SteamManager.appID.ToString() + ")") : "No") +
            "\nTime Running: " + Time.realtimeSinceStartup.ToString("0.00") + "s (" + Time.frameCount + " frames)" +
            "\nMemory Used: " + ((float)GC.GetTotalMemory(false) / 1048576.0f).ToString("0.00") + "mb" +
            "\nScene: " + SceneManager.GetActiveScene().name;

        // Most manager sections are guarded by null checks, so scenes without those managers leave
        // the lines out rather than failing.
        if(Managers.InGameMenu != null)
        {
            output += "\n(Restore)Mode: " + Managers.InGameMenu.restoreMode;
        }
        if(Managers.Turn != null)
        {
            output += "\nTurn State: " + Managers.Turn.state;
            output += "\nUnit Is Acting: " + Managers.Turn.GetUnitIsActing();
        }
        if(Managers.Options != null)
        {
            output += "\nDifficulty: " + Managers.Options.difficultyMode;
        }
        // Stage and level always print a line, using "none" when there is nothing loaded.
        if(Managers.Stage != null && Managers.Stage.currentStage != null)
        {
            output += "\nStage: " + Managers.Stage.currentStage.stageID;
        }
        else
        {
            output += "\nStage: none";
        }
        if(Managers.Level != null && Managers.Level.currentFile != Wizards.SaveSystem.LevelFile.none)
        {
            output += "\nLevel: " + Managers.Level.currentFile.ShortName;
            // Shown 1-based, so 0 completed turns prints "Turn: 1".
            output += "\nTurn: " + (Managers.Turn.turnsCompleted + 1);
            output += "\nReturn Mode: " + Managers.Level.returnMode;
        }
        else
        {
            output += "\nLevel: none";
        }
        if(Managers.Perks != null)
        {
            output += "\nUsing Temp Perks: " + (Managers.Perks.UseTemporaryPerks ? "Yes" : "No");
        }
        if(Managers.Debug.DeveloperMode())
        {
            output += "\n***Developer Mode***";
        }
        if(Application.isEditor)
        {
            output += "\n***Running in Unity Editor***";
        }
        // The custom settings block is appended only in custom difficulty mode.
        if(Managers.Options != null && Managers.Options.difficultyMode == Difficulty.Mode.custom)
        {
            output += "\n\nCustom Difficulty Settings\n---\n" + 
            "Reinforcement Arrival: " + Managers.Options.reinforcementArrival + "\n" +
            "Reinforcement Total: " + Managers.Options.reinforcementTotal + "\n" +
            "Team Health: " + Managers.Options.TeamHealth + "\n" +
            "Starting Mana: " + Managers.Options.StartingMana + "\n" +
            "Mana From Objectives: " + Managers.Options.ManaFromObjectives + "\n" +
            "Actions Per Turn: " + Managers.Options.ActionsPerTurn;
        }

        return output;
    }

    /// <summary>
    /// Returns false without queuing anything when the service is not ready or is busy; true only
    /// means the upload coroutine was started, not that it succeeded.
    /// </summary>
    public bool SendFeedback(string _title, string _description, bool _attachScreenshot, bool _attachLogs, 
        TrelloService.FeedbackType _type, bool _includeSysInfo)
    {
        if(!trello.initialized || trello.busy)
        {
            return false;
        }
        // Build the body
        string body = "Type: " + FeedbackTypeString(_type) +
        "\n---\nSubmitted Text\n---" +
        _description + 
        AppInfo();

        if(_includeSysInfo)
        {
            body += systemInfo;
        }

        // The screenshot comes from Managers.Screenshot; the other branch passes null so the
        // report goes out without an image.
        if(_attachScreenshot)
        {
            StartCoroutine(trello.SendFeedbackReportRoutine(_title, body, 
                Managers.Screenshot.Screenshot, _attachLogs, _type));
        }
        else
        {
            StartCoroutine(trello.SendFeedbackReportRoutine(_title, body, 
                null, _attachLogs, _type));
        }
        return true;
    }

    /// <summary>
    /// Works the same way as SendFeedback, but labels the body with the severity enum's name
    /// instead of a feedback phrase.
    /// </summary>
    public bool SendBugReport(string _title, string _description, bool _attachScreenshot, bool _attachLogs, 
        TrelloService.BugSeverity _severity, bool _includeSysInfo)
    {
        if(!trello.initialized || trello.busy)
        {
            return false;
        }
        // Build the body
        string body = "Severity: " + _severity.ToString() +
        "\n---\nSubmitted Text\n---" +
        _description + 
        AppInfo();

        if(_includeSysInfo)
        {
            body += systemInfo;
        }

        if(_attachScreenshot)
        {
            StartCoroutine(trello.SendBugReportRoutine(_title, body, 
                Managers.Screenshot.Screenshot, _attachLogs, _severity));
        }
        else
        {
            StartCoroutine(trello.SendBugReportRoutine(_title, body,  
                null, _attachLogs, _severity));
        }
        return true;
    }

    /// <summary>
    /// Kept so existing callers still compile; like the three after it, it logs an error and
    /// returns false, so callers see the report as refused.
    /// </summary>
    public bool SendLevelProblemReport(string _levelName, 
        string _description, IEnumerable<string> _problems)
    {
        Dev.LogError("Trello", "SendLevelProblemReport no longer supported, ignoring");
        return false;
    }

    public bool SendDialogFeedbackReport(string _dialogName, 
        string _description, IEnumerable<string> _ratings)
    {
        Dev.LogError("Trello", "SendDialogFeedbackReport no longer supported, ignoring");
        return false;
    }

    public bool SendMusicFeedbackReport(string _trackName, string _levelName, 
        string _description, int _rating)
    {
        Dev.LogError("Trello", "SendMusicFeedbackReport no longer supported, ignoring");
        return false;
    }

    public bool SendPerkRatingFeedback(string _abilityFeedback, string _perkFeedback, 
        Dictionary<string, Wizards.UI.AbilityRating> _abilityRatings, 
        Dictionary<Wizards.Perks.CharacterPerk, Wizards.UI.PerkRatings> _perkRatings)
    {
        Dev.LogError("Trello", "SendPerkRatingFeedback no longer supported, ignoring");
        return false;
    }

    /// <summary>
    /// Turns the enum into the phrase players chose from; any value not listed falls back to
    /// "Unknown feedback type".
    /// </summary>
    public string FeedbackTypeString(TrelloService.FeedbackType _type)
    {
        switch(_type)
        {
            case TrelloService.FeedbackType.Like:
                return "Something I liked";
            case TrelloService.FeedbackType.Dislike:
                return "Something I didn't like";
            case TrelloService.FeedbackType.Confused:
                return "Something I didn't understand";
            case TrelloService.FeedbackType.Other:
                return "None of the above";
            default:
                return "Unknown feedback type";
        }
    }

    /// <summary>
    /// Matches each name to a FeedbackType by enum member name, ignoring case, so "LIKE" gives
    /// Like; names with no match are logged and skipped, so the result can be shorter than the
    /// input, and repeated names give repeated entries.
    /// </summary>
    private IEnumerable<TrelloService.FeedbackType> GetFeedbackTypesFromStrings(IEnumerable<string> _names)
    {
        List<TrelloService.FeedbackType> _types = new List<TrelloService.FeedbackType>();
        // Go through each name
        foreach(string _name in _names)
        {
            // Track where we found a match
            bool found = false;
            
            // Compare to each feedback type's string for a match
            foreach(TrelloService.FeedbackType _type in (TrelloService.FeedbackType[])Enum.GetValues(typeof(TrelloService.FeedbackType)))
            {
                // Both sides are lower-cased with the invariant culture, so the match is
                // case-insensitive and doesn't depend on the player's locale.
                if(_name.ToLowerInvariant() == _type.ToString().ToLowerInvariant())
                {
                    _types.Add(_type);
                    found = true;
                    // Stops at the first matching type, so each name adds at most one entry.
                    break;
                }
            }
            if(!found)
            {
                Dev.LogError("FeedbackManager", "Found no matching FeedbackType for field name:", _name);
            }
        }
        return _types;
    }
    
}
