using UnityEngine;

/// <summary>
/// Used for wrapping up an action that should occur after a delay or only occur if a different action happens
/// Basic use is to start the timer running with a 'delay' amount of time and check Elapsed to see if it's time for the
/// action to go.
///
/// More complex uses are to check Ticking to see if time has not yet elapsed. So if you call Start() multiple times wile it
/// hasn't output yet, it will keep restarting the delay timer. This can be useful for things like "Start the world moving if the view is changed"
/// while delaying a number of seconds. Also, if the timer hasn't started, ticking won't ever trigger, so Ticking is also useful for checking
/// if the timer hasn't started at all.
///
/// When the timer Elapses, it won't do so multiple times, because of the "pinged" value.
/// </summary>
[System.Serializable]
public class EggTimer
{
    public bool useRealTime = false;

    public float delay;

    float deadline;

    public bool started;

    public bool pinged;

    float TheTime { get { if (!useRealTime) return Time.time; else return Time.realtimeSinceStartup; } }

    /// <summary>
    /// The default uses real time, which ignores timeScale, whereas the field default is scaled
    /// time.
    /// </summary>
    public EggTimer(float _delay = 0f, bool _realTime = true)
    {
        this.useRealTime = _realTime;
        this.Set(_delay);
    }

    /// <summary>
    /// Start ticking the timer and categorizing its elapsed time
    /// </summary>
    public void Start()
    {
        started = true;
        pinged = false;
        // Restarting while running pushes the deadline out again.
        deadline = TheTime + delay;
    }

    public EggTimer(ref float _delay)
    {
        Set(_delay);
    }
    public void Set(float _delay)
    {
        delay = _delay;
    }

    public void SetAndStart(float _delay)
    {
        Set(_delay);
        Start();
    }

    /// <summary>
    /// Used to indicate that the timer has run out. Can be used so if the egg timer keeps checking and is still Elapsed,
    /// it doesn't keep doing the action repeatedly.
    /// 
    /// It also sets its own deadline to be in the past, allowing Ticking timers to call Start again and report Elapses, 
    /// along with the cheap ReadyToPing, which returns false if already Pinged.
    /// </summary>
    public void Ping()
    {
        this.pinged = true;
        // The deadline moves into the past so Elapsed stays true after a ping.
        deadline = TheTime - 1;
    }

    public void Stop()
    {
        started = false;
        pinged = false;
    }

    /// <summary>
    /// Easily check if the timer is ready but not yet pinged, pings if it is. Returns true if successfully pinged.
    /// </summary>
    /// <returns></returns>
    public bool PingIfReady()
    {
        if (ReadyToPing)
        {
            Ping();
            return true;
        }
        return false;
    }

    public bool Ticking { get => started && !pinged; }
    public bool Elapsed { get => started && TimeRemaining <= 0; }
    public bool ReadyToPing { get => Elapsed && Ticking; }

    public float TimeRemaining { get => Mathf.Max(0, deadline - TheTime); }
    public float TimeElapsed { get => Mathf.Max(0, TheTime - deadline); }
    /// <summary>
    /// A zero delay reports 1 remaining, so FractionProgressed stays 0 for that timer.
    /// </summary>
    public float FractionRemaining { get { if (delay == 0) return 1; return Mathf.Clamp01(TimeRemaining / delay); } }
    public float FractionProgressed { get => 1 - FractionRemaining; }
}
