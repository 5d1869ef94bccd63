/*
 * Runs Ink conversations on a conversation canvas, advancing lines on a timer or on the skip
 * control and finishing in one of four ways, chosen by the Start method that set the dialog up. A
 * Start or Load method picks the JSON source, either a TextAsset or a file on disk, and clears
 * conversationLoaded. The next Update then builds the Story in StartDialog. Each advance goes
 * through ProgressStory, then AddCurrentLine, which reads tags and posts a bubble, then
 * SpeechBubbleDone, which applies queued tag effects and arms autoAdvanceTimer. Hovering a choice
 * can preview its lines by pushing the Ink state onto a history stack and rewinding it afterwards.
 * Progress flags persist through SaveData and LoadData and are copied into matching Ink variables
 * when a story starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ink.Runtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using Wizards.People;
using Wizards.SaveSystem;
using Wizards.Stages;
using Wizards.UI;

namespace Wizards.Dialog
{
	public class ConversationManager : SaveProgressBehaviour, ISaveableComponent
	{
		//asset references
		[Header("Asset References")]
		public DialogFileListSO dialogFiles;
		/// <summary>
		/// Looked up by name in LoadConversationStyle; its midGameConversationCanvas is also
		/// accepted when the name equals that canvas's saveName.
		/// </summary>
		public ConversationCanvasListSO conversationStyles;
		/// <summary>
		/// Searched in order by GetCharacterForTag, so the earliest entry wins for a duplicate tag;
		/// the comparison is exact and case-sensitive, while speaker tags read from Ink are
		/// lowercased first.
		/// </summary>
		public List<TagMapEntry> characterTags;

		[Serializable]
		public struct TagMapEntry
		{
			//the ink tag used to denote a wizard's dialog lines
			public string tag;
			//which character this tag represents
			public CharacterNames character;
		}

		//track what should happen when dialog ends
		public enum EndConversationMode
		{
			/// <summary>
			/// EndConversation branches on this: DialogStage fades out and completes the stage,
			/// LevelIntro reports breachTagFound to the level manager, FinaleTurn returns to game
			/// mode, and Chat notifies the meta menu.
			/// </summary>
			DialogStage,
			LevelIntro,
			Chat,
			FinaleTurn
		}

		/// <summary>
		/// Set by each Start method; StartChat overwrites the DialogStage value that
		/// StartDialogStage writes.
		/// </summary>
		private EndConversationMode endMode;

		[Header("Timing")]
		public float baseDelay;
		/// <summary>
		/// Auto-advance wait is (baseDelay + perCharDelay × text length) × DelayMultiplier; e.g.
		/// base 1, per char 0.05 and a 40-character line give 3 at a multiplier of 1.
		/// </summary>
		public float perCharDelay;
		/// <summary>
		/// Wait before choices are shown once a line with pending choices finishes.
		/// </summary>
		public float choiceDelay;
		/// <summary>
		/// How long, in real time, KeepMouseOutOfChoices pushes the cursor away from new choices
		/// while hover is ignored.
		/// </summary>
		public float mouseAvoidChoiceDelay;
		/// <summary>
		/// Main pacing signal: once it is Complete, Update shows choices or continues the story,
		/// and SetComplete forces an immediate advance.
		/// </summary>
		private ManualTimer autoAdvanceTimer = new ManualTimer(0);
		/// <summary>
		/// Started from the scene's DialogStartDelay; while it runs, Update does nothing with the
		/// conversation except scrolling.
		/// </summary>
		private ManualTimer delayTimer = new ManualTimer(0, false);

		/// <summary>
		/// StartDialog prefers dialogJSON and reads dialogFileName from disk only when dialogJSON
		/// is null.
		/// </summary>
		private TextAsset dialogJSON;
		private string dialogFileName;
		private Story inkStory;
		/// <summary>
		/// Cleared by every load path; Update calls StartDialog when it sees false, so choosing a
		/// new file restarts the story on the next frame.
		/// </summary>
		private bool conversationLoaded = false;

		private string currentSpeakerTag;
		/// <summary>
		/// Only the five characters in SpeakerIsWizard are stored here; a playermanaloss tag
		/// targets this character.
		/// </summary>
		private CharacterNames lastWizardSpeaker = CharacterNames.None;
		/// <summary>
		/// Queued by tags and applied in SpeechBubbleDone, so the effect lands when the line
		/// finishes rather than when it starts.
		/// </summary>
		private CharacterNames willLoseMana = CharacterNames.None;
		private bool livWillBeShaken = false;
		/// <summary>
		/// True while preview lines are generated or rewound, so mana loss, the Shaken condition
		/// and the sparedliv flag come only from lines the player has committed to.
		/// </summary>
		private bool suppressTagEffects = false;

		/// <summary>
		/// True while a non-instant bubble is typing; it blocks skip input and the click prompt
		/// until SpeechBubbleDone clears it.
		/// </summary>
		private bool waitingForBubble = false;
		public bool waitingOnScroll { get; private set; }

		/// <summary>
		/// Passed to EndLevelDialog for level intros; reset only in StartDialog.
		/// </summary>
		private bool breachTagFound;

		private bool lineNoDelay = false;
		public IConversationCanvas canvas { get; private set; }

		public delegate void RecompileDelegate(string _name);
		/// <summary>
		/// Called with the dialog's base name when Reload is pressed in developer mode; without it
		/// the reload still rebuilds the story from the current source.
		/// </summary>
		public static RecompileDelegate recompileDelegate;

		public AnimationCurve speechBubbleHeightGrowCurve;
		public AnimationCurve speechBubbleWidthGrowCurve;

		[NonSerialized]
		private bool privatePaused = false;
		/// <summary>
		/// While paused, ProgressStory does nothing, Update ignores the timer and skip input, and
		/// ConvoRunning reports false.
		/// </summary>
		public bool paused
		{
			get
			{
				return privatePaused;
			}

			set
			{
				privatePaused = value;
				if (privatePaused)
				{
					Dev.Log("DlogPause", "Paused");
				}
			}
		}
		/// <summary>
		/// Set once Ink can neither continue nor offer choices: with manual advance, right after
		/// the last line is shown; with auto-advance, on the following ProgressStory.
		/// </summary>
		public bool completed { get; private set; }

		//set by load progress data or when a dialog is completed
		public string lastDialogFile { get; private set; }
		/// <summary>
		/// Knot path of the previous line, meaning the Ink path without its last segment, which
		/// UpdatePath compares against to detect a move to another knot.
		/// </summary>
		private string currentPath;

		private HashSet<string> saveProgressFlags = new HashSet<string>();
		public override string SaveName => "ConversationManager";

		public bool SkipRating => true;

		/// <summary>
		/// Snapshot for rolling back one step: the serialized Ink state, how many bubbles were on
		/// screen and who was speaking.
		/// </summary>
		public struct ConversationHistoryEntry
		{
			public string inkState;
			public int speechBubbleCount;
			public string characterTag;

			public ConversationHistoryEntry(string _inkState, int _speechBubbleCount, string _characterTag)
			{
				inkState = _inkState;
				speechBubbleCount = _speechBubbleCount;
				characterTag = _characterTag;
			}
		}

		/// <summary>
		/// Filled by RecordHistory during choice previews and, in developer mode, before each
		/// ProgressStory; ResetDialog clears it.
		/// </summary>
		private Stack<ConversationHistoryEntry> history = new Stack<ConversationHistoryEntry>();

		/// <summary>
		/// -1 means nothing is selected by keyboard or hover.
		/// </summary>
		public int selectedChoice { get; private set; } = -1;
		private int previewChoiceIndex = -1;
		/// <summary>
		/// Set by StartFinaleTurnDialog; StartDialog jumps to FinaleInkData.Path of this value once
		/// and then resets it to -1.
		/// </summary>
		private int jumpToHub = -1;

		/// <summary>
		/// After the skip control is held past holdTimeToSkipFast, Update forces an advance about
		/// every 0.1 seconds by completing the timer and winding the held time back to
		/// holdTimeToSkipFast.
		/// </summary>
		private float secondsSkipHeld = 0;
		private float holdTimeToSkipFast = 0.5f;
		public bool fastSkipping = false;

		/// <summary>
		/// These receive every tag that HandleTags does not recognise itself, by way of HandleTag.
		/// </summary>
		public ActiveList<TagHandler> tagHandlers = new ActiveList<TagHandler>(false);
		public ActiveList<ScriptedWaitForTag> scriptedTagHandlers = new ActiveList<ScriptedWaitForTag>(false);

		protected override void Awake()
		{
			base.Awake();

			completed = false;
			// A ConversationCanvasCycler is preferred over a plain ConversationCanvas when both
			// exist.
			if (canvas == null)
			{
				canvas = FindObjectOfType<ConversationCanvasCycler>();
			}
			if (canvas == null)
			{
				canvas = FindObjectOfType<ConversationCanvas>();
			}
			// Kept across scenes with the progress it saves: each scene's canvas and start delay are looked up as it loads.
			SceneManager.sceneLoaded += (_scene, _mode) =>
			{
				// Additive loads keep the current canvas; only a single-mode load replaces it and
				// re-reads the new scene's start delay.
				if (_mode == LoadSceneMode.Single)
				{
					canvas = (IConversationCanvas)FindObjectOfType<ConversationCanvasCycler>() ?? FindObjectOfType<ConversationCanvas>();
					Start();
				}
			};
		}

		private void Start()
		{
			// A scene without DialogStartDelay leaves delayTimer as it was.
			DialogStartDelay delay = FindObjectOfType<DialogStartDelay>();
			if (delay != null)
			{
				delayTimer.SetAndStart(delay.delayTime);
			}
		}

		public CharacterNames GetCharacterForTag(string _tag)
		{
			foreach (TagMapEntry entry in characterTags)
			{
				if (entry.tag == _tag)
				{
					return entry.character;
				}
			}
			return CharacterNames.None;
		}

		//tell ink to move on
		public void ProgressStory(bool _history = true)
		{
			// The _history flag takes effect only in developer mode, where each step is recorded
			// so a Reload can resume at the current line through StartDialog.
			if (!paused)
			{
				autoAdvanceTimer.Stop();

				if (inkStory.canContinue)
				{
					if (_history && Managers.Debug.DeveloperMode())
					{
						RecordHistory();
					}

					inkStory.Continue();
					AddCurrentLine();

					// Without auto-advance nothing else would fire after the last line, so
					// completion is flagged now; with auto-advance the next timer tick reaches the
					// else branch instead.
					if (!Managers.DialogSpeed.AutoAdvance && !inkStory.canContinue && inkStory.currentChoices.Count <= 0)
					{
						completed = true;
					}
				}
				else
				{
					if (inkStory.currentChoices.Count <= 0)
					{
						completed = true;
					}
				}
			}
		}

		/// <summary>
		/// Prefers the canvas's non-player tag, then its player tag, and returns an empty string
		/// when neither is set.
		/// </summary>
		private string GetDefaultSpeakerTag()
		{
			if (canvas.NonPlayerTag != null)
			{
				return canvas.NonPlayerTag;
			}
			else if (canvas.PlayerTag != null)
			{
				return canvas.PlayerTag;
			}
			else
			{
				Dev.LogError("Neither player nor npc bublbe vars got set, no default speaker");
				return "";
			}
		}

		/// <summary>
		/// Per-line flags: AddCurrentLine resets them before HandleTags sets them from the current
		/// line's tags.
		/// </summary>
		private bool lineStageDirection = false;
		private bool lineRadio = false;
		private bool stageDirectionCenter = false;
		private bool skipBubble = false;
		private bool noRatingTagFound;

		private SpeechBubble.TextSpeed lineTextSpeed;

		/// <summary>
		/// _instant shows the line in full at once; _preview marks lines added by PreviewChoice,
		/// which skip SpeechBubbleDone, so they arm no timer and apply no queued effects.
		/// </summary>
		private void AddCurrentLine(bool _instant = false, bool _preview = false)
		{
			Dev.Log("TriggerTiming", "AddCurrentLine");
			Dev.Log("InkText", inkStory.currentText);

			lineNoDelay = false;
			lineStageDirection = false;
			lineRadio = false;
			stageDirectionCenter = false;
			skipBubble = false;
			lineTextSpeed = SpeechBubble.TextSpeed.Default;

			// When the line is in a different knot than the previous one, the speaker falls back
			// to the default before tags can override it; within one knot, the previous speaker
			// carries over.
			if (UpdatePath())
			{
				currentSpeakerTag = GetDefaultSpeakerTag();
			}
			HandleTags();

			CharacterNames speakerName = GetCharacterForTag(currentSpeakerTag);
			if (SpeakerIsWizard(speakerName))
			{
				lastWizardSpeaker = speakerName;
			}

			// The instant-speed setting makes every line instant and plays the progress sound,
			// because no typing animation will mark the change.
			if (!_instant && Managers.DialogSpeed.InstantDialogSpeed)
			{
				_instant = true;
				Managers.Sound.PlaySound(Managers.Sound.dialogueProgressSound, SoundType.Dialogue);
			}

			string _text = inkStory.currentText;
			Dev.Log("SkipBubble", "skipbub is", skipBubble, "for line", _text);

			if (currentSpeakerTag == null)
			{
				Dev.LogError("currentSpeakerTag null in addcurrentline");
			}

			if (!string.IsNullOrWhiteSpace(_text))
			{
				// Stage directions are always instant. A skipbubble line posts nothing and, unless
				// instant, leaves waitingForBubble false and arms no timer.
				if (lineStageDirection)
				{
					canvas.AddStageDirection(_text, currentSpeakerTag, stageDirectionCenter);
					_instant = true;
				}
				else if (!skipBubble)
				{
					canvas.AddLine(_text, currentSpeakerTag, _instant, _preview, lineRadio, lineTextSpeed);
				}

				lineTextSpeed = SpeechBubble.TextSpeed.Default;

				// Instant lines finish now; other lines keep waitingForBubble set until
				// SpeechBubbleDone is called.
				if (_instant)
				{
					if (!_preview)
					{
						SpeechBubbleDone();
					}
				}
				else
				{
					if (!skipBubble)
					{
						waitingForBubble = true;
					}
				}
			}
			else
			{
				// Blank text, such as a line that only carries tags, posts nothing and finishes at
				// once.
				if (!_preview)
				{
					SpeechBubbleDone();
				}
			}
		}

		private static bool SpeakerIsWizard(CharacterNames _name)
		{
			return _name == CharacterNames.RiotPriest || _name == CharacterNames.WitchCop || _name == CharacterNames.NavySeer || _name == CharacterNames.NecroMedic || _name == CharacterNames.Druid;
		}

		/// <summary>
		/// Applies effects that tags queued on the finished line, then picks the wait before the
		/// next advance: none for nodelay unless instant speed is on, choiceDelay when choices are
		/// pending, a length-based delay under auto-advance, or no timer at all, leaving the player
		/// to press skip.
		/// </summary>
		public void SpeechBubbleDone()
		{
			if (willLoseMana != CharacterNames.None)
			{

				Person _wizard = Managers.Characters.FindCharacterInGameplay(willLoseMana);
				if (_wizard != null)
				{
					_wizard.FinaleLoseMana(1);
				}

				willLoseMana = CharacterNames.None;
			}

			if (livWillBeShaken)
			{
				Person liv = Managers.Characters.FindCharacterInGameplay(CharacterNames.Liv);
				if (liv != null)
				{
					liv.conditions.AddCondition("Shaken", 1);
				}

				livWillBeShaken = false;
			}

			if (lineNoDelay && !Managers.DialogSpeed.InstantDialogSpeed)
			{
				autoAdvanceTimer.SetComplete();
			}
			else if (inkStory.currentChoices.Count > 0)
			{
				autoAdvanceTimer.SetAndStart(choiceDelay);
			}
			else if (Managers.DialogSpeed.AutoAdvance)
			{
				float _delay = baseDelay + inkStory.currentText.Length * perCharDelay;
				autoAdvanceTimer.SetAndStart(_delay * Managers.DialogSpeed.DelayMultiplier);
			}
			else
			{
				autoAdvanceTimer.Stop();
			}

			waitingForBubble = false;
		}

		public void ShowChoices()
		{
			// Skipped while the canvas already shows choices, so calling it every frame the timer
			// stays complete adds them only once.
			if (inkStory.currentChoices.Count > 0 && !canvas.ShowingChoices)
			{
				ClearChoices();
				foreach (Choice _choice in inkStory.currentChoices)
				{
					canvas.AddChoice(
						_choice,
						SelectChoiceIndex,
						HoverChoiceHandler,
						GetChoiceSpeakerTag(_choice),
						GetChoiceTags(_choice).Contains("moveon")
						);
				}

				// Starts the cursor guard so a mouse resting where the choices appear does not
				// hover or preview one straight away.
				StartCoroutine(KeepMouseOutOfChoices());
			}
		}

		private bool runningKeepMouseOutOfChoices;

		/// <summary>
		/// Uses real time, so the guard lasts mouseAvoidChoiceDelay seconds regardless of time
		/// scale; it stops early if the canvas is gone.
		/// </summary>
		private IEnumerator KeepMouseOutOfChoices()
		{
			runningKeepMouseOutOfChoices = true;
			float _startTime = Time.realtimeSinceStartup;
			while (Time.realtimeSinceStartup < _startTime + mouseAvoidChoiceDelay)
			{
				if (canvas == null)
				{
					break;
				}
				canvas.MoveMouseOutOfChoices();
				yield return new WaitForEndOfFrame();
			}
			runningKeepMouseOutOfChoices = false;
		}

		/// <summary>
		/// Reads tags from the start of the choice's target container up to the first text value,
		/// so only tags before the choice's printed text count; all of them are lowercased.
		/// </summary>
		private IEnumerable<string> GetChoiceTags(Choice _choice)
		{
			return inkStory.PointerAtPath(_choice.targetPath).container.content
						.TakeWhile(_c => !(_c is StringValue))
						.OfType<Tag>()
						.Select(_t => _t.text.ToLowerInvariant());
		}

		private string GetChoiceSpeakerTag(Choice _choice)
		{
			// First tag the canvas accepts as a speaker, or null if there is none.
			return GetChoiceTags(_choice).FirstOrDefault(_t => canvas.ValidSpeakerTag(_t));
		}

		//Hook for parsing custom tags in the dialog
		private void HandleTags()
		{
			// Tags are lowercased before matching; a speaker tag replaces currentSpeakerTag, so
			// when a line has several speaker tags, the last one wins.
			foreach (string _tagFromStory in inkStory.currentTags)
			{
				string tag = _tagFromStory.ToLowerInvariant();

				if (canvas.ValidSpeakerTag(tag))
				{
					currentSpeakerTag = tag;
				}
				else if (tag == "breach")
				{
					breachTagFound = true;
				}
				else if (tag == "nodelay")
				{
					lineNoDelay = true;
				}
				else if (tag == "fast")
				{
					lineTextSpeed = SpeechBubble.TextSpeed.Fast;
				}
				else if (tag == "slow")
				{
					lineTextSpeed = SpeechBubble.TextSpeed.Slow;
				}
				else if (tag == "stage")
				{
					lineStageDirection = true;
				}
				else if (tag == "stagecenter")
				{
					lineStageDirection = true;
					stageDirectionCenter = true;
				}
				else if (tag == "clearhistory")
				{
					// Clears bubbles while the tags are read, before the current line is added.
					canvas.ClearAllSpeechBubbles();
				}
				else if (tag == "radio")
				{
					lineRadio = true;
				}
				else if (tag == "skipbubble")
				{
					skipBubble = true;
				}
				else if (tag == "playermanaloss")
				{
					if (!suppressTagEffects)
					{
						// Tags that change game state are ignored during previews and rewinds.
						willLoseMana = lastWizardSpeaker;
					}
				}
				else if (tag == "livmanaloss")
				{
					if (!suppressTagEffects)
					{
						livWillBeShaken = true;
					}
				}
				else if (tag == "witchcostume")
				{
					Dev.LogError(nameof(ConversationManager), "Found \"witchcostume\" tag, but it's no longer supported");
				}
				else if (tag == "livlives")
				{
					if (!suppressTagEffects)
					{
						// livlives and livdies toggle the sparedliv flag, which later stories
						// receive as a true Ink variable if they declare it.
						saveProgressFlags.Add("sparedliv");
					}
				}
				else if (tag == "livdies")
				{
					if (!suppressTagEffects)
					{
						saveProgressFlags.Remove("sparedliv");
					}
				}
				else if (tag == "norating")
				{
					noRatingTagFound = true;
				}
				else
				{
					// Any other tag goes to the registered handlers.
					HandleTag(tag);
				}
			}
		}

		/// <summary>
		/// Passes the tag to each TagHandler and then each ScriptedWaitForTag; because it is
		/// public, other code can raise tags the same way.
		/// </summary>
		public void HandleTag(string _tag)
		{
			foreach (TagHandler _handler in tagHandlers)
			{
				_handler.HandleTag(_tag);
			}

			foreach (ScriptedWaitForTag _handler in scriptedTagHandlers)
			{
				_handler.HandleTag(_tag);
			}
		}

		/// <summary>
		/// Reports false when there is no canvas, the canvas is hidden or the conversation is
		/// paused; it does not check whether a story is loaded.
		/// </summary>
		public bool ConvoRunning()
		{
			//There's no game or menus open currently
			if (canvas == null || !canvas.CanvasEnabled)
			{
				return false;
			}

			if (paused)
			{
				return false;
			}

			return true;
		}

		private int lastHoverFrame = -1;

		/// <summary>
		/// Per-frame driver. It runs only in dialogue mode with a dialog source and a canvas,
		/// outside photo mode, and otherwise hides the canvas. A running start delay holds
		/// everything; a scrolled view only reports waitingOnScroll. Otherwise it starts the story
		/// if needed, reacts to the timer or skip input, handles keyboard choice selection and ends
		/// the conversation on a skip after completion. Fast-skip tracking runs every frame.
		/// </summary>
		private void Update()
		{
			bool _pressingSkipButton = false;

			// Reset every frame; set again only while the view is scrolled and the conversation
			// would otherwise be idle.
			waitingOnScroll = false;

			Dev.Log("TriggerTiming", "<color=white>canvas.CanvasEnabled", canvas?.CanvasEnabled, "waitingForBubble", waitingForBubble, "paused", paused, "delayTimer.IsRunning()", delayTimer.IsRunning(), "</color>");
			//ConversationManager can co-exist with other "Mode" behavior
			if (Mode.Dialogue() && (dialogJSON != null || dialogFileName != null) && canvas != null && !Managers.UI.photoMode)
			{
				if (Managers.Input.ControlIsPressed("SkipLine"))
				{
					_pressingSkipButton = true;
				}

				canvas.CanvasEnabled = true;

				if (!delayTimer.IsRunning())
				{
					if (canvas.DialogIsScrolled)
					{
						//Manage the case where we have scrolled the screen because we hit a choice,
						//then un-scroll
						canvas.ShowClickPrompt(false);

						if (!waitingForBubble && (!autoAdvanceTimer.started || autoAdvanceTimer.Complete) && !completed && !paused)
						{
							waitingOnScroll = true;
						}
					}
					else
					{
						if (Managers.Debug.DeveloperMode())
						{
							if (conversationLoaded && Managers.Input.ControlDown("Reload"))
							{
								if (recompileDelegate == null)
								{
									Dev.LogWarning("Conversation", "Cannot recompile Ink, no recompile delegate assigned");
								}
								else
								{
									if (dialogJSON != null)
									{
										recompileDelegate(dialogJSON.name);
									}
									else
									{
										recompileDelegate(Path.GetFileNameWithoutExtension(dialogFileName));
									}
								}
								Dev.Log("Conversation", "Reloading conversation");
								// Clearing this makes the check below rebuild the story in this
								// same frame.
								conversationLoaded = false;
								canvas.RemoveLatestBubble();
							}
						}

						if (!conversationLoaded)
						{
							StartDialog();
						}

						bool _showClickPrompt = !waitingForBubble && !autoAdvanceTimer.started && !paused && !completed;
						canvas.ShowClickPrompt(_showClickPrompt);

						bool _progressStory = false;

						bool _completeCanvas = false;

						if (!paused)
						{
							Dev.Log("NoBubble", "autoAdvanceTimer.Complete: ", autoAdvanceTimer.Complete, "waitingForBubble", waitingForBubble);
							// A complete timer shows choices if there are any and otherwise
							// continues the story; failing that, the skip control advances only
							// once the bubble is done and this component wins click priority.
							if (autoAdvanceTimer.Complete)
							{
								//if not choices, progress story
								if (inkStory.currentChoices.Count > 0)
								{
									ShowChoices();
								}
								else
								{
									ProgressStory(true);
								}
							}
							else
							{
								if (!waitingForBubble && Managers.ClickPriority.Request(Wizards.Controls.ClickPriority.dialogProgressPriority) && Managers.Input.ControlDown("SkipLine"))
								{
									_progressStory = true;
								}
							}
							Dev.Log("NoBubble", "paused false, clicked to progress: " + _progressStory.ToString());
						}
						else
						{
							Dev.Log("NoBubble", "paused");
						}

						// Keyboard selection wraps: with 3 choices, previous from 0 gives
						// (0+3-1)%3 = 2 and next from 2 gives 0. With nothing selected, previous
						// starts at the last choice and next at the first.
						if (canvas.ShowingChoices)
						{
							if (selectedChoice == -1)
							{
								if (Managers.Input.ControlDown("SelectPrevAbility"))
								{
									selectedChoice = inkStory.currentChoices.Count - 1;
									canvas.SelectChoice(selectedChoice);
								}
								else if (Managers.Input.ControlDown("SelectNextAbility"))
								{
									selectedChoice = 0;
									canvas.SelectChoice(selectedChoice);
								}
							}
							else
							{
								if (Managers.Input.ControlDown("SelectPrevAbility"))
								{
									selectedChoice = (selectedChoice + inkStory.currentChoices.Count - 1) % inkStory.currentChoices.Count;
									canvas.SelectChoice(selectedChoice);
								}
								else if (Managers.Input.ControlDown("SelectNextAbility"))
								{
									selectedChoice = (selectedChoice + 1) % inkStory.currentChoices.Count;
									canvas.SelectChoice(selectedChoice);
								}
								else if (Managers.Input.ControlDown("MenuSelect"))
								{
									SelectChoiceIndex(selectedChoice);
								}
							}
						}
						else
						{
							// Reset whenever choices are hidden, so the next set starts
							// unselected.
							selectedChoice = -1;
						}

						if (_progressStory)
						{
							Dev.Log("NoBubble", "_clickedToProgress");
							// Skip only completes the timer; the advance itself happens on the
							// next frame's timer check.
							JumpToNextLine();

							// A skip pressed after completion ends the conversation when the
							// canvas allows ending on click.
							if (completed && (canvas.ClickToEnd || _completeCanvas))
							{
								//Hook for rating panel
								//If no panel exists, experience is unchanged
								DialogRatingPanel _panel = FindObjectOfType<DialogRatingPanel>();
								// Because SkipRating returns true, EndConversation is called even
								// when a rating panel exists.
								if (!SkipRating && _panel != null)
								{
									_panel.endButton.OverrideClickedOnce(true);
								}
								else
								{
									EndConversation();
								}
							}
						}
					}
				}

				if (canvas != null)
				{
					canvas.UpdateScrolling();
				}
			}
			else
			{
				if (canvas != null)
				{
					canvas.CanvasEnabled = false;
				}
			}

			fastSkipping = false;
			if (_pressingSkipButton)
			{
				Dev.Log("FastSkip", "Holding skip button for", secondsSkipHeld);
				secondsSkipHeld += Time.deltaTime;
				float _triggerTimeout = 0.1f;

				if (secondsSkipHeld > holdTimeToSkipFast)
				{
					fastSkipping = true;
					Dev.Log("FastSkip", "Enough, jumping to next line");
					// Example: a hold of 0.62 passes 0.6, so the timer completes and the held time
					// drops back to 0.5, and the next forced advance comes about 0.1 later.
					if (secondsSkipHeld > holdTimeToSkipFast + _triggerTimeout)
					{
						autoAdvanceTimer.SetComplete();
						secondsSkipHeld = holdTimeToSkipFast;
					}
				}
			}
			else
			{
				secondsSkipHeld = 0;
				Dev.Log("FastSkip", "not held, timer reset");
			}
		}

		public void JumpToNextLine()
		{
			autoAdvanceTimer.SetComplete();

			Managers.Sound.PlaySound(Managers.Sound.dialogueProgressSound, SoundType.Dialogue);
		}

		/// <summary>
		/// Resolves the prefab by list name or by the mid-game canvas's saveName; an unknown name
		/// logs an error and keeps the current canvas.
		/// </summary>
		public void LoadConversationStyle(string _styleName)
		{
			IConversationCanvas _canvasPrefab = null;
			//verify this name from the level file is valid
			//and set up our canvas with the appropriate prefab
			if (conversationStyles.ContainsName(_styleName))
			{
				_canvasPrefab = conversationStyles[_styleName];
			}
			else if (_styleName == conversationStyles.midGameConversationCanvas.saveName)
			{
				_canvasPrefab = conversationStyles.midGameConversationCanvas;
			}

			if (_canvasPrefab == null)
			{
				Dev.LogError(nameof(ConversationManager), "No ConversationCanvas prefab found for name:", _styleName);
				return;
			}

			//Destroy any existing conversation canvas instances
			foreach (IConversationCanvas _canvas in FindObjectsOfType<ConversationCanvas>().Union<IConversationCanvas>(FindObjectsOfType<MidGameConversationCanvas>()))
			{
				// Deactivated first because Destroy only takes effect at the end of the frame, so
				// the old canvas stops at once.
				_canvas.gameObject.SetActive(false);
				Destroy(_canvas.gameObject);
			}

			//Create the conversation canvas
			GameObject _uiObject = Instantiate(_canvasPrefab.gameObject);

			canvas = _uiObject.GetComponent<IConversationCanvas>();
		}

		public bool ProgressFlagSet(string _name)
		{
			return saveProgressFlags.Contains(_name);
		}

		/// <summary>
		/// Searches the level folder and its subfolders for .json files whose integer prefix, as
		/// read by Dev.GetIntegerPrefix, equals the level number, and returns the first match in
		/// enumeration order or null.
		/// </summary>
		public string GetDialogFileForLevel(LevelFile _file)
		{
			int _levelNumber = _file.LevelNumber;

			foreach (string file in Directory.EnumerateFiles(_file.FullFolderName, "*.json", SearchOption.AllDirectories))
			{
				if (Dev.GetIntegerPrefix(Path.GetFileName(file)) == _levelNumber)
				{
					return file;
				}
			}
			return null;
		}

		public bool LevelHasDialogFile(LevelFile _file)
		{
			return GetDialogFileForLevel(_file) != null;
		}

		/// <summary>
		/// An unknown name logs an error and leaves the previous source untouched; dialogFileName
		/// is not cleared, but dialogJSON takes precedence in StartDialog.
		/// </summary>
		public void LoadDialogFileByName(string _dialogName)
		{
			if (dialogFiles.ContainsName(_dialogName))
			{
				dialogJSON = dialogFiles[_dialogName];
				conversationLoaded = false;
			}
			else
			{
				Dev.LogError(nameof(ConversationManager), "No Dialog File found for name:", _dialogName);
			}
		}

		public void LoadDialogFileByLevel(LevelFile _level)
		{
			// Clears dialogJSON on success so StartDialog reads the file from disk; on a miss,
			// dialogFileName becomes null.
			dialogFileName = GetDialogFileForLevel(_level);
			if (dialogFileName != null)
			{
				dialogJSON = null;
				conversationLoaded = false;
			}
			else
			{
				Dev.LogError(nameof(ConversationManager), "No Dialog File found for level:", _level);
			}
		}

		public void StartLevelIntroDialog(string _dialogName, string _styleName)
		{
			// Order matters: ResetDialog clears history, the style creates the canvas, and then
			// the file is chosen; the story itself is built on the next Update.
			ResetDialog();
			LoadConversationStyle(_styleName);
			LoadDialogFileByName(_dialogName);
			endMode = EndConversationMode.LevelIntro;
			completed = false;
		}

		public void StartLevelIntroDialog(LevelFile _level, string _styleName)
		{
			ResetDialog();
			LoadConversationStyle(_styleName);
			LoadDialogFileByLevel(_level);
			endMode = EndConversationMode.LevelIntro;
			completed = false;
		}

		public void StartFinaleTurnDialog(string _dialogName, string _styleName, int _jumpToHub)
		{
			ResetDialog();
			LoadConversationStyle(_styleName);
			LoadDialogFileByName(_dialogName);
			jumpToHub = _jumpToHub;
			endMode = EndConversationMode.FinaleTurn;
			completed = false;
		}

		/// <summary>
		/// Keeps the current canvas and does not reset history; Animators are switched to always
		/// animate, so characters keep animating even when off-screen.
		/// </summary>
		public void StartDialogStage(TextAsset _dialogFile)
		{
			dialogJSON = _dialogFile;
			Dev.Log("DlogOverride", nameof(StartDialogStage), dialogJSON);
			conversationLoaded = false;
			endMode = EndConversationMode.DialogStage;
			completed = false;

			var _anims = FindObjectsOfType<Animator>();
			foreach (var _anim in _anims)
			{
				_anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
			}
		}

		public void StartChat(TextAsset _chatFile)
		{
			if (canvas == null)
			{
				// Falls back to any ConversationCanvas in the scene.
				canvas = FindObjectOfType<ConversationCanvas>();
			}
			StartDialogStage(_chatFile);
			endMode = EndConversationMode.Chat;
		}

		private void StartDialog()
		{
			//Record this dialog file as the last one we played
			if (dialogJSON != null)
			{
				lastDialogFile = dialogJSON.name;
				Managers.Save.SaveProgressData();
			}

			string jsonString = "";
			if (dialogJSON != null)
			{
				jsonString = dialogJSON.text;
			}
			else
			{
				jsonString = File.ReadAllText(dialogFileName);
			}

			inkStory = new Story(jsonString);
			conversationLoaded = true;

			// A saved flag is pushed into Ink only if the story declares a variable with that
			// name.
			foreach (string _flag in saveProgressFlags)
			{
				if (inkStory.variablesState.Contains(_flag))
				{
					inkStory.variablesState[_flag] = true;
				}
			}

			// A finale hub jump takes priority over loading finale dialog data and is consumed, so
			// a later restart begins normally.
			if (jumpToHub != -1)
			{
				inkStory.ChoosePathString(FinaleInkData.Path(jumpToHub), true);
				jumpToHub = -1;
			}
			else if (Managers.Level.isFinale)
			{
				Dev.Log("FinaleDialog", "Loading finale dialog data");
				//Look for the dialog file name
				if (dialogJSON != null)
				{
					Managers.Level.finaleDialog = FinaleDialogManager.FromDialogFile(dialogJSON.name);
				}
				else
				{
					Managers.Level.finaleDialog = FinaleDialogManager.FromFileName(dialogFileName);
				}
			}
			else
			{
				Dev.Log("FinaleDialog", "Level is NOT finale");
			}

			currentSpeakerTag = GetDefaultSpeakerTag();
			lastWizardSpeaker = CharacterNames.None;
			willLoseMana = CharacterNames.None;

			breachTagFound = false;
			lineNoDelay = false;
			noRatingTagFound = false;
			selectedChoice = -1;

			// A fresh conversation shows its first line after 0.5; after a developer reload, the
			// latest history entry is restored and the story continues from there.
			if (history.Count == 0)
			{
				autoAdvanceTimer.SetAndStart(0.5f);
			}
			else
			{
				RewindHistory();
				ProgressStory();
			}
		}

		/// <summary>
		/// Clears history and the canvas before branching on endMode; every mode except DialogStage
		/// destroys the canvas, leaving canvas null.
		/// </summary>
		public void EndConversation()
		{
			ResetDialog();
			canvas.ClearAllSpeechBubbles();
			canvas.ClearChoices();

			if (endMode == EndConversationMode.DialogStage)
			{
				StartCoroutine(EndDialogStageRoutine());
			}
			else if (endMode == EndConversationMode.LevelIntro)
			{
				DestroyCanvas();
				Managers.Level.EndLevelDialog(breachTagFound);
			}
			else if (endMode == EndConversationMode.FinaleTurn)
			{
				DestroyCanvas();
				Mode.ChangeToGameMode();
			}
			else if (endMode == EndConversationMode.Chat)
			{
				DestroyCanvas();
				Managers.MetaMenu.DialogEnded();
			}
		}

		/// <summary>
		/// Ends a chat without sending the Chat end notification.
		/// </summary>
		public void EndChatInterrupted()
		{
			ResetDialog();
			if (canvas != null)
			{
				DestroyCanvas();
			}
		}

		//allow the last line to fade out before advancing
		private IEnumerator EndDialogStageRoutine()
		{
			yield return Managers.Fade.FadeOut(-1);
			Managers.Stage.CompleteStageOfType(StageType.Dialog);
		}

		/// <summary>
		/// Leaves the Ink story, timers, endMode and conversationLoaded as they are; with
		/// currentPath null, the next UpdatePath reports no knot change.
		/// </summary>
		private void ResetDialog()
		{
			history.Clear();
			waitingForBubble = false;
			currentPath = null;
		}

		private void DestroyCanvas()
		{
			// Callers must make sure canvas is not null.
			canvas.DestroyCanvas();
			canvas = null;
		}

		public void ClearSpeechBubbles()
		{
			if (canvas != null)
			{
				canvas.ClearAllSpeechBubbles();
				// If a bubble was still typing, finishing it here arms the next advance, so the
				// conversation keeps moving.
				if (waitingForBubble)
				{
					SpeechBubbleDone();
				}
			}
		}

		private void ClearChoices()
		{
			ClearPreview();
			canvas.ClearChoices();
		}

		public void SelectChoiceIndex(int _index)
		{
			//clear the preview before preceeding
			ClearPreview();
			ClearChoices();
			inkStory.ChooseChoiceIndex(_index);
			//Assuming that the choices are only player choices...
			currentSpeakerTag = canvas.PlayerTag;
			ProgressStory();
			Dev.Log("InkChoices", "Progress story from choice selection");
		}


		private string GetPathPrefix()
		{
			//Assuming the final component of the path is 
			//a stitch identifier that we need to throw out to be able to
			//tell what knot we're currently in...
			string _fullPath = inkStory.state.currentPathString;
			if (_fullPath == null) { return null; }
			// Example: a path a.b.c gives a.b.
			return _fullPath.Substring(0, _fullPath.LastIndexOf('.'));
		}

		//returns whether the speaker has changed since the last time
		private bool UpdatePath()
		{
			//Stores the path to the current line of dialogue
			//with no stitch components
			string _path = GetPathPrefix();

			// The first line after ResetDialog reports no change because currentPath is null.
			bool __speakerChanged = _path != currentPath && currentPath != null;

			currentPath = _path;

			return __speakerChanged;
		}

		//display what the player would say before they've
		//actually committed to their choice, intended for
		//use as a mouseover effect
		public void PreviewChoice(int _index)
		{
			//if the same as the old index, treat as a
			//no-op
			if (previewChoiceIndex != _index)
			{
				//we remove the previous preview lines
				ClearPreview();

				//before choosing the specified choice,
				//we record the pre-choice state so we
				//can revisit it as needed
				RecordHistory();

				//tell ink to show us the result of this choice
				inkStory.ChooseChoiceIndex(_index);
				// Set after ChooseChoiceIndex so preview tags cannot cost mana or change flags; it
				// is cleared before the method returns.
				suppressTagEffects = true;

				//these lines are technically *after* the choice,
				//so we need to briefly progress the story one line
				//since we've asked ink to jump ahead without a
				//direct call to ProgressStory()
				if (inkStory.canContinue)
				{
					inkStory.Continue();
					currentSpeakerTag = canvas.PlayerTag;
					//needed to pick up on stage directions for previews
					HandleTags();
					// Added as an instant preview line, so SpeechBubbleDone is not called.
					AddCurrentLine(true, true);
				}
				// A second continuation shows the reply under the default speaker, so a preview
				// covers at most two lines.
				if (inkStory.canContinue)
				{
					inkStory.Continue();
					currentSpeakerTag = GetDefaultSpeakerTag();
					HandleTags();
					AddCurrentLine(true, true);
				}
				suppressTagEffects = false;

				previewChoiceIndex = _index;
			}
		}

		//remove any lines added when we called PreviewChoice
		public void ClearPreview()
		{
			if (previewChoiceIndex != -1)
			{
				//if there was a preview showing
				//remove the unconfirmed lines of dialog
				suppressTagEffects = true;
				// RewindHistory(false) restores the pre-choice Ink state and trims bubbles back to
				// the recorded count without re-adding a line.
				RewindHistory(false);
				suppressTagEffects = false;

				//reset index tracker
				previewChoiceIndex = -1;
			}
		}

		//this kind of like the speech bubble done function, but meant to be
		//called off an event tied to hover
		public void HoverChoiceHandler(int _index, bool _hovering)
		{
			// While the cursor guard runs, hover is ignored and any selection is dropped.
			if (runningKeepMouseOutOfChoices)
			{
				selectedChoice = -1;
				return;
			}

			if (_hovering)
			{
				selectedChoice = _index;
				lastHoverFrame = Time.frameCount;
			}
			else
			{
				// An exit reported in the same frame as a hover on another choice does not clear
				// the new selection.
				if (lastHoverFrame < Time.frameCount)
				{
					selectedChoice = -1;
				}
			}

			// Previews appear only when the canvas allows them.
			if (canvas.PreviewPlayerChoices)
			{
				Dev.Log("InkChoices", "Hover invoked:", _index, ", ", _hovering);
				if (_hovering)
				{
					PreviewChoice(_index);
				}
				else if (_index == previewChoiceIndex)
				{
					ClearPreview();
				}
			}
		}

		private void RecordHistory()
		{
			// Nothing is recorded while the canvas has no bubbles.
			if (canvas.SpeechBubbleCount > 0)
			{
				ConversationHistoryEntry _entry = new ConversationHistoryEntry(inkStory.state.ToJson(), canvas.SpeechBubbleCount, currentSpeakerTag);

				history.Push(_entry);
			}
		}

		//This only effectively rewinds a single dialogue line!

		//if false, leave the most recent history line as-is
		public void RewindHistory(bool _reloadLatest = true)
		{
			// Pops one snapshot. With _reloadLatest, bubbles are trimmed to one fewer than
			// recorded and the restored line is re-added instantly, e.g. an entry taken with 4
			// bubbles trims to 3 and re-adds the fourth; without it, bubbles go back to exactly
			// the recorded count.
			if (history.Count > 0)
			{
				ConversationHistoryEntry _entry = history.Pop();

				int _bubbleCount = Mathf.Max(0, _entry.speechBubbleCount);
				if (_reloadLatest)
				{
					_bubbleCount = Mathf.Max(0, _entry.speechBubbleCount - 1);
				}

				canvas.RewindToCount(_bubbleCount);

				inkStory.state.LoadJson(_entry.inkState);
				currentSpeakerTag = _entry.characterTag;

				// Replays the restored line's tags so the speaker and line flags match it.
				HandleTags();

				if (_reloadLatest)
				{
					AddCurrentLine(true);
				}
			}
		}

		///INHERITED FROM SAVEPROGRESSBEHAVIOR
		public override void ResetProgress()
		{
			// Clears only saved progress; a running conversation is not touched.
			lastDialogFile = "";
			saveProgressFlags.Clear();
		}

		///INHERITED FROM ISAVEABLECOMPONENT
		public void SaveData(IDataBlockRecorder _writer)
		{
			// Blank file names and empty flag sets are not written; LoadData treats missing
			// entries as empty.
			if (!string.IsNullOrWhiteSpace(lastDialogFile))
			{
				_writer.WriteData("lastDialogFile", lastDialogFile);
			}
			if (saveProgressFlags.Count > 0)
			{
				_writer.WriteComment("Saved Flags");
				foreach (string _flag in saveProgressFlags)
				{
					_writer.WriteListData("savedFlag", _flag);
				}
			}
		}

		///INHERITED FROM ISAVEABLECOMPONENT
		public void LoadData(DataBlock _data)
		{
			lastDialogFile = _data.GetValueOrDefault("lastDialogFile", "");
			// Replaces the flag set rather than merging into it.
			saveProgressFlags.Clear();
			if (_data.ContainsKey("savedFlag"))
			{
				DataList _dataList = _data.FindList("savedFlag");
				foreach (string _flag in _dataList)
				{
					saveProgressFlags.Add(_flag);
				}
			}
		}

		/// <summary>
		/// Nothing needs to happen after loading.
		/// </summary>
		public void FinishLoadingData() { }
	}
}
