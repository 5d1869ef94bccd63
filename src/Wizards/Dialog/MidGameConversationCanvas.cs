/*
 * Presents a mid-game conversation through the IConversationCanvas interface, showing only one
 * speech bubble at a time plus a row of choice buttons. Each new line destroys the previous
 * bubble. The speaker tag is resolved to a character, and the bubble is attached to that
 * character's in-game person when one exists; otherwise it is drawn centered in the character's
 * colour. When a bubble finishes, the conversation manager is notified. History, rewinding and
 * scrolling are not supported: those members do nothing or only log.
 */
using System.Collections.Generic;
using System.Linq;
using Ink.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Wizards.Controls;
using Wizards.People;

namespace Wizards.Dialog
{
    public class MidGameConversationCanvas : MonoBehaviour, IConversationCanvas
    {
        [Tooltip("Used to save the correct canvas in level for Breach Conversation, must be unique")]
        public string saveName;

        /// <summary>
        /// Exposed through ClickToEnd for the conversation system to read.
        /// </summary>
        public bool clickToEnd = true;
        
        [Header("UI Components")]
        public RectTransform conversationPanel;

        public RectTransform choicesPanel;
        public GameObject endButton;

        public Grower clickPrompt;
        public Image clickPromptImage;
        
        private Canvas canvas;

        [Header("Conversation Styles")]
        [SerializeField] private bool previewPlayerChoices;

        public GameObject choiceBubblePrefab;
        public GameSpeechBubble speechBubblePrefab;
        private TextMeshProUGUI endButtonText;
        
        private List<DialogChoiceButton> currentChoices = new List<DialogChoiceButton>();
        private GameSpeechBubble latestBubble;

        // Interface
        public bool ClickToEnd => clickToEnd;
        /// <summary>
        /// Explicit implementation so the interface member returns the MonoBehaviour's own
        /// GameObject.
        /// </summary>
        GameObject IConversationCanvas.gameObject => base.gameObject;
        
        /// <summary>
        /// Fixed tags that the conversation system reads to tell player and non-player lines apart
        /// on this canvas.
        /// </summary>
        public string PlayerTag => "seer";

        public string NonPlayerTag => "liv";

        /// <summary>
        /// Null when no class data exists for NavySeer.
        /// </summary>
        public Color? PlayerSpeechColor => Managers.Characters.GetClassData(CharacterNames.NavySeer)?.signatureColour;
        public bool PreviewPlayerChoices => previewPlayerChoices;
        
        public bool CanvasEnabled
        {
            get => canvas.enabled;
            set => canvas.enabled = value;
        }
        
        /// <summary>
        /// Either 0 or 1, because only the latest bubble is ever kept.
        /// </summary>
        public int SpeechBubbleCount => latestBubble != null ? 1 : 0;
        public bool DialogIsScrolled => false;
        public CanvasGroup canvasGroup { get; private set; }

        /// <summary>
        /// Hides any children already under conversationPanel and the canvas itself, so nothing
        /// shows until a line is added. A CanvasGroup is added if the object lacks one, so
        /// canvasGroup is never left null.
        /// </summary>
        private void Awake()
        {
            if (saveName == "")
            {
                Dev.LogWarning($"Canvas has no savename");
            }
            
            canvas = GetComponent<Canvas>();
            endButtonText = endButton.GetComponentInChildren<TextMeshProUGUI>();

            canvasGroup = GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }

            foreach (Transform _panel in conversationPanel)
            {
                _panel.gameObject.SetActive(false);
            }

            CanvasEnabled = false;
            clickPrompt.On = false;
        }

        private void Start()
        {
            Initialize();
        }

        public void Initialize()
        {
        }

        public void DestroyCanvas()
        {
            gameObject.SetActive(false);
            Destroy(gameObject);
        }

        public bool ValidSpeakerTag(string _tag)
        {
            return Managers.Conversation.GetCharacterForTag(_tag) != CharacterNames.None;
        }

        /// <summary>
        /// Replaces the current bubble with a new one. A Liv tag resolves to the first
        /// LivKennedyBoss in Lists.People that is alive and was not killed; any other tag is looked
        /// up among characters in gameplay. Without a matching person, the bubble is centered and
        /// uses the character's signature colour, or gray when the tag maps to no character or has
        /// no class data. The typing sound comes from whichever class data was found, or is null.
        /// </summary>
        private GameSpeechBubble AddSpeechBubble(string _line, string _speakerTag, bool _instant, SpeechBubble.TextSpeed _textSpeed)
        {
            endButton.SetActive(true);
            // Removing the old bubble first keeps latestBubble as the only bubble on the panel.
            RemoveLatestBubble();
            Dev.Log("SkipBubble", "AddSpeechBubble for line", _line);
            latestBubble = Instantiate(speechBubblePrefab, conversationPanel);
            // Completion is forwarded to the conversation manager through OnSpeechBubbleComplete.
            latestBubble.SetOnComplete(OnSpeechBubbleComplete);
            latestBubble.gameObject.SetActive(true);

            var _character = Managers.Conversation.GetCharacterForTag(_speakerTag);
            Person _person = null;
            ClassData _classData = null;
            if (_character == CharacterNames.Liv)
            {
                // Select the first living, non-killed Liv.
                _person = Lists.People
                    .Select(p => p as LivKennedyBoss)
                    .ExcludeNull()
                    .FirstOrDefault(p => p.Alive() && !p.wasKilled);
            }
            else
            {
                _person = Managers.Characters.FindCharacterInGameplay(_character);
            }

            if (_person != null)
            {
                _classData = _person.classSO;
                latestBubble.SetPerson(_person);
            }
            else
            {
                var _color = Color.gray;

                if (_character != CharacterNames.None)
                {
                    _classData = Managers.Characters.GetClassData(_character);
                    
                    if (_classData != null)
                        _color = _classData.signatureColour;
                }
                
                latestBubble.SetCentered(_color);
            }

            var _sound = _classData != null ? _classData.typeSound : null;
            latestBubble.SetText(_line, _instant, _textSpeed, _sound);
            UpdateLayout();
            return latestBubble;
        }

