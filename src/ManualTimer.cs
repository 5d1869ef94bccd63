/*
 * A polled countdown: Set stores a delay, Start turns it into a deadline on real time since
 * startup (the default) or on scaled game time, and callers compare the clock against that
 * deadline. The started flag only gates IsRunning and Complete; the other queries read the
 * deadline as it stands.
 */
using UnityEngine;

public class ManualTimer
{
    private float deadline;
    private float delay;

    public bool started;

    private bool useRealTime = true;

    public ManualTimer() { }
    public ManualTimer(float _delay) {
        Set(_delay);
    }

    public ManualTimer(float _delay, bool _realTime) {
        useRealTime = _realTime;
        Set(_delay);
    }

    /// <summary>
    /// Changing the delay does not move a deadline already set; it applies from the next Start.
    /// </summary>
    public void Set(float _delay) {
        delay = _delay;
    }

    public void Set(float _delay, bool _realTime) {
        useRealTime = _realTime;
        Set(_delay);
    }

    public void SetAndStart(float _delay) {
        Set(_delay);
        Start();
    }

    public void SetComplete()
    {
        // Starting with zero delay makes the timer complete at once; restoring the delay keeps
        // fraction queries using it.
        float d = delay;
        SetAndStart(0f);
        delay = d;
    }

    public void Start() {
        started = true;
        SetDeadline();
    }

    private void SetDeadline() {
        if (useRealTime) {
            deadline = Time.realtimeSinceStartup + delay;
        } else {
            deadline = Time.time + delay;
        }
    }

    public void Stop() {
        started = false;
    }

    public float TimeRemaining() {
        float remaining;
        if (useRealTime) {
            remaining = deadline - Time.realtimeSinceStartup;
        } else {
            remaining = deadline - Time.time;
        }

        return Mathf.Max(0f, remaining);
    }
        
    public float TimeElapsed() {
        // Counts time past the deadline, zero before it: a 2-second timer read 3 seconds after
        // Start gives 1.
        float elapsed;
        if (useRealTime) {
            elapsed = Time.realtimeSinceStartup - deadline;
        } else {
            elapsed = Time.time - deadline;
        }

        return Mathf.Max(0f, elapsed); 
    }

    public float FractionRemaining() {
        if (delay == 0) {
            return 1f;
        }

        return TimeRemaining() / delay;
    }

    public float FractionProgressed() {
        return 1f - FractionRemaining();
    }

    public bool IsRunning() {
        return started && !Elapsed;
    }

    public bool Complete   { get { return started && Elapsed; } }
    public bool Elapsed    { get { return TimeRemaining() <= 0; } }
}
