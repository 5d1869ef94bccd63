/*
 * Turns each step of the cycler into a fade transition. The tag pauses the conversation and starts
 * a fade out. Update then polls the fade manager: once fully faded out it clears bubbles, swaps
 * the state and fades in. Once fully faded in it waits delayBeforeSpeechResumes before unpausing
 * and progressing the story. state records which of these phases Update is waiting on.
 */
using UnityEngine;

public class DialogSceneFader : DialogSceneCycler
{
    public enum SceneFadeStates
    {
        NotReadyToFade = 0,
        ReadyToFade = 1,
        FadingOut = 2,
        FadingIn = 3
    }

    /// <summary>
    /// Update acts only in FadingOut and FadingIn. NotReadyToFade and ReadyToFade serve only as
    /// markers of the idle state before and after a transition.
    /// </summary>
    public SceneFadeStates state = SceneFadeStates.NotReadyToFade;

    /// <summary>
    /// -1 means the fade in reuses fadeTime; any other value, including 0, replaces it. For
    /// example, fadeTime 1 with an override of 0.5 gives a 1 s fade out and a 0.5 s fade in.
    /// </summary>
    public float fadeInTimeOverride = -1f;

    public float fadeTime;

    public float delayBeforeSpeechResumes;

    ManualTimer pauseBeforeResume = new ManualTimer();

    protected override void TriggerChange()
    {
        Managers.Conversation.paused = true;

        Managers.Fade.FadeOut(fadeTime);
        state = SceneFadeStates.FadingOut;
    }

    protected override void Update()
    {
        base.Update();

        if (state == SceneFadeStates.FadingOut && Managers.Fade.FadedOut())
        {
            Managers.Conversation.ClearSpeechBubbles();

            ProgressStates();

            float fadeInTime = fadeTime;
            if (fadeInTimeOverride != -1)
            {
                fadeInTime = fadeInTimeOverride;
            }

            Managers.Fade.FadeIn(fadeInTime);
            state = SceneFadeStates.FadingIn;
        }

        if (state == SceneFadeStates.FadingIn && Managers.Fade.FadedIn())
        {
            state = SceneFadeStates.ReadyToFade;

            // Pause for a bit before letting speech resume (don't want it to start during the image change reveal).
            pauseBeforeResume.SetAndStart(delayBeforeSpeechResumes);
        }

        // The timer is stopped after resuming, so the story progresses only once per transition.
        if (pauseBeforeResume.Complete)
        {
            Managers.Conversation.paused = false;
            Managers.Conversation.ProgressStory(true);
            pauseBeforeResume.Stop();
        }
    }
}
