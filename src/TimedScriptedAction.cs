/*
 * Base for list steps that run after a delay. Reaching the step arms an EggTimer with
 * delayBeforeExecuting, Update calls Execute once the timer is ready to ping, and the step is
 * complete once it has pinged. InstantComplete drops the sound and stops the timer before the base
 * skip logic.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class TimedScriptedAction : ScriptedAction
{
    public float delayBeforeExecuting;
    public AudioClip sound;
    [FormerlySerializedAs("realTime")]
    public bool useRealTime;

    protected EggTimer timer = new EggTimer(0f, true);
    public float debugCountdown;

    public override void WhenReachedInList()
    {
        timer.useRealTime = useRealTime;
        timer.SetAndStart(delayBeforeExecuting);
    }

    public override void Execute()
    {
        if (sound != null)
        {
            Managers.Sound.PlaySound(sound);
        }
    }

    public override void Update()
    {
        base.Update();

        if (timer.Ticking)
        {
            // Mirrors the remaining delay into a public field only while the timer ticks.
            debugCountdown = timer.TimeRemaining;
        }

        if (timer.ReadyToPing)
        {
            timer.Ping();
            Execute();
        }
    }

    public override void InstantComplete()
    {
        sound = null;
        timer.Stop();
        base.InstantComplete();
    }

    public override bool IsComplete()
    {
        return timer.pinged;
    }
}
