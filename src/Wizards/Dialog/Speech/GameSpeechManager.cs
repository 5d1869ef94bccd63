/*
 * Two speech systems share one queue-based design. CasualSpeechState plays a casual script's lines
 * in the background: each Update runs the script, then, once any start delay has passed, advances
 * when the bubble has finished and its hold ran out or the player clicked, and clears its dialog
 * when nothing remains. GameSpeechManager is a saved singleton that owns the current
 * GameSpeechScript and forwards messages to it; in GameSpeech mode it shows one line at a time on
 * a canvas, centers the camera and turns wizards toward each speaker, and advances only on player
 * input. When its queue runs dry it sends speechProgressedMessage, destroys the canvas and
 * restores the previous mode. Both queues also carry Invoke actions that run when they are
 * dequeued.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Wizards.SaveSystem;
using Wizards.People;
using Wizards.Controls;


namespace Wizards.Dialog.Speech {
    /// <summary>
    /// The script's stage is kept on the script itself and is read and written through Stage.
    /// </summary>
    public class CasualSpeechState {
        public readonly CasualSpeechScript script;

        /// <summary>
        /// Set when a speaker turns out missing or down, or by MarkComplete; Reset clears it.
        /// </summary>
        public bool completed;
        public Queue<SpeechQueueEntry> queue;
        public SpeechQueueEntry? currentLine;
        public bool waitingForBubble;
        public ManualTimer autoAdvanceTimer; // if a line has been said but it has a duration then we need to wait til the end of the duration to say the next one 
        /// <summary>
        /// Restarted with each line's hold; a click can cut a line short only once this timer
        /// completes.
        /// </summary>
        public ManualTimer allowInterruptTimer;

        public string SaveName { get { return script.saveName; } }
        public int Stage { get { return script.stage; } set { script.stage = value; } }

        /// <summary>
        /// True while anything of this speech is showing, still typing or still queued.
        /// </summary>
        public bool IsVisible { get { return currentLine.HasValue || queue.Count > 0 || waitingForBubble; } }

        /// <summary>
        /// While running it blocks both advancing and clearing in Update; scripts start it from
        /// PlaySpeech through SetSpeechDelay.
        /// </summary>
        private ManualTimer speechDelay = new ManualTimer(0.2f);

        public CasualSpeechState(CasualSpeechScript _script) {
            script = _script;
            completed = false;
            queue = new Queue<SpeechQueueEntry>();
            currentLine = null;
            waitingForBubble = false;
            autoAdvanceTimer = new ManualTimer(0f);
            allowInterruptTimer = new ManualTimer(0.5f, true);
        }

        /// <summary>
        /// Also sets the script's stage back to 0 through Stage, so the script itself starts over,
        /// not just the playback.
        /// </summary>
        public void Reset() {
            completed = false;
            Stage = 0;
            currentLine = null;
            queue.Clear();
            waitingForBubble = false;
            autoAdvanceTimer.Stop();
            allowInterruptTimer.Stop();
        }

        /// <summary>
        /// The script's Update runs every frame, even during the speech delay. A line is fetched
        /// when there is none, or when its bubble is done and autoAdvanceTimer completed; otherwise
        /// a MenuClick release, once allowInterruptTimer completes and click priority is granted,
        /// forces autoAdvanceTimer complete so the next frame advances.
        /// </summary>
        public void Update(GameSpeechCanvas _canvas) {
            script.Update(this);

            if (!speechDelay.IsRunning()) {
                if (currentLine == null || ((!waitingForBubble) && autoAdvanceTimer.Complete && !speechDelay.IsRunning()))
                    GetNextLine(_canvas);
                else if (!waitingForBubble && allowInterruptTimer.Complete && Managers.ClickPriority.Request(ClickPriority.dialogProgressPriority)) {
                    if (Managers.Input.ControlUp("MenuClick")) {
                        allowInterruptTimer.Stop();
                        autoAdvanceTimer.SetComplete();
                    }
                }

                // Runs in the same Update that moves past the last line, since GetNextLine leaves
                // currentLine null with an empty queue.
                if (currentLine == null && !waitingForBubble && queue.Count == 0) {
                    _canvas.ClearDialogFor(this);
                }
            }
        }

        

        /// <summary>
        /// Entries whose GetLine returns null are skipped; Invoke entries always return null, so
        /// their action runs here, in queue order, and never reaches the speaker check. A null
        /// speaker, or one not alive without speakWhileDown, ends the whole speech: for a queue of
        /// A by a living speaker, B by a missing one, then C, A shows, B clears the queue and sets
        /// completed, and C never plays. With instant dialog speed the line's hold starts now;
        /// otherwise the canvas calls SpeechBubbleDone when typing ends.
        /// </summary>
        private void GetNextLine(GameSpeechCanvas _canvas) {
            autoAdvanceTimer.Stop();
            allowInterruptTimer.Stop();
            currentLine = null;

            while (currentLine == null && queue.Count > 0) {
                currentLine = queue.Dequeue();
                if (currentLine != null) {
                    if (currentLine.Value.GetLine() == null) {
                        currentLine = null;
                    }
                }
            }

            if (currentLine != null) {
                if (currentLine.Value.speaker == null || ((!currentLine.Value.speaker.Alive()) && (!currentLine.Value.speakWhileDown))) {
                    currentLine = null;
                    queue.Clear();
                    completed = true;
                    _canvas.ClearDialogFor(this);
                }
                // check if the speaker is dead, then skip the line and clear queue. we're done!
                else if (Managers.DialogSpeed.InstantDialogSpeed) {
                    _canvas.AddLine(this, currentLine.Value.GetLine(), currentLine.Value.speaker, SpeechBubbleDone, true);
                    waitingForBubble = false;
                    Managers.Sound.PlaySound(Managers.Sound.typeWriterClack, SoundType.Dialogue);
                    autoAdvanceTimer.SetAndStart(currentLine.Value.duration);
                    allowInterruptTimer.Start();
                } else {
                    _canvas.AddLine(this, currentLine.Value.GetLine(), currentLine.Value.speaker, SpeechBubbleDone, false);
                    waitingForBubble = true;
                }
            }
        }

        public void Say(Person _speaker, string _text, float _duration, bool _speakWhileDown = false) {
            queue.Enqueue(new SpeechQueueEntry(_speaker, _text, _duration, _speakWhileDown));
        }

        public void SetSpeechDelay(float delay) {
            speechDelay.SetAndStart(delay);
        }

        /// <summary>
        /// The speaker is resolved when queued, not when shown, so a character missing now gives a
        /// null speaker that ends the speech when reached.
        /// </summary>
        public void Say(CharacterNames _name, string _text, float _duration, bool _speakWhileDown = false) {
            Person speaker = Managers.Characters.FindCharacterInGameplay(_name);
            Say(speaker, _text, _duration, _speakWhileDown);
        }

        /// <summary>
        /// Queued like a line and run when GetNextLine reaches it.
        /// </summary>
        public void Invoke(Action _action) {
            queue.Enqueue(new SpeechQueueEntry(_action));
        }

        public void MarkComplete() {
            completed = true;
        }

        /// <summary>
        /// Callback handed to the canvas. A positive duration starts the hold and the interrupt
        /// window; a duration of 0 or less marks auto-advance complete, so the next Update moves on
        /// at once.
        /// </summary>
        public void SpeechBubbleDone() {
            waitingForBubble = false;
            if (currentLine != null && currentLine.Value.duration > 0f) {

                autoAdvanceTimer.SetAndStart(currentLine.Value.duration);
                allowInterruptTimer.Start();
            } else {
                autoAdvanceTimer.SetComplete();
            }            
        }

        /// <summary>
        /// An entry is a fixed line, a line produced later by a Func, or an action that yields no
        /// line.
        /// </summary>
        public struct SpeechQueueEntry {
            public readonly Person speaker;
            private string line; // going to store the result of the function here to avoid repeat calls
            public readonly float duration;
            public readonly bool speakWhileDown;
            private Func<string> stringAction;

            public SpeechQueueEntry(Person _speaker, string _line, float _duration, bool _speakWhileDown) {
                speaker = _speaker;
                line = _line;
                duration = _duration;
                stringAction = null;
                speakWhileDown = _speakWhileDown;
            }

            /// <summary>
            /// The action is wrapped to return null, so GetNextLine runs it and then discards the
            /// entry.
            /// </summary>
            public SpeechQueueEntry(Action _action, float _duration = 0f) {
                speaker = null;
                line = null;
                speakWhileDown = false;
                duration = _duration;
                stringAction = () => { _action(); return null; };
            }

            public SpeechQueueEntry(Person _speaker, Func<string> _action, float _duration, bool _speakWhileDown) {
                speaker = _speaker;
                line = null;
                duration = _duration;
                stringAction = _action;
                speakWhileDown = _speakWhileDown;
            }
            /// <summary>
            /// Runs the Func at most once for this struct value, clearing it and keeping the
            /// result; a null result means the entry has no visible line.
            /// </summary>
            public string GetLine() {
                if (stringAction != null) {
                    line = stringAction();
                    stringAction = null;
                }
                return line;
            }
        }

    }

    

    /// <summary>
    /// Holds at most one GameSpeechScript in currentScript; saving and loading restore it by
    /// displayName together with its stage.
    /// </summary>
    public class GameSpeechManager :SingletonSaveBehaviour, ISaveableComponent {
        #region Singleton

        public override string SaveName { get { return "SpeechManager"; } }
        public override SaveModes SaveMode { get { return SaveModes.LevelAndTurnState; } }


        #endregion

        public GameSpeechCanvas canvasPrefab;
        public GameSpeechCanvas canvas { get; private set; }

        public bool completed { get; set; }


        private Queue<SpeechQueueEntry> queue;
        private HashSet<CharacterNames> conversationNames; // people speaking in the current conversation. for deciding who should listen but not speak

        private SpeechQueueEntry? currentLine;
        private bool waitingForBubble;
        private ManualTimer autoAdvanceTimer = new ManualTimer(2f); // if a line has been said but it has a duration then we need to wait til the end of the duration to say the next one 
        private ManualTimer startupTimer; // if we said speech that shouldn't take effect immediately, we can skip to game mode and wait a while before actually starting

        public Mode.Modes restoreMode;

        /// <summary>
        /// EndGameSpeech clears it along with the time pause.
        /// </summary>
        public bool pauseTilComplete; // speech last longer than dialog a lot of the time. will be used to pause the game until the speech script says it's free

        [Tooltip("How near the center of the screen a speaking character should be. Value is (roughly) a fraction of the screen height")]
        public float gameSpeechCentering;
        #region Script Logic

        // vars that cover multiple scripts

        // trigger stuff
        public GameSpeechScript currentScript;

        // array of all possible scripts
        public List<GameSpeechScript> allScripts = new List<GameSpeechScript>();

        // message things
        public static Message livArriveMessage = new Message();
        public static Message livSnaredMessage = new Message();
        public static Message livTakenMessage = new Message();
        public static Message livDeadMessage = new Message();
        public static Message zanShotLivMessage = new Message();
        public static Message hostageDeadMessage = new Message();
        public static Message readyToBlinkOutMessage = new Message();
        public static Message blinkOutMessage = new Message();
        public static Message reinforcementDoorMessage = new Message(); // first door message om train2 level
        public static Message speechProgressedMessage = new Message(); // to let certain levels know that a speech script has moved on
        public static Message bossKilled = new Message(); // for boss speech
        public static Message attackedShrublord = new Message(); // for the speech where Liv asks Bori to follow the morph bolt
        public static Message jenEntersZansDream = new Message(); // for zan's conflict with herself
        public static Message livCheatedDeath = new Message();
        public static Message warlockSeesJen = new Message();
        public static Message allGlyphsPlaced = new Message();
        public static Message druidSeesPyro = new Message();

        #endregion

        /// <summary>
        /// Empty when no script is loaded; SaveData writes it only when a script exists.
        /// </summary>
        public string ScriptName {
            get {
                return currentScript == null ? "" : currentScript.displayName;
            }
        }

        /// <summary>
        /// Any script a save may name must be added to allScripts here, because LoadData searches
        /// only this list by displayName. A canvas already in the scene is reused; otherwise one is
        /// instantiated from canvasPrefab when GameSpeech mode first draws.
        /// </summary>
        protected override void Awake() {
            base.Awake();
            queue = new Queue<SpeechQueueEntry>();
            conversationNames = new HashSet<CharacterNames>();
            currentLine = null;

            startupTimer = new ManualTimer();

            if (canvas == null) {
                canvas = FindObjectOfType<GameSpeechCanvas>();
            }

            // init all scripts
            allScripts.Add(new Prologue1Speech());
            allScripts.Add(new Prologue2Speech());
            allScripts.Add(new Prologue3Speech());
            allScripts.Add(new WitchMeetsSeerSpeech());
            allScripts.Add(new MeleeEnemySpeech());
            allScripts.Add(new PrologueFinaleSpeech());
            allScripts.Add(new ReinforcementsSpeech());
            allScripts.Add(new WitchFreeformSpeech());
            allScripts.Add(new WitchPryoSpeech());
            allScripts.Add(new Archive1Speech());
            allScripts.Add(new PyroBossSpeech());
            allScripts.Add(new DreamIntroSpeech());
            allScripts.Add(new PrologueFlashbackSpeech());
            allScripts.Add(new Train2Speech());
            allScripts.Add(new TrainDoorSpeech());
            allScripts.Add(new TrainFinaleSpeech());
            allScripts.Add(new Streets1Speech());
            allScripts.Add(new Streets2Speech());
            allScripts.Add(new TheRecording4Speech());
            allScripts.Add(new BanksDream1Speech());
            allScripts.Add(new ZanDream3Speech());
            allScripts.Add(new SiegeCleric1Speech());
            allScripts.Add(new Ambush1Speech());
            allScripts.Add(new Ambush2Speech());
            allScripts.Add(new TwoTrains1Speech());
            allScripts.Add(new TwoTrains2Speech());
            allScripts.Add(new TwoTrains3Speech());
            allScripts.Add(new TwoTrains4Speech());
            allScripts.Add(new TwoTrains5Speech());
            allScripts.Add(new Vault2Speech());
            allScripts.Add(new Mines2Speech());
            allScripts.Add(new FinaleRooftopSpeech());
            allScripts.Add(new TestGameSpeech());

            // reset state - completed flag is still used for the turn classes tho
            completed = false;
        }

        /// <summary>
        /// A null script clears the current one without touching completed; a non-null one restarts
        /// at stage 0, so LoadData must apply the saved stage after calling this.
        /// </summary>
        public void LoadScript(GameSpeechScript script) {
            currentScript = script;
            Dev.Log("FlashbackStage", "loading script", script);
            if (currentScript != null) {
                currentScript.stage = 0;
                completed = false;
                Dev.Log("FlashbackStage", "success");
            }
        }

        /// <summary>
        /// Script logic runs only in Game or GameSpeech mode and the script is dropped while the
        /// level is in a flashback. Lines show only in GameSpeech mode outside photo mode, after
        /// any startup delay. With no current line the next is fetched at once; after that only a
        /// SkipLine or MenuSelect release advances, once the bubble has finished typing and click
        /// priority is granted.
        /// </summary>
        private void Update() {
            Dev.Log("FlashbackStage", "currentScript", currentScript);
            Dev.Log("scriptMode", Mode.mode);
            Dev.Log("SpeechSave", "gs man update");
            if (currentScript != null) {
                if (Mode.Game() || Mode.GameSpeech()) { // in the editor orange button will check every update
                    Dev.Log("scriptMode", "update checks pass");
                    if (Managers.Level.InFlashback) {
                        Dev.Log("FlashbackStage", "nulling cos missionslsect");
                        currentScript = null;
                        // this is gettin heavy handed but it fixes the huge number of timing related issues with a script starting while the scene
                        // opens in, and then causing it to continue running without being prompted - perhaps it's 
                        // a cause of increasing the delay on the triggered flashback, not sure exactly what's going on
                        /// ok this is silly, the whole thing is silly. it's to avoid the script being triggered by the flashback prompt start
                    } else {
                        Dev.Log("FlashbackStage", "calling update");
                        currentScript.Update();
                    }

                }
                
            }
            

            if (Mode.GameSpeech() && !Managers.UI.photoMode) {
                Dev.Log("SpeechSave", "GameSpeech mode");
                if (canvas == null) {
                    canvas = Instantiate(canvasPrefab);
                }

                if (!canvas.CanvasEnabled)
                    canvas.CanvasEnabled = true;

                if (!startupTimer.started || startupTimer.Complete) {
                    bool progress = false;
                    if (currentLine == null) {
                        GetNextLine();
                    }else if (!waitingForBubble && Managers.ClickPriority.Request(ClickPriority.dialogProgressPriority)) {

                        if (Managers.Input.ControlUp("SkipLine") || Managers.Input.ControlUp("MenuSelect")) {
                            progress = true;
                        }
                    }

                    // On the final advance GetNextLine calls EndGameSpeech, which also sends
                    // speechProgressedMessage, so the script receives that message twice for that
                    // input.
                    if (progress) {
                        GetNextLine();
                        Dev.Log("PrologueFinish", "sending speechprogress");
                        HandleMessage(speechProgressedMessage);
                    }

                    // completed turns true once the bubble is done and the queue is empty, while
                    // the last line can still be on screen.
                    if (!completed) {
                        if (!waitingForBubble && queue.Count <= 0) {
                            // end dialog
                            completed = true;
                        }
                    }
                }
            } else {
                // Leaving GameSpeech mode or entering photo mode hides the canvas without
                // destroying it.
                if (canvas != null)
                    canvas.CanvasEnabled = false;
            }
        }

        /// <summary>
        /// Without a current script the message is dropped, not kept for a later script.
        /// </summary>
        public void HandleMessage(Message message) {
            if (currentScript != null) {
                Dev.Log("PrologueFinish", "handling message", message, "currentscipt not null");
                currentScript.HandleMessage(message);
            }
        }

        /// <summary>
        /// Action entries run and are skipped as in CasualSpeechState. A speaker not found in
        /// gameplay does not end the speech here: camera and facing are skipped but the line still
        /// shows under the entry's character. An exhausted queue ends the speech.
        /// </summary>
        private void GetNextLine() {
            autoAdvanceTimer.Stop();
            currentLine = null;

            while (currentLine == null && queue.Count > 0) {
                currentLine = queue.Dequeue();
                if (currentLine != null) {
                    if (currentLine.Value.GetLine() == null) {
                        currentLine = null;
                    }
                }
            }

            if (currentLine != null) {
                
                Dev.Log("CenterFast", "GetNextLine", currentLine);

                Person speaker = Managers.Characters.FindCharacterInGameplay(currentLine.Value.character);
                if (speaker != null) {
                    if (currentScript == null || currentScript.moveCameraToSpeaker)
                        CenterCameraOnPerson(speaker.classSO.character);

                    // Every living person friendly to the Wizards allegiance turns toward the
                    // speaker's grid position.
                    GridPosition inFront = speaker.gridPosition;

                    foreach (Person person in Lists.LivingPeopleFriendlyToAllegiance(Allegiance.Wizards)) {
                        person.TurnToFacePosition(inFront);
                    }
                }


                if (Managers.DialogSpeed.InstantDialogSpeed) {
                    canvas.AddLine(currentLine.Value.GetLine(), currentLine.Value.character, true);
                    waitingForBubble = false;
                    Managers.Sound.PlaySound(Managers.Sound.typeWriterClack, SoundType.Dialogue);
                } else {
                    canvas.AddLine(currentLine.Value.GetLine(), currentLine.Value.character, false);
                    waitingForBubble = true;
                }
            } else {
                EndGameSpeech();
            }
        }

        /// <summary>
        /// Moves the camera only as far as needed: with r = DefaultCameraHeight ×
        /// gameSpeechCentering, a look position further than r from the speaker is pulled to the
        /// point r from the speaker toward the old look position. With height 10 and centering 0.3,
        /// r is 3, so a look position 8 units away ends 3 units from the speaker. Nearer look
        /// positions stay; rotation and zoom reset regardless, and the credits camera is left
        /// alone.
        /// </summary>
        private void CenterCameraOnPerson (CharacterNames _character) {
            Dev.Log("CenterFast", "centering on", _character);
            Person person = Managers.Characters.FindCharacterInGameplay(_character);
            if (person != null) {
                if (!Managers.Level.usingCreditsCamera) {
                    

                    Managers.Camera.ResetCameraRotation();
                    Managers.Camera.ResetCameraZoom();

                    if (Dev.GroundDistance(Managers.Camera.lookPosition, person.transform.position) > Managers.Camera.DefaultCameraHeight * gameSpeechCentering) {
                        Vector3 approximateFocus = Vector3.MoveTowards(person.transform.position, Managers.Camera.lookPosition, Managers.Camera.DefaultCameraHeight * gameSpeechCentering);
                        Managers.Camera.SetCameraLookPosition(approximateFocus, false);
                    }



                }
            }
        }

        /// <summary>
        /// The mode switches now, but Update shows no line until the delay completes.
        /// </summary>
        public void StartWithDelay(float _delay = 1f) {
            startupTimer.SetAndStart(_delay);
            Mode.ChangeToGameSpeech();
        }

        /// <summary>
        /// Each Say switches to GameSpeech mode, so queuing the first line is enough to start a
        /// conversation.
        /// </summary>
        public void Say(CharacterNames _speaker, string _text) {
            queue.Enqueue(new SpeechQueueEntry(_speaker, _text));
            conversationNames.Add(_speaker);
            Mode.ChangeToGameSpeech();
        }
        
        public void Invoke(Action _action) {
            queue.Enqueue(new SpeechQueueEntry(_action));
            Mode.ChangeToGameSpeech();
        }

        /// <summary>
        /// Clears the typing flag so player input can advance past the line.
        /// </summary>
        public void SpeechBubbleDone() {
            waitingForBubble = false;
            autoAdvanceTimer.Start();
        }

        /// <summary>
        /// The script is notified before the reset; then restoreMode is reinstated and the pause
        /// flags cleared.
        /// </summary>
        public void EndGameSpeech() {
            HandleMessage(speechProgressedMessage);
            ResetSpeech();
            Mode.RestoreMode(restoreMode);
            Managers.Time.paused = false;
            pauseTilComplete = false;
        }

        
        /// <summary>
        /// The canvas is destroyed, not hidden, so the next GameSpeech Update instantiates a fresh
        /// one from canvasPrefab.
        /// </summary>
        private void ResetSpeech() {
            currentLine = null;
            autoAdvanceTimer.Stop();
            waitingForBubble = false;
            queue.Clear();
            if (canvas != null) {

                canvas.gameObject.SetActive(false);
                Destroy(canvas.gameObject);
                canvas = null;
            }
        }

        /// <summary>
        /// With no current script nothing is written beyond base data, so LoadData reads the "None"
        /// default and leaves no script loaded.
        /// </summary>
        public override void SaveData(IDataBlockRecorder writer) {
            base.SaveData(writer);

            if (currentScript != null) {
                Dev.Log("SpeechSave", "saving scriptname", ScriptName);
                writer.WriteData("ScriptName", ScriptName);

                // it saves the stage to the level globals because SpeechManager is a multilevel singleton
                // stage should be saved to the turnstate so it jumps back when you ctrl z - also it will overwrite itself to zero every time you load
                // into a level because that first 'SaveData' shows the state before it was loaded
                // need it to only save when the savemanager is turnstate saving
                // It would be smarter to set the speech stage up ahead of time, but I don't see a datablockrecorder that doesn't save down to the level immediately
                // also I anticipate this changing a lot

                if (!Managers.Save.savingTurnState && currentScript.stage > 0) {
                    // should be going into the turnstate list it's currently saving to
                    Dev.LogError("speech manager is about to save its instructions completed count of", currentScript.stage, "but save manager is not just saving turn state - might be saving it to the level itself!");
                    writer.WriteData("stage", 0);
                } else {
                    writer.WriteData("stage", currentScript.stage);
                }
            }
        }

        /// <summary>
        /// Load first wipes any playing speech and the current script. The saved name is matched
        /// against displayName in allScripts, first match winning; an unknown name logs an error
        /// and leaves no script.
        /// </summary>
        public override void LoadData(DataBlock data) {
            ResetSpeech();
            base.LoadData(data);
           

            Dev.Log("SpeechSave", "currentScript nulled by load");
            currentScript = null;
            string newScriptName = data.GetValueOrDefault("ScriptName", "None");
            Dev.Log("SpeechSave", "scriptName loaded", newScriptName);
            if (newScriptName != "None") {

                foreach (GameSpeechScript script in allScripts) {
                    if (script.displayName == newScriptName) {
                        LoadScript(script);
                        Dev.Log("SpeechSave", newScriptName, "found in list");
                        break;
                    }
                }

                if (currentScript == null) {
                    Dev.LogError("Couldn't find speech script with name", newScriptName);
                } else {

                    currentScript.stage = data.GetIntValueOrDefault("stage", 0);
                    Dev.Log("SpeechSave", "loaded stage", currentScript.stage);
                }
            }
            Dev.Log("SpeechSave", "currentScript at end of loading", currentScript);
        }

        /// <summary>
        /// Same scheme as the casual entry but keyed by CharacterNames, with speakers looked up
        /// when the line is shown; action entries use CharacterNames.None.
        /// </summary>
        public struct SpeechQueueEntry {
            public readonly CharacterNames character;
            private string line; // going to store the result of the function here to avoid repeat calls
            private Func<string> stringAction;

            public SpeechQueueEntry(CharacterNames _character, string _line) {
                character = _character;
                line = _line;
                stringAction = null;
            }

            public SpeechQueueEntry(Action _action) {
                character = CharacterNames.None;
                line = null;
                stringAction = () => { _action(); return null; };
            }

            public SpeechQueueEntry(CharacterNames _character, Func<string> _action) {
                character = _character;
                line = null;
                stringAction = _action;
            }

            public string GetLine() {
                if (stringAction != null) {
                    line = stringAction();
                    stringAction = null;
                }
                return line;
            }
        }
    }
}
