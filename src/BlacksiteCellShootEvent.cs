/*
 * Runs a timed shooting sequence once this handler's tag arrives. TriggerChange fires the
 * inherited animator trigger and starts two delays. Update then polls the timers every frame: it
 * plays the shot with a muzzle flash, a screen jolt and a pause of the conversation, plays a
 * separate boom, and fades two overlay images along their curves. After a hold it unpauses the
 * conversation and completes the stage. Each timer is stopped once its step has run, and the end
 * of one timer starts the next.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class BlacksiteCellShootEvent : DialogAnimTrigger
{
    [FormerlySerializedAs("shotsound")]public AudioClip shotSound;
    public AudioClip boomSound;
    public ParticleSystem muzzleFlash;
    public AnimationCurve blackoutFade;
    public Image blackout;
    public AnimationCurve bloodoutFade;
    public Image bloodout;

    /// <summary>
    /// Both delays start in the same call, so the boom plays 0.73 s after the tag and the shot 1.33
    /// s after it.
    /// </summary>
    ManualTimer shotDelay = new ManualTimer(1.33f);
    ManualTimer boomDelay = new ManualTimer(0.73f);
    /// <summary>
    /// The chain after the shot, measured from the tag: overlays enable at 1.38 s, the fade runs to
    /// 2.38 s, and the 4 s hold ends at about 6.38 s, when the stage completes.
    /// </summary>
    ManualTimer fadeDelay = new ManualTimer(0.05f);
    ManualTimer fadeOutDuration = new ManualTimer(1.0f);
    ManualTimer timeToStayBlack = new ManualTimer(4.0f);
    private bool stageCompleted;

    private void Awake()
    {
        // The overlay objects are activated up front so that Update can set their alpha, which it
        // holds at 0 until the fade starts.
        blackout.gameObject.SetActive(true); ;
        bloodout.gameObject.SetActive(true); ;
    }

    protected override void TriggerChange()
    {
        base.TriggerChange();

        shotDelay.Start();
        boomDelay.Start();
    }

    protected override void Update()
    {
        base.Update();

        if (shotDelay.Complete)
        {
            shotDelay.Stop();
            Managers.Sound.PlaySound(shotSound, SoundType.Gameplay);
            muzzleFlash.Play();

            Managers.Camera.ScreenJolt(Vector3.down + Vector3.left, 1.0f, 0.1f);

            Managers.Conversation.ClearSpeechBubbles();
            fadeDelay.Start();

            // The conversation stays paused from the shot until the hold finishes below.
            Managers.Conversation.paused = true;

            // Needs an AudioSource on this object; it cuts that source's sound at the moment of
            // the shot.
            GetComponent<AudioSource>().Stop();
        }
        if (boomDelay.Complete)
        {
            boomDelay.Stop();
            Managers.Sound.PlaySound(boomSound, SoundType.Gameplay);
        }

        if(fadeDelay.Complete)
        {
            fadeDelay.Stop();
            fadeOutDuration.Start();
            blackout.enabled = true;
            bloodout.enabled = true;
        }

        // FractionProgressed runs from 0 to 1 over the 1 s fade, and each curve maps it to its
        // image's alpha. The timer is not stopped, so the images keep their end-of-curve alpha
        // during the hold.
        if (fadeOutDuration.started)
        {
            blackout.SetAlpha(blackoutFade.Evaluate(fadeOutDuration.FractionProgressed()));
            bloodout.SetAlpha(bloodoutFade.Evaluate(fadeOutDuration.FractionProgressed()));

            // The started check makes the hold timer start once instead of restarting every frame
            // after the fade completes.
            if (fadeOutDuration.Complete && !timeToStayBlack.started)
                timeToStayBlack.Start();
        }
        else
        {
            blackout.SetAlpha(0);
            bloodout.SetAlpha(0);
        }

        // This timer is never stopped, so a flag keeps CompleteStage to a single call after it
        // completes.
        if(timeToStayBlack.Complete && !stageCompleted)
        {
            stageCompleted = true;
            Managers.Conversation.paused = false;
            Managers.Stage.CompleteStage();
        }
    }
}
