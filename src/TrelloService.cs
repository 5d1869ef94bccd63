/*
 * Reports bugs and feedback from the game as cards on a Trello board through the DG.TrelloAPI
 * client. Initialize must finish first: it builds the client, selects the board, and makes sure
 * the two target lists and the labels used on cards exist, creating and re-fetching them as
 * needed. The two Send routines then create a card in the matching list, label it, and can attach
 * save files, logs and a screenshot. Every network step runs through TimeoutWrapper, which shares
 * one start time, the busy flag and the error fields across nested calls.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using DG.TrelloAPI;
using UnityEngine;

public class TrelloService {

    //PUBLIC
    public enum FeedbackType {
        /// <summary>
        /// The member names, not the numbers, become Trello label text through ToString, so
        /// renaming a member makes Initialize create a new label and new cards carry it.
        /// </summary>
        Like        = 0,
        Dislike     = 1,
        Neutral     = 2,
        Confused    = 3,
        Other       = 4
    }

    /// <summary>
    /// Each name is also used as a label; Initialize colours them green, yellow and red in this
    /// order.
    /// </summary>
    public enum BugSeverity {
        Minor       = 0,
        Moderate    = 1,
        Serious     = 2
    }

    //CONSTANTS
    private static readonly float timeout               = 60.0f;
    /// <summary>
    /// Names of the board lists that cards go into. Initialize matches lists by this exact text and
    /// creates either one if the board lacks it.
    /// </summary>
    private static readonly string bugList              = "Bug Reports";
    private static readonly string feedbackList         = "Feedback";

    //STATE
    private Trello trello;
    /// <summary>
    /// Credentials and board name for the client; board is only used to pick the current board once
    /// boards have been fetched.
    /// </summary>
    private readonly string key;
    private readonly string token;
    private readonly string board;

    //STATUS LOGIC
    public bool initialized { get; private set; }
    /// <summary>
    /// Set by the outermost TimeoutCoroutine for the length of a request chain; nested wrappers
    /// read it to know they are not the root.
    /// </summary>
    public bool busy        { get; private set; }
    public string errorMessage          { get; private set; }
    /// <summary>
    /// Holds float.MinValue while there is no error and the realtime of the failure otherwise,
    /// which is what NoError tests; errorMessage is reset at each root request, errorTime only by
    /// ClearError.
    /// </summary>
    public float errorTime              { get; private set; }
    /// <summary>
    /// Realtime when the current root request began. Every nested wrapper measures the timeout
    /// against it, so the 60 second budget covers the whole chain, not each step.
    /// </summary>
    private float requestStartTime;

    //CONSTRUCTOR
    public TrelloService(string _key, string _token, string _board) {
        // trello stays null until InitializeRoutine builds it, and card creation and the timeout
        // handler use it, so Initialize must be started before any report is sent.
        trello  = null;
        key     = _key;
        token   = _token;
        board   = _board;

        initialized = false;
        busy        = false;
        ClearError();
    }

    //PRIVATE
    private bool NoError => errorTime < 0.0f;

    /// <summary>
    /// Any recorded failure time is zero or more, so this negative sentinel keeps NoError true
    /// until a failure is recorded.
    /// </summary>
    private void ClearError() {
        errorMessage    = null;
        errorTime       = float.MinValue;
    }

    /// <summary>
    /// Returns the coroutine without running it; the caller must start it, and this outer wrapper
    /// becomes the root that owns busy and the timer.
    /// </summary>
    public IEnumerator Initialize() {
        return TimeoutWrapper(InitializeRoutine());
    }

    /// <summary>
    /// Each stage is gated on NoError, so the first failed or timed-out step skips everything after
    /// it and initialized stays false; it becomes true only after boards, lists and labels all load
    /// without error.
    /// </summary>
    private IEnumerator InitializeRoutine() {
        Dev.Log("Trello", "Initialization Starting");
        ClearError();
        busy            = true;

        trello = new Trello(key, token);

        // Boards must be fetched before SetCurrentBoard can select one by name.
        yield return TimeoutWrapper(trello.PopulateBoardsRoutine());
        if(NoError) {

            trello.SetCurrentBoard(board);

            yield return TimeoutWrapper(trello.PopulateListsRoutine());
            if(NoError) {

                // An error from either list upload shows up at the NoError check below; when a
                // list was added, the lists are fetched again so the cache matches the board.
                bool listChange = false;
                if (!trello.IsListCached(bugList)) {
                    TrelloList newList = trello.NewList(bugList);
                    yield return TimeoutWrapper(trello.UploadListRoutine(newList));
                    listChange = true;
                }
                if (!trello.IsListCached(feedbackList)) {
                    TrelloList newList = trello.NewList(feedbackList);
                    yield return TimeoutWrapper(trello.UploadListRoutine(newList));
                    listChange = true;
                }
                if (listChange) {
                    yield return TimeoutWrapper(trello.PopulateListsRoutine());
                }
                if(NoError){

                    yield return TimeoutWrapper(trello.PopulateLabelsRoutine());
                    if (NoError) {

                        // Each label is created only if no cached label has that name. The set
                        // covers the three severities, the five feedback types, the four
                        // difficulty modes and the running app version.
                        bool change = false;
                        if (!trello.IsLabelCached(BugSeverity.Minor.ToString())) {
                            TrelloLabel label = trello.NewLabel(BugSeverity.Minor.ToString(), TrelloLabel.Color.green);
                            yield return TimeoutWrapper(trello.UploadLabelRoutine(label));
                            change = true;
                        }
                        if (!trello.IsLabelCached(BugSeverity.Moderate.ToString())) {
                            TrelloLabel label = trello.NewLabel(BugSeverity.Moderate.ToString(), TrelloLabel.Color.yellow);
                            yield return TimeoutWrapper(trello.UploadLabelRoutine(label));
                            change = true;
                        }
                        if (!trello.IsLabelCached(BugSeverity.Serious.ToString())) {
                            TrelloLabel label = trello.NewLabel(BugSeverity.Serious.ToString(), TrelloLabel.Color.red);
                            yield return TimeoutWrapper(trello.UploadLabelRoutine(label));
                            change = true;
                        }
                        if (!trello.IsLabelCached(FeedbackType.Like.ToString())) {
                            TrelloLabel label = trello.NewLabel(FeedbackType.Like.ToString(), TrelloLabel.Color.green);
                            yield return TimeoutWrapper(trello.UploadLabelRoutine(label));
                            change = true;
                        }
                        if (!trello.IsLabelCached(FeedbackType.Dislike.ToString())) {
                            TrelloLabel label = trello.NewLabel(FeedbackType.Dislike.ToString(), TrelloLabel.Color.red);
                            yield return TimeoutWrapper(trello.UploadLabelRoutine(label));
                            change = true;
                        }
                        if (!trello.IsLabelCached(FeedbackType.Neutral.ToString())) {
                            TrelloLabel label = trello.NewLabel(FeedbackType.Neutral.ToString(), TrelloLabel.Color.none);
                            yield return TimeoutWrapper(trello.UploadLabelRoutine(label));
                            change = true;
                        }
                        if (!trello.IsLabelCached(FeedbackType.Confused.ToString())) {
                            TrelloLabel label = trello.NewLabel(FeedbackType.Confused.ToString(), TrelloLabel.Color.yellow);
                            yield return TimeoutWrapper(trello.UploadLabelRoutine(label));
                            change = true;
                        }
                        if (!trello.IsLabelCached(FeedbackType.Other.ToString())) {
                            TrelloLabel label = trello.NewLabel(FeedbackType.Other.ToString(), TrelloLabel.Color.purple);
                            yield return TimeoutWrapper(trello.UploadLabelRoutine(label));
                            change = true;
                        }

                        //Normal, hard, easy, custom
                        if (!trello.IsLabelCached(Difficulty.Mode.easy.Label())) {
                            TrelloLabel label = trello.NewLabel(Difficulty.Mode.easy.Label(), TrelloLabel.Color.green);
                            yield return TimeoutWrapper(trello.UploadLabelRoutine(label));
                            change = true;
                        }
                        if (!trello.IsLabelCached(Difficulty.Mode.normal.Label())) {
                            TrelloLabel label = trello.NewLabel(Difficulty.Mode.normal.Label(), TrelloLabel.Color.sky);
                            yield return TimeoutWrapper(trello.UploadLabelRoutine(label));
                            change = true;
                        }
                        if (!trello.IsLabelCached(Difficulty.Mode.hard.Label())) {
                            TrelloLabel label = trello.NewLabel(Difficulty.Mode.hard.Label(), TrelloLabel.Color.orange);
                            yield return TimeoutWrapper(trello.UploadLabelRoutine(label));
                            change = true;
                        }
                        if (!trello.IsLabelCached(Difficulty.Mode.custom.Label())) {
                            TrelloLabel label = trello.NewLabel(Difficulty.Mode.custom.Label(), TrelloLabel.Color.purple);
                            yield return TimeoutWrapper(trello.UploadLabelRoutine(label));
                            change = true;
                        }

                        //Version number labels
                        if(!trello.IsLabelCached(Application.version)){
                            TrelloLabel label = trello.NewLabel(Application.version, TrelloLabel.Color.none);
                            yield return TimeoutWrapper(trello.UploadLabelRoutine(label));
                            change = true;
                        }

                        // Re-fetching after any upload keeps the cached labels in step with the
                        // board.
                        if (change) {
                            yield return TimeoutWrapper(trello.PopulateLabelsRoutine());
                        }
                        if(NoError){
                            initialized = true;
                        }
                    }
                }
            }
        }

        // busy is cleared here as well as by the root wrapper when it ends.
        busy = false;
        if(NoError){
            Dev.Log("Trello", "Initialization Complete");
        }
        else {
            Dev.LogError("Trello", "Initialization Failed");
        }
    }

    /// <summary>
    /// Nesting is allowed. Only the wrapper that starts while busy is false resets the timer and
    /// error message. Inner wrappers forward values and add their own timeout and exception checks.
    /// </summary>
    private IEnumerator TimeoutWrapper(IEnumerator _inputRoutine) {
        TimeoutCoroutine timeoutRoutine = new TimeoutCoroutine(_inputRoutine);
        return timeoutRoutine.Run(this);
    }

    /// <summary>
    /// Forwards every value the wrapped routine yields and keeps the last one that is a T, so the
    /// caller can read it once the run ends. An example is a new card's id. If no T is yielded,
    /// result stays at its default.
    /// </summary>
    private class ResultCoroutine<T> {
        private readonly IEnumerator routine;
        public T result { get; private set; }
        public ResultCoroutine(IEnumerator _routine) {
            routine = _routine;
        }
        public IEnumerator Run() {
            while (routine.MoveNext()) {
                if (routine.Current is T) {
                    result = (T)routine.Current;
                }
                yield return routine.Current;
            }
        }
    }

    private class TimeoutCoroutine {
        private IEnumerator routine;
        public TimeoutCoroutine(IEnumerator _routine) {
            routine = _routine;
        }
        /// <summary>
        /// isRoot is decided on the first MoveNext, not when the wrapper is built, so a wrapper
        /// created inside a running chain already sees busy set.
        /// </summary>
        public IEnumerator Run(TrelloService _service) {

            //Is root?
            bool isRoot = !_service.busy;
            if(isRoot){
                _service.busy = true;
                _service.requestStartTime = Time.realtimeSinceStartup;
                _service.errorMessage = null;
            }

            //Run..
            while (routine != null) {
                // A TrelloException from the routine aborts the client's current request, records
                // the failure and ends this wrapper; other exception types are not caught here.
                bool catchException = false;
                try {
                    if (!routine.MoveNext()) {
                        break;
                    }
                }
                catch (DG.TrelloAPI.TrelloException e) {
                    Dev.LogError("Trello", "Caught Exception:", e.Message);
                    _service.trello.AbortCurrentRequest();
                    _service.errorMessage = "Request Failed.";
                    _service.errorTime = Time.realtimeSinceStartup;
                    routine = null;
                    catchException = true;
                }
                if (catchException) {
                    break;
                }
                // Checked after each step against the root's start time: with a start at 10 s of
                // realtime, any step finishing after 70 s ends the chain as timed out. Realtime
                // keeps the limit independent of the game's time scale.
                if (Time.realtimeSinceStartup > _service.requestStartTime + timeout) {
                    Dev.LogError("Trello", "Request timed out");
                    _service.trello.AbortCurrentRequest();
                    _service.errorMessage = "Request Failed.";
                    _service.errorTime = Time.realtimeSinceStartup;
                    routine = null;
                }
                else {
                    // The value is passed on unchanged, so the coroutine runner can still wait on
                    // nested routines and yield instructions.
                    yield return routine.Current;
                }
            }

            if(isRoot){
                _service.busy = false;
            }
        }
    }

    /// <summary>
    /// The feedback type's name becomes the card's label, so it has to match a label Initialize
    /// created; SendBugReportRoutine does the same with the severity.
    /// </summary>
    public IEnumerator SendFeedbackReportRoutine(string _title, string _description, Texture2D _screenshot, bool _attachLogs, FeedbackType _type) {
        Dev.Log("Trello", "Sending feedback");
        return TimeoutWrapper(CreateNewTrelloCard(_title, _description, feedbackList, _screenshot, _attachLogs, _type.ToString()));
    }
    public IEnumerator SendBugReportRoutine(string _title, string _description, Texture2D _screenshot, bool _attachLogs, BugSeverity _severity) {
        Dev.Log("Trello", "Sending bug report");
        return TimeoutWrapper(CreateNewTrelloCard(_title, _description, bugList, _screenshot, _attachLogs, _severity.ToString()));
    }
    /// <summary>
    /// Clears the previous error so NoError reflects only this card. The card is uploaded first,
    /// and its id is the last string the upload yields. Every attachment needs that id, so nothing
    /// is attached if the upload fails.
    /// </summary>
    private IEnumerator CreateNewTrelloCard(string _title, string _description, string _listName, Texture2D _screenshot, bool _attachLogs, string _label) {
        Dev.Log("Trello", "Creating new Trello Card");
        ClearError();

        List<string> labels = new List<string>() { _label, Application.version };
        // The difficulty label is added only when an options manager exists.
        if (Managers.Options != null) {
            labels.Add(Managers.Options.difficultyMode.Label());
        }

        TrelloCard newCard = trello.NewCard(_title, _description, _listName, labels.ToArray());
        ResultCoroutine<string> _newCardRoutine = new ResultCoroutine<string>(trello.UploadCardRoutine(newCard));
        yield return TimeoutWrapper(_newCardRoutine.Run());
        if (NoError) {
            string _cardId = _newCardRoutine.result;
            Dev.Log("Trello", "Created new card with ID:" + _cardId);

            // Each file is a separate step. A missing file is logged as a warning and skipped
            // without recording an error.
            if (_attachLogs) {
                Dev.Log("Trello", "Attaching Save & Log files:" + _cardId);
                // The latest save is optional; when there is no save file it is left out.
                string latestSaveFile = Managers.Save.GetLatestSaveFile();
                if (latestSaveFile != null) {
                    yield return TimeoutWrapper(AttachFileIfExists(_cardId, latestSaveFile, "latest_save.txt"));
                }
                yield return TimeoutWrapper(AttachFileIfExists(_cardId, Wizards.SaveSystem.SaveManager.progressFile, "Progress.txt"));
                yield return TimeoutWrapper(AttachFileIfExists(_cardId, Wizards.SaveSystem.SaveManager.permanentProgressFile, "UnlockProgress.txt"));
                yield return TimeoutWrapper(AttachFileIfExists(_cardId, Wizards.SaveSystem.SaveManager.optionsFile, "Options.txt"));
                yield return TimeoutWrapper(AttachFileIfExists(_cardId, Wizards.SaveSystem.SaveManager.localOptionsFile, "Options.local.txt"));
                yield return TimeoutWrapper(AttachFileIfExists(_cardId, Wizards.SaveSystem.SaveManager.mapFile, "MapData.txt"));
                yield return TimeoutWrapper(AttachFileIfExists(_cardId, Wizards.SaveSystem.SaveManager.eventLogFile, "EventLog.txt"));
                // Player logs are compressed with Dev.CompressFile and attached under the given
                // name with .gz appended.
                yield return TimeoutWrapper(CompressAndAttachFileIfExists(_cardId, Application.persistentDataPath + "/Player.log", "log.txt"));
                yield return TimeoutWrapper(CompressAndAttachFileIfExists(_cardId, Application.persistentDataPath + "/Player-prev.log", "prev-log.txt"));
            }

            if (_screenshot != null) {
                Dev.Log("Trello", "Attaching Screenshot:" + _cardId);
                yield return TimeoutWrapper(trello.SetUpAttachmentInCardRoutine(_cardId, "screenshot.jpg", _screenshot));
                yield return TimeoutWrapper(trello.RemoveCoverRoutine(_cardId));
            }

            Dev.Log("Trello", "Card Creation Complete");
        }
        else {
            Dev.LogError("Trello", "Card Creation Failed");
            busy = false;
        }
    }

    /// <summary>
    /// Yields the client's attachment routine, so the runner finishes it before this routine ends.
    /// </summary>
    private IEnumerator AttachFileIfExists(string _cardId, string _file, string _name) {
        if (File.Exists(_file)) {
            yield return trello.SetUpAttachmentInCardFromFileRoutine(_cardId, _name, _file);
        }
        else {
            Dev.LogWarning("Trello", "Cannot attach non-existant file:", _file);
        }
    }
    /// <summary>
    /// The compressed copy is a temporary file that is deleted after its upload. If compression
    /// produces no file, an error is logged and nothing is attached.
    /// </summary>
    private IEnumerator CompressAndAttachFileIfExists(string _cardId, string _file, string _name) {
        if (File.Exists(_file)) {
            string _compressed = Dev.CompressFile(_file);
            if (_compressed != null && File.Exists(_compressed)) {
                yield return trello.SetUpAttachmentInCardFromFileRoutine(_cardId, _name + ".gz", _compressed);
                File.Delete(_compressed);
            }
            else {
                Dev.LogError("Trello", "Compressing file failed:", _file);
            }
        }
        else {
            Dev.LogWarning("Trello", "Cannot attack non-existant file:", _file);
        }

        
    }


}
