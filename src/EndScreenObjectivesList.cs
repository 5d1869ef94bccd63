/*
 * Reveals the end-screen objectives one after another and then shows a confirm button. Start
 * chains the start delay of each active child's WordByWordText off the estimated duration of the
 * one before it, then switches to map mode. Update checks every text each frame. Once all are done
 * it starts a 1 s confirm timer and shows the button when that completes. A MenuClick finishes
 * every active text at once.
 */
using System.Collections.Generic;
using UnityEngine;

public class EndScreenObjectivesList : MonoBehaviour
{
    ManualTimer confirmTimer = new ManualTimer(1);
    public float initialDelay;
    public float pauseBetweenObjectives;
    List<WordByWordText> myWords = new List<WordByWordText>();

    public GameObject confirmButton;

    void Start()
    {
        confirmButton.SetActive(false);

        // Running start delay. For example, initialDelay 0.5, pause 0.25 and durations of 2 and 3
        // give delays of 0.5 and 2.75, and a third text would start at 6.
        float delay = initialDelay;
        foreach (Transform child in transform)
        {
            // Each active child must carry a WordByWordText; inactive children are skipped and
            // never tracked.
            if (child.gameObject.activeInHierarchy)
            {
                WordByWordText word = child.GetComponent<WordByWordText>();
                word.initialDelay = delay;
                delay += word.GetApproximateDuration() + pauseBetweenObjectives;

                word.Initialise();
                myWords.Add(word);
            }
        }

        Mode.ChangeToMap();
    }

    void Update()
    {
        // detect completion for all my words
        bool allCompleted = true;
        foreach (WordByWordText word in myWords)
        {
            if (!word.IsComplete())
            {
                allCompleted = false;
                Dev.Log("EndScreenTiming", word, "is still running");
            }
        }

        // The started check keeps the timer from restarting every frame. With no tracked texts,
        // allCompleted stays true and the timer starts on the first frame.
        if (allCompleted && !confirmTimer.started)
        {
            Dev.Log("EndScreenTiming", "none still running, starting confirm timer");
            confirmTimer.Start();
        }
        if (confirmTimer.Complete)
        {
            Dev.Log("EndScreenTiming", "confirmTimer.Complete");
            confirmButton.SetActive(true);
        }

        // check if player hitting space
        if (Managers.Input.ControlDown("MenuClick"))
        {
            foreach (WordByWordText word in myWords)
            {
                if (word.gameObject.activeInHierarchy)
                {
                    // Skipping completes the texts at once, so the confirm timer can start on a
                    // following frame.
                    word.InstantComplete(false);
                }
            }
        }
    }
}