        public void OnSpeechBubbleComplete()
        {
            Managers.Conversation.SpeechBubbleDone();
        }

        /// <summary>
        /// The preview and radio flags are ignored on this canvas.
        /// </summary>
        public void AddLine(string _line, string _speakerTag, bool _instant, bool _preview, bool _radio, SpeechBubble.TextSpeed _textSpeed)
        {
            AddSpeechBubble(_line, _speakerTag, _instant, _textSpeed);
        }

        /// <summary>
        /// Mid-game conversations don't have stage directions.
        /// </summary>
        public void AddStageDirection(string _line, string _speakerTag, bool _center = false)
        {
            // The speaker tag and centering flag are discarded, and the line is shown as ordinary
            // text at default speed.
            AddSpeechBubble(_line, null, false, SpeechBubble.TextSpeed.Default);
        }

        /// <summary>
        /// Falls back to NavySeer class data when the tag's character has none. Buttons appear one
        /// after another: with the 0.3 interval, the third choice (two already listed) starts after
        /// a 0.6 delay.
        /// </summary>
        public void AddChoice(Choice _choice, DialogChoiceButton.OnClickChoice selectChoice, DialogChoiceButton.OnHoverChoice hoverChoice, string _speakerTag, bool _moveOn)
        {
            Dev.Log("ChoiceAppear", "Addchoice");
            var _character = Managers.Conversation.GetCharacterForTag(_speakerTag);
            var _classData = Managers.Characters.GetClassData(_character);
            if (_classData == null)
            {
                _classData = Managers.Characters.GetClassData(CharacterNames.NavySeer);
            }
            var _choiceButton = Instantiate(choiceBubblePrefab, choicesPanel).GetComponent<DialogChoiceButton>();
            const float _interval = 0.3f;
            _choiceButton.AppearIn(_interval * currentChoices.Count, _interval);
            currentChoices.Add(_choiceButton);
            _choiceButton.SetLabel(_choice, selectChoice, hoverChoice, _classData);
            if (_moveOn)
            {
                // Appended after SetLabel so the suffix is added to the label text that SetLabel
                // sets.
                _choiceButton.myText.text += " [move on]";
            }
        }

        public void MoveMouseOutOfChoices()
        {
        }

        public bool ShowingChoices => currentChoices.Any();

        /// <summary>
        /// Only moves gamepad focus to the choice's anchor; in mouse mode it does nothing.
        /// </summary>
        public void SelectChoice(int _index)
        {
            if (Managers.Input.GamepadMode)
            {
                currentChoices[_index].GetComponentInChildren<GamepadAnchor>()?.JumpToAnchor();
            }
        }

        /// <summary>
        /// Buttons are disabled and destroyed before the list is emptied, so ShowingChoices turns
        /// false at once.
        /// </summary>
        public void ClearChoices()
        {
            Dev.ForEachReversed(currentChoices, (DialogChoiceButton button) =>
            {
                button.gameObject.SetActive(false);
                Destroy(button.gameObject);
            });

            currentChoices.Clear();
        }
        
        public void RemoveLatestBubble()
        {
            if (latestBubble != null)
            {
                latestBubble.gameObject.SetActive(false);
                // The object is disabled first because Destroy only takes effect at the end of the
                // frame.
                Destroy(latestBubble.gameObject);
                latestBubble = null;
            }
        }

        public void RewindToCount(int _count)
        {
            Dev.LogError("FinaleConversationCanvas", "FinaleConversationCanvas does not implement RewindToCount, nor does it track history");
        }

        public void UpdateScrolling()
        {
            // nothing
        }

        public void ResetScroll()
        {
            // nothing
        }

        public void AddHeight(float _height)
        {
            // nothing
        }

        public void UpdateLayout()
        {
            // nothing
        }

        public void ClearAllSpeechBubbles()
        {
            RemoveLatestBubble();
        }

        /// <summary>
        /// The sprite is refreshed only when the prompt is being shown, and follows the current
        /// input device.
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
    }
}
