/*
 * Shows a conversation as a scrolling column of speech bubbles, with a separate panel of player
 * choice buttons. Awake gathers every child bubble as a template, maps each by its lower-cased
 * speaker tag, and fills the player and NPC defaults if they are unset. Initialize then records
 * the panel's resting height, and the scrolling code measures against it. AddLine and
 * AddStageDirection pick a template and go through AddSpeechBubble, which instantiates it into
 * conversationPanel, appends it to speechBubbles and rebuilds the layout. The removal methods trim
 * that list from its end or clear it, deactivating each object before Destroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ink.Runtime;
using TMPro;
using UnityEngine.Serialization;
using UnityEngine;
using UnityEngine.UI;
using Wizards.People;
using Wizards.UI;
using Wizards.Controls;

namespace Wizards.Dialog
{
    // manage the conversation. Call it's methods to add and remove lines etc
    public class ConversationCanvas : MonoBehaviour, IConversationCanvas
    {
        [Tooltip("Makes this available for Breach Conversations in the Level Editor, can still be used for Dialog Scenes as well")]
        public bool isBreachConversation = false;
        [Tooltip("Used to save the correct canvas in level for Breach Conversation, must be unique")]
        public string saveName;
        public bool clickToEnd = true;
        /// <summary>
        /// False while Managers.Conversation.paused, even when clickToEnd is set.
        /// </summary>
        public bool ClickToEnd => clickToEnd && !Managers.Conversation.paused; // hides end prompt but it's still possible to spam through if moving

        [Header("UI Components")]
        public RectTransform conversationPanel; // the conversation panel in the scroll view that lines are added to
        public RectTransform choicesPanel; // the area in which conversation choice buttons should appear in to be edited by animation
        /// <summary>
        /// Built in Awake around choicesPanel; MoveMouseOutOfChoices asks it whether the pointer is
        /// over that panel.
        /// </summary>
        MouseOverCheck choicesPanelMouseOver;
        public GameObject endButton;
        public GameObject resetScrollButton;
        
        public Grower clickPrompt;
        public Image clickPromptImage;

        [Header("Conversation Styles")]
        [SerializeField] private bool previewPlayerChoices = false; // if resolved and unresolved lines use the same speakertag for the player when they have a choice to make, effectively putting their unresolved line under the choice options but in the conversation, it acts as a preview of their line. more information
        public bool PreviewPlayerChoices => previewPlayerChoices;

        public GameObject choiceBubblePrefab; // what we instantiate as a button for a diegetic dialog choice
        /// <summary>
        /// Stored as a fraction of Screen.height so the resting position follows resolution
        /// changes: setting 540 on a 1080-high screen stores 0.5, which reads back as 360 at 720
        /// high.
        /// </summary>
        private float screenRelativeInitialY;
        private float InitialY
        {
            get => screenRelativeInitialY * Screen.height;
            set => screenRelativeInitialY = value / Screen.height;
        }
        // available unlockable bubble types that we can use to display lines
        public ConversationSpeechBubble playerSpeechBubble;
        public ConversationSpeechBubble defaultNonPlayerSpeechBubble;
        public ConversationSpeechBubble stageDirectionBubble;

        public List<ConversationSpeechBubble> additionalSpeechBubbles;

        GameObject IConversationCanvas.gameObject => base.gameObject;

        /// <summary>
        /// Keys are lower-cased speakerTags, but the lookups in AddLine, AddStageDirection and
        /// ValidSpeakerTag use the tag as given, so a tag matches only when passed in lowercase.
        /// </summary>
        Dictionary<string, ConversationSpeechBubble> speechBubbleMap = new Dictionary<string, ConversationSpeechBubble>();

        /// <summary>
        /// Bubbles in display order, so the last element is the newest; SpeechBubbleCount,
        /// RemoveLatestBubble and RewindToCount all rely on this.
        /// </summary>
        private List<ConversationSpeechBubble> speechBubbles = new List<ConversationSpeechBubble>();

        /// <summary>
        /// AddChoice also uses this count to stagger when each new button appears.
        /// </summary>
        private List<DialogChoiceButton> currentChoices = new List<DialogChoiceButton>(); // the unskipped choices that our player can make

        Canvas canvas;
        TextMeshProUGUI endButtonText;

        public bool CanvasEnabled
        {
            get => canvas.enabled;
            set => canvas.enabled = value;
        }

        // accessors
        public string PlayerTag => playerSpeechBubble == null ? null : playerSpeechBubble.speakerTag.ToLowerInvariant();
        public string NonPlayerTag => defaultNonPlayerSpeechBubble == null ? null : defaultNonPlayerSpeechBubble.speakerTag.ToLowerInvariant();

        /// <summary>
        /// Null when the player bubble has no class asset, otherwise that class's signatureColour.
        /// </summary>
        public Color? PlayerSpeechColor => (playerSpeechBubble.optionalClassSO == null) ? (Color?)null : playerSpeechBubble.optionalClassSO.signatureColour;

        public int SpeechBubbleCount => speechBubbles.Count;
        /// <summary>
        /// Compares the panel's current y with the recorded resting y, within a tolerance of
        /// 0.0001.
        /// </summary>
        public bool DialogIsScrolled => !Dev.ApproximatelyEqual(conversationPanel.position.y, InitialY, 0.0001f);

        /// <summary>
        /// Always set after Awake, which adds a CanvasGroup if none exists;
        /// ConversationCanvasCycler fades canvases through its alpha.
        /// </summary>
        public CanvasGroup canvasGroup { get; private set; }

        /// <summary>
        /// Replaces the inspector list with every child bubble, inactive ones included. The first
        /// child becomes the player bubble if none is assigned, and the next different one becomes
        /// the NPC default. For example, children A, B and C with nothing assigned make A the
        /// player and B the NPC, and all three go into the map. A bubble assigned in the inspector
        /// that is not a child is never mapped.
        /// </summary>
        void Awake()
        {
            if (saveName == "") { Dev.LogWarning("Canvas has no savename"); }
            additionalSpeechBubbles.Clear();
            additionalSpeechBubbles.AddRange(GetComponentsInChildren<ConversationSpeechBubble>(true));
            Dev.Log("BubbleMap", "added bubbles, list is now:", additionalSpeechBubbles);
            foreach (var bubble in additionalSpeechBubbles)
            {
                if (playerSpeechBubble == null)
                {
                    playerSpeechBubble = bubble;
                    Dev.Log("BubbleMap", "player bubble assigned", bubble);
                } else if (defaultNonPlayerSpeechBubble == null && playerSpeechBubble != bubble)
                {
                    defaultNonPlayerSpeechBubble = bubble;
                    Dev.Log("BubbleMap", "npc bubble assigned", bubble);
                }

                Dev.Log("BubbleMap", "adding", bubble);
                AddSpeechBubbleToMap(bubble);
                Dev.Log("BubbleAssignment", "bubble added to map", bubble);
            }

            canvas = GetComponent<Canvas>();
            endButtonText = endButton.GetComponentInChildren<TextMeshProUGUI>();
            canvasGroup = GetComponent<CanvasGroup>();
            if (canvasGroup == null) { canvasGroup = gameObject.AddComponent<CanvasGroup>(); }
            choicesPanelMouseOver = new MouseOverCheck(choicesPanel);
            // Hides whatever children already sit under the panel in the scene.
            foreach (RectTransform child in conversationPanel) { child.gameObject.SetActive(false); }
            // Starts disabled; callers turn it on through CanvasEnabled.
            CanvasEnabled = false;
            clickPrompt.On = false;
        }

        void Start()
        {
            Initialize();
        }

        /// <summary>
        /// Guarded by initialYSet, so the call from Start becomes a no-op after the cycler has
        /// already called it. The layout is rebuilt first so the recorded y reflects the laid-out
        /// panel.
        /// </summary>
        public void Initialize()
        {
            if (!initialYSet)
            {
                UpdateLayout();
                InitialY = conversationPanel.transform.position.y;
                initialYSet = true;
            }
        }

        public void DestroyCanvas()
        {
            gameObject.SetActive(false);
            Destroy(gameObject);
        }

        void AddSpeechBubbleToMap(ConversationSpeechBubble _bubble)
        {
            string key = _bubble.speakerTag.ToLowerInvariant();
            // On a duplicate tag the first bubble is kept and the later one is only logged.
            if (speechBubbleMap.ContainsKey(key)) { Dev.LogError("ConversationStyle", "AddSpeechBubbleToMap passed duplicate speakerTag:", _bubble.speakerTag); return; }
            speechBubbleMap.Add(key, _bubble);
            Dev.Log("BubbleMap", "adding tag", key);
        }

        /// <summary>
        /// Exact key match, with no lower-casing of _tag.
        /// </summary>
        public bool ValidSpeakerTag(string _tag)
        {
            return speechBubbleMap.ContainsKey(_tag);
        }

        /// <summary>
        /// Makes the end button visible, instantiates the template under the panel and gives it the
        /// speaking character's type sound (none when no class data is found). It then appends the
        /// bubble and rebuilds the layout so scroll checks see the new height.
        /// </summary>
        ConversationSpeechBubble AddSpeechBubble(ConversationSpeechBubble _prefab, string _line, string _speakerTag, bool _instant, bool _preview, bool _radio, SpeechBubble.TextSpeed _textSpeed)
        {
            endButton.SetActive(true);

            Dev.Log("SkipBubble", "AddSpeechBubble for line", _line);
            var newBubble = Instantiate(_prefab, conversationPanel);
            newBubble.gameObject.SetActive(true);
            // The canvas is inactive here when it is, for example, a non-current canvas of
            // ConversationCanvasCycler, so the bubble is added hidden.
            if (!gameObject.activeInHierarchy) { newBubble.SetHidden(); }

            CharacterNames characterNames = Managers.Conversation.GetCharacterForTag(_speakerTag);
            ClassData characterClass = Managers.Characters.GetClassData(characterNames);
            var typeSound = characterClass != null ? characterClass.typeSound : null;
            newBubble.SetText(_line, _instant, _textSpeed, typeSound);

            if (_preview) { newBubble.SetAsPreview(); }
            if (_radio) { newBubble.SetAsRadio(); }
            if (speechBubbles.Any()) { speechBubbles.Last().HideStalk(false); }

            speechBubbles.Add(newBubble);

            // resolve scroll position
            UpdateLayout();

            return newBubble;
        }

        public void AddLine(string _line, string _speakerTag, bool _instant, bool _preview, bool _radio, SpeechBubble.TextSpeed _textSpeed)
        {
            Dev.Log("SkipBubble", "addline to canvas for line", _line);
            // Falls back to this NPC template whenever the tag is null or not in the map.
            ConversationSpeechBubble prefab = defaultNonPlayerSpeechBubble; // start with NPC and look for it in the dictionary
            Dev.Log("SkipBubble", "speakertag", _speakerTag);
            if (speechBubbleMap == null) { Dev.LogError("speechbubble map is null"); }
            if (_speakerTag == null) { Dev.LogError("was passed null speakertag"); }
            if (_speakerTag != null && speechBubbleMap.ContainsKey(_speakerTag))
            {
                prefab = speechBubbleMap[_speakerTag];
                Dev.Log("DefaultSpeaker", "found in map, using prefab", prefab);
            }
            else // if canvas can't find that speaker tag or _speakerTag is null, use npc
            {
                Dev.LogWarning("ConversationCanvas", name, "can't find speaker for tag:", _speakerTag);
            }

            AddSpeechBubble(prefab, _line, _speakerTag, _instant, _preview, _radio, _textSpeed);
        }

        /// <summary>
        /// The alignment stays Center unless _center is false and the tag is mapped, in which case
        /// it copies that speaker's bubble alignment. The text is always shown instantly at the
        /// default speed.
        /// </summary>
        public void AddStageDirection(string _line, string _speakerTag, bool _center = false)
        {
            SpeechBubble.BubbleAlignment alignment = SpeechBubble.BubbleAlignment.Center;
            if (!_center && speechBubbleMap.ContainsKey(_speakerTag))
            {
                alignment = speechBubbleMap[_speakerTag].alignment;
            }
            var bubble = AddSpeechBubble(stageDirectionBubble, _line, _speakerTag, true, false, false, SpeechBubble.TextSpeed.Default);
            bubble.SetAsStageDirection(alignment);
        }

        /// <summary>
        /// Each new button waits 0.3 s times the number of existing buttons, so the third choice
        /// starts appearing at 0.6 s. When the speaker has no class data, the label takes the
        /// player bubble's optionalClassSO instead.
        /// </summary>
        public void AddChoice(Choice _choice, DialogChoiceButton.OnClickChoice selectChoice, DialogChoiceButton.OnHoverChoice hoverChoice, string _speakerTag, bool _moveOn)
        {
            ClassData characterClass = Managers.Characters.GetClassData(Managers.Conversation.GetCharacterForTag(_speakerTag));
            // button for available player options
            var newChoice = Instantiate(choiceBubblePrefab, choicesPanel).GetComponent<DialogChoiceButton>();
            Dev.Log("ChoiceAppear", "Addchoice");
            float appearTime = 0.3f;
            newChoice.AppearIn(appearTime * currentChoices.Count, appearTime);
            currentChoices.Add(newChoice);
            if (!(characterClass == null))
            {
                newChoice.SetLabel(_choice, selectChoice, hoverChoice, characterClass);
            }
            else // if speaking character has no class
            {
                // if it fetched characterClass as null cause it's not there, SetLabel won't try to get color from it, it'll take it as optional and use the speech bubble's color
                newChoice.SetLabel(_choice, selectChoice, hoverChoice, playerSpeechBubble.optionalClassSO);
            }
            if (_moveOn)
            {
                newChoice.myText.text += " [move on]";
            }
        }

        public void MoveMouseOutOfChoices()
        {
            if (choicesPanelMouseOver.Check()) // only if the mouse is in the choices panel do we kick it out
            {
                // Keeps x unchanged and sets y to 20 past the choices panel's screen top.
                InputManager.MousePosition = new Vector2(InputManager.MousePosition.x, choicesPanel.GetScreenTop() + 20f);
            }
        }
        
        public bool ShowingChoices => currentChoices.Any();

        /// <summary>
        /// Does something only in gamepad mode; _index must be within currentChoices.
        /// </summary>
        public void SelectChoice(int _index)
        {
            if (Managers.Input.GamepadMode)
            {
                currentChoices[_index].GetComponentInChildren<GamepadAnchor>()?.JumpToAnchor();
            }
        }

        public void ClearChoices() // destroys every current choice button
        {
            Dev.ForEachReversed(currentChoices, button =>
            {
                button.gameObject.SetActive(false);
                Destroy(button.gameObject);
            });
            currentChoices.Clear();
        }

        /// <summary>
        /// Needs at least one bubble, because Last() throws on an empty list.
        /// </summary>
        public void RemoveLatestBubble()
        {
            var latestBubble = speechBubbles.Last();
            speechBubbles.Remove(latestBubble);
            latestBubble.gameObject.SetActive(false);
            Destroy(latestBubble.gameObject);
        }

        /// <summary>
        /// Removes from the end until the count is no more than _count. For example, 7 bubbles
        /// rewound to 4 removes indices 6, 5 and 4; a _count at or above the current count changes
        /// nothing.
        /// </summary>
        public void RewindToCount(int _count)
        {
            while (speechBubbles.Count > _count)
            {
                var latestBubbleIndex = speechBubbles.Count - 1;
                speechBubbles[latestBubbleIndex].gameObject.SetActive(false);
                Destroy(speechBubbles[latestBubbleIndex].gameObject);
                speechBubbles.RemoveAt(latestBubbleIndex);
            }
        }

        /// <summary>
        /// Scrolls only when there is more than one bubble, moving the panel by -150 for a positive
        /// Zoom axis and +150 for a negative one.
        /// </summary>
        public void UpdateScrolling()
        {
            float _scrollSpeed = 150f;
            if (speechBubbles.Count > 1)
            {
                if (Managers.Input.AxisValue("Zoom") > 0f)
                {
                    conversationPanel.MoveY(-_scrollSpeed);
                }
                else if (Managers.Input.AxisValue("Zoom") < 0f)
                {
                    conversationPanel.MoveY(_scrollSpeed);
                }
            }

            // failsafe to keep bubbles from going too high...
            if (speechBubbles.Count > 0 && speechBubbles[0].transform.position.y < Screen.height / 2f)
            {
                float yDiff = Screen.height / 2f - speechBubbles[0].transform.position.y;
                conversationPanel.MoveY(yDiff);
            }

            // reset scroll position if below initial position
            if (conversationPanel.position.y > InitialY)
            {
                ResetScroll();
            }
            Dev.Log("InitialScroll", conversationPanel.position.y - InitialY);
            // Choices are hidden and the reset button is shown whenever the view is off its
            // resting position.
            if (DialogIsScrolled)
            {
                resetScrollButton.SetActive(true);
                choicesPanel.gameObject.SetActive(false);
            }
            else
            {
                resetScrollButton.SetActive(false);
                choicesPanel.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Moves the panel by the negative of its offset: at y 900 with a resting y of 700, it
        /// calls MoveY(-200).
        /// </summary>
        public void ResetScroll()
        {
            float yDiff = conversationPanel.position.y - InitialY;
            conversationPanel.MoveY(-yDiff);
        }

        /// <summary>
        /// Grows only the panel's height, through sizeDelta.
        /// </summary>
        public void AddHeight(float _height)
        {
            conversationPanel.sizeDelta += new Vector2(0, _height);
        }

        /// <summary>
        /// Rebuilds synchronously, so positions read right after this call are already current.
        /// </summary>
        public void UpdateLayout()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(conversationPanel);
        }

        /// <summary>
        /// Leaves choice buttons alone; ClearChoices handles those.
        /// </summary>
        public void ClearAllSpeechBubbles()
        {
            foreach (var speechBubble in speechBubbles)
            {
                speechBubble.gameObject.SetActive(false);
                Destroy(speechBubble.gameObject);
            }

            speechBubbles.Clear();
        }

        /// <summary>
        /// Chooses the gamepad or mouse sprite for the SkipLine binding only when showing the
        /// prompt.
        /// </summary>
        public void ShowClickPrompt(bool _show)
        {
            if (_show)
            {
                if (Managers.Input.GamepadMode)
                {
                    clickPromptImage.sprite = Managers.Input.GetBindingSprite("SkipLine", InputManager.Device.Gamepad);
                }
                else
                {
                    clickPromptImage.sprite = Managers.Input.GetBindingSprite("SkipLine", InputManager.Device.Mouse);
                }
            }
            clickPrompt.On = _show;
        }
        
        /// <summary>
        /// Set by Initialize the first time it runs, so InitialY is recorded only once.
        /// </summary>
        private bool initialYSet;
    }
}
