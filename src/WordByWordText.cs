/*
 * Reveals eventualText in a TextMeshPro label one word at a time, with a sound for each word and
 * longer pauses after punctuation. Initialise splits the text into words, turning line breaks into
 * placeholder tokens. Update appends one word each time wordTimer completes. Either the last word
 * or a click through InstantComplete ends the reveal in Finish, which broadcasts
 * "WordByWordComplete".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using Wizards.Controls;

public class WordByWordText : MonoBehaviour
{

    public TMPro.TextMeshProUGUI text;
    public AudioClip wordSound, doneSound;
    [TextArea]
    public string eventualText;
    public float initialDelay;
    public List<GameObject> thingsToEnableOnStart;
    public float durationAdjustment;
    /// <summary>
    /// With the default timeBetweenWords of 0.2, a word containing a period, colon, question mark
    /// or exclamation mark waits 0.2 + 0.75 = 0.95 before the next word, and one with a comma waits
    /// 0.2 + 0.3 = 0.5.
    /// </summary>
    float pauseOnPeriod { get { return timeBetweenWords * 3.75f; } }
    float pauseOnComma { get { return timeBetweenWords * 1.5f; } }
    ManualTimer wordTimer = new ManualTimer(1);
    public float timeBetweenWords = 0.2f;
    [FormerlySerializedAs("trimDoubleLineBreaks")]
    public bool trimTripleLineBreaks;
    /// <summary>
    /// Padded with spaces so that Split yields it as a word of its own; Update and InstantComplete
    /// turn it back into a newline.
    /// </summary>
    string linebreakPlaceholder = " <br> ";
    public string[] words;
    int wordIndex;
    bool started;
    [Tooltip("Uses Dialog Volume instead of Gameplay Volume")]
    public bool isDialog;
    SoundType soundType { get { return isDialog ? SoundType.Dialogue : SoundType.Gameplay; } }
    public bool complete;
    bool intitialised;

    void Awake()
    {
        if (!intitialised)
        {
            Initialise();
        }
    }

    public void Initialise()
    {
        Dev.Log("WordByWordMap", "Initialise with text", eventualText);
        foreach (var t in thingsToEnableOnStart) t.SetActive(false);
        if (text == null)
        {
            text = GetComponent<TMPro.TextMeshProUGUI>();
        }
        // An empty eventualText falls back to the label's own text from the scene.
        if (eventualText == "")
        {
            eventualText = text.text;
        }
        Dev.Log("ClearingText", "Clearing text");
        text.text = "";
        Dev.Log("ClearingText", "text is now", text);
        if (trimTripleLineBreaks)
        {
            eventualText = eventualText.Replace("\n\n\n", "\n\n");
        }
        // For example, "Hi.\nBye" becomes "Hi. <br> Bye" and splits into Hi., <br> and Bye.
        eventualText = eventualText.Replace("\n", linebreakPlaceholder);
        words = eventualText.Split(' ', '\n');
        wordIndex = 0;
        wordTimer.Stop();
        wordTimer.SetAndStart(initialDelay);
        complete = false;
        intitialised = true;
        Dev.Log("ScriptedWaitForMessage", "word timer started");
    }

    /// <summary>
    /// Counts only words times timeBetweenWords plus durationAdjustment, leaving out punctuation
    /// pauses and initialDelay; 10 words at 0.2 with no adjustment give 2.
    /// </summary>
    public float GetApproximateDuration()
    {
        return words.Length * timeBetweenWords + durationAdjustment;
    }

    void Update()
    {
        // While the in-game menu is open the timer restarts every frame, so the reveal resumes
        // initialDelay after the menu closes.
        if (Mode.InGameMenu())
        {
            wordTimer.SetAndStart(initialDelay);
            return;
        }
        if (wordTimer.Complete)
        {
            if (!started)
            {
                foreach (var t in thingsToEnableOnStart) t.SetActive(true);
                started = true;
            }
            if (wordIndex < words.Length)
            {
                float offset = 0;
                AudioClip sound = wordSound;
                // The last word gets no punctuation pause and plays doneSound instead of
                // wordSound.
                if (wordIndex < words.Length - 1)
                {
                    if (words[wordIndex].Contains(".") || words[wordIndex].Contains(":") || words[wordIndex].Contains("?") || words[wordIndex].Contains("!"))
                    {
                        offset = pauseOnPeriod;
                    }

                    else if (words[wordIndex].Contains(","))
                    {
                        offset = pauseOnComma;
                    }

                }
                else
                {
                    sound = doneSound;
                }
                Dev.Log("ClearingText", "addig word", wordIndex);
                // The placeholder token adds a newline with no trailing space and no sound.
                if (words[wordIndex] == linebreakPlaceholder.Trim())
                {
                    text.text += "\n";
                }
                else
                {
                    text.text += words[wordIndex];
                    if (wordIndex != words.Count() - 1)
                    {
                        text.text += " ";
                    }
                    //Playing audio to encourage people to read aloud
                    Managers.Sound.PlaySound(sound, soundType);
                }
                wordTimer.SetAndStart(timeBetweenWords + offset);
                wordIndex++;
            }
            else
            {
                Finish();
            }
        }

        // A MenuClick skips to the end only while words remain and the click-priority request is
        // granted.
        if (words != null && wordIndex < words.Length && Managers.ClickPriority.Request(ClickPriority.speechBubbleCompletePriority) && Managers.Input.ControlDown("MenuClick"))
        {
            InstantComplete(true);
        }
    }

    public bool IsInProgress()
    {
        // Also true during the initial delay, since the same timer counts it.
        return wordTimer.IsRunning();
    }

    public bool IsComplete()
    {
        return complete;
    }

    /// <summary>
    /// Initialises first if needed, so it also works on a component whose Awake has not run yet.
    /// </summary>
    public void InstantComplete(bool _playSound = false)
    {
        if (!intitialised)
        {
            Initialise();
        }
        if (IsInProgress() & _playSound)
        {
            //Playing sound to represent read aloud getting cut off
            Managers.Sound.PlaySound(doneSound, soundType);
        }
        if (!started)
        {
            foreach (var t in thingsToEnableOnStart) t.SetActive(true);
            started = true;
        }
        text.text = eventualText.Replace(linebreakPlaceholder, "\n");
        // Moving wordIndex past the end keeps Update from appending any more words.
        wordIndex = words.Length;
        Finish();
    }

    void Finish()
    {
        wordTimer.Stop();
        complete = true;
        // Broadcast with a null payload.
        Managers.Message.SendMessage("WordByWordComplete", null);
    }
}
