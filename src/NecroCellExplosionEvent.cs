/*
 * Plays an explosion cut when its tag arrives, replacing the base's immediate swap with a timed
 * one. From the tag: at 0.8 s the explosion shows, the camera shakes, bubbles clear and a 5 s
 * whiteout starts. At 0.9 s the scenes swap and looping debris audio begins, fading over 15 s. At
 * 6.9 s the conversation unpauses. Update polls each timer, and a timer is stopped once its step
 * has run.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class NecroCellExplosionEvent : DialogSceneSwitcher
{
    public AnimationCurve whiteoutfade;
    public GameObject explosionEffect;
    public AudioClip explosionSound;
    public AudioClip debrisFall;
    public Image whiteout;

    ManualTimer initialDelay = new ManualTimer(0.8f);
    ManualTimer switchDelay = new ManualTimer(0.1f);
    ManualTimer resumeDelay = new ManualTimer(6.0f);
    ManualTimer whiteOutTime = new ManualTimer(5.0f);
    ManualTimer debrisFadeTime = new ManualTimer(15.0f);
    AudioSource debrisSource;

    /// <summary>
    /// Overriding TriggerChange without calling SwitchScenes delays the swap until switchDelay
    /// completes.
    /// </summary>
    protected override void TriggerChange()
    {
        Managers.Conversation.paused = true;
        initialDelay.Start();
    }

    protected override void Update()
    {
        base.Update();

        if (initialDelay.Complete)
        {
            initialDelay.Stop();
            switchDelay.Start();
            explosionEffect.SetActive(true);
            Managers.Sound.PlaySound(explosionSound, SoundType.Gameplay);
            Managers.Camera.ScreenshakeByValues(10, 3);
            Managers.Conversation.ClearSpeechBubbles();

            whiteOutTime.Start();
            whiteout.enabled = true;
        }

        // The whiteout shows only while its timer runs: alpha is 0 before the start, and the image
        // is disabled once the timer completes.
        if (whiteOutTime.Complete)
        {
            whiteout.enabled = false;
        }
        else if (whiteOutTime.started)
        {
            // The curve is sampled at 0 to 1 progress across the 5 s whiteout.
            whiteout.SetAlpha(whiteoutfade.Evaluate(whiteOutTime.FractionProgressed()));
        }
        else
        {
            whiteout.SetAlpha(0);
        }

        if (switchDelay.Complete)
        {
            switchDelay.Stop();
            resumeDelay.Start();
            SwitchScenes();

            debrisSource = Managers.Sound.PlayLoopingSound(debrisFall, 1, SoundType.Gameplay);
            debrisFadeTime.Start();
        }

        if (debrisSource != null)
        {
            // Volume follows FractionRemaining, falling from 1, which matches the starting volume,
            // toward 0 over 15 s.
            debrisSource.volume = debrisFadeTime.FractionRemaining();
        }

        if (resumeDelay.Complete)
        {
            resumeDelay.Stop();
            Dev.Log("ConvoPause", "convo resume");
            Managers.Conversation.paused = false;
        }


    }
}
