/*
 * Shows conversation lines as speech bubbles in a panel. Scripted lines use the first AddLine,
 * which looks up the speaker in gameplay, falls back to the character's class data for sound and
 * colour, and keeps a single latest bubble. Casual lines use the second AddLine, which keeps one
 * latest bubble per CasualSpeechState owner. Both routes go through AddLineInternal, which
 * destroys the previous bubble for that slot before cloning the speechBubble template. Turning the
 * canvas on calls StartSpeech, which resets and hides the end button only the first time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Wizards.Dialog.Speech;
using Wizards.People;

public class GameSpeechCanvas : MonoBehaviour
{
    [Header("UI Components")]
    public RectTransform conversationPanel;
    public DialogueEndButton endButton;
    public GameSpeechBubble speechBubble;

    private Canvas canvas;
    private GameSpeechBubble latestBubble;

    /// <summary>
    /// Keyed by owner, so each casual speaker has at most one bubble; the scripted bubble is kept
    /// apart in latestBubble.
    /// </summary>
    Dictionary<CasualSpeechState, GameSpeechBubble> latestBubbles = new Dictionary<CasualSpeechState, GameSpeechBubble>();

    public bool CanvasEnabled
    {
        get { return canvas.enabled; }
        set
        {
            // Only the change from off to on calls StartSpeech, and it runs before the canvas
            // becomes visible.
            if (value == true && canvas.enabled == false)
                StartSpeech();
            canvas.enabled = value;
        }
    }

    bool started = false;

    protected virtual void Awake()
    {
        canvas = GetComponent<Canvas>();
        // Hides children placed in the panel beforehand, so only bubbles created at runtime show.
        // Setting CanvasEnabled to false here does not call StartSpeech.
        foreach (Transform child in conversationPanel)
            child.gameObject.SetActive(false);
        CanvasEnabled = false;
    }

    public void StartSpeech()
    {
        if (started == false && endButton != null)
        {
            endButton.Reset();
            endButton.gameObject.SetActive(false);
            started = true;
        }
    }

    public void ClearDialogFor(CasualSpeechState _owner)
    {
        if (latestBubbles.ContainsKey(_owner))
        {
            var oldBubble = latestBubbles[_owner];

            // A stored bubble may already be destroyed, which Unity's overloaded null comparison
            // reports as null.
            if (oldBubble != null)
            {
                oldBubble.gameObject.SetActive(false);
                Destroy(oldBubble.gameObject);
            }

            // The entry is removed even when its bubble was already gone, so the dictionary holds
            // no dead owners.
            latestBubbles.Remove(_owner);
        }
    }

    public void ClearCasualDialog()
    {
        foreach (var bubble in latestBubbles.Values)
        {
            if (bubble != null)
            {
                bubble.gameObject.SetActive(false);
                Destroy(bubble.gameObject);
            }
        }

        // Clears every owner at once; the scripted bubble in latestBubble is not touched.
        latestBubbles.Clear();
    }

    public void AddLine(string _line, CharacterNames _name, bool _instant = false)
    {
        // Returns null when the character isn't in gameplay. In that case classData supplies the
        // sound and colour.
        Person speaker = Managers.Characters.FindCharacterInGameplay(_name);

        Dev.Log("NoDreamZan", "looked for", _name, "found", speaker);

        var classData = Managers.Characters.GetClassData(_name);

        Dev.Log("NoDreamZan", "fallback", classData);


        latestBubble = AddLineInternal(latestBubble, _line, speaker, _instant, null, classData);
    }

    public void AddLine(CasualSpeechState _owner, string _line, Person _speaker, Action _completeAction, bool _instant = false)
    {
        GameSpeechBubble latest = null;
        if (latestBubbles.ContainsKey(_owner))
        {
            latest = latestBubbles[_owner];
        }
        // Replaces this owner's previous bubble. Casual lines never pass class data, so a null
        // speaker here gives a plain centred bubble with no sound.
        latestBubbles[_owner] = AddLineInternal(latest, _line, _speaker, _instant, _completeAction);
    }

    private GameSpeechBubble AddLineInternal(
        GameSpeechBubble _latest,
        string _line,
        Person _speaker,
        bool _instant,
        Action _completeAction,
        ClassData _fallbackClassData = null)
    {
        if (_latest != null)
        {
            // Deactivating first hides the old bubble right away, because Destroy only takes
            // effect later in the frame.
            _latest.gameObject.SetActive(false);
            Destroy(_latest.gameObject);
        }

        if (endButton != null)
            endButton.gameObject.SetActive(true);

        AudioClip speechSound = null;

        // Sound source in order of priority: the live speaker, then the class data, otherwise no
        // sound.
        if (_speaker != null)
        {
            speechSound = _speaker.classSO.typeSound;
        }
        else if(_fallbackClassData != null)
        {
            speechSound = _fallbackClassData.typeSound;
        }

        GameSpeechBubble entry = Instantiate(speechBubble, conversationPanel);
        entry.gameObject.SetActive(true);
        entry.SetText(_line, _instant, speechSound); 
        entry.SetOnComplete(_completeAction);
        // Layout follows the same order: the bubble receives the speaker, or is centred in the
        // class's signature colour, or is centred with defaults.
        if (_speaker != null)
        {
            entry.SetPerson(_speaker);
        }
        else if (_fallbackClassData != null)
        {
            entry.SetCentered(_fallbackClassData.signatureColour);
        }
        else
        {
            entry.SetCentered();
        }

        return entry;
    }
}
