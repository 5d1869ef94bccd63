/*
 * Update forces Time.timeScale to 0 while paused or while an in-game menu blocks time, and
 * restores 1 once neither holds. ChangeTimeScale runs one slow-motion coroutine that holds a lower
 * scale for a real-time duration, then ramps back to 1, optionally after a real-time start delay.
 * SetTimeScale keeps fixedDeltaTime proportional to the scale.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TimeManager : MonoBehaviour
{
    static readonly float MAX_FRAMERATE_SLOWDOWN = 2f;
    static readonly float MAX_TIME_EPSILON = 0.000001f;

    static readonly float FIXED_DELTA = 0.01666666666666666666666666666667f; // Unity's default at 0.02

    public bool paused = false;

    private Coroutine slowDownRoutine;

    public float CurrentTimescale => Time.timeScale;

    void Awake()
    {
        // Caps a frame's delta at two fixed steps plus a tiny epsilon, about 0.0333 s.
        Time.maximumDeltaTime = FIXED_DELTA * MAX_FRAMERATE_SLOWDOWN + MAX_TIME_EPSILON;
        SetTimeScale(1f);
        slowDownRoutine = null;
    }

    public void TogglePauseMode()
    {
        paused = !paused;
    }

    void Update()
    {
        // Pausing stops every coroutine, so any running or delayed slow motion is dropped rather
        // than resumed.
        if (paused || (Mode.InGameMenu() && !Managers.PerksMenu.TimeShouldProgress && !Managers.OutfitsPanel.TimeShouldProgress && !Managers.PerkRatingsMenu.TimeShouldProgress))
        {
            StopAllCoroutines();
            slowDownRoutine = null;
            Time.timeScale = 0f;
        }
        else
        {
            // SetTimeScale never writes below 0.001, so this only undoes the pause's 0.
            if (Time.timeScale <= 0f)
            {
                SetTimeScale(1f);
            }
        }
    }

    void OnDisable()
    {
        CancelTimeScaleAdjustment();
    }

    public void LivMoveSlowmo()
    {
        ChangeTimeScale(0.005f, 0.5f, 1.4f);
    }

    // The scripting replies on changes to timescale not working if already at a low timescale, due to rounding

    public void ChangeTimeScale(float _newScale, float _duration, float _leadOutTime, float _startDelay = 0f)
    {
        if (_startDelay > 0f)
        {
            Dev.Log("Time", "DelayedSlowDownRoutine", _newScale);
            StartCoroutine(DelayedSlowDownRoutine(_newScale, _duration, _leadOutTime, _startDelay));
            return;
        }

        // Only a slower scale takes effect. E.g. at 0.05 mid-slowmo, a request for 0.05 or 0.5 is
        // ignored, while 0.005 replaces the running routine.
        if (Time.timeScale > _newScale)
        {

            if(slowDownRoutine != null)
            {
                StopCoroutine(slowDownRoutine);
                slowDownRoutine = null;
            }
            Dev.LogFormat("Time", "Passed timeScale {0} less than current timeScale {1}, changing", _newScale, Time.timeScale);
            slowDownRoutine = StartCoroutine(SlowDownRoutine(_newScale, _duration, _leadOutTime));
        }
        else
        {
            Dev.Log("ChangeTimeScale", "NOT Time.timeScale > _newScale");
            Dev.LogFormat("Time", "Passed timeScale {0} greater than current timeScale {1}, ignoring", _newScale, Time.timeScale);
        }
    }

    public void CancelTimeScaleAdjustment()
    {
        StopAllCoroutines();
        slowDownRoutine = null;
        SetTimeScale(1f);
    }

    public void StandardActionSlowmo()
    {
        StandardActionSlowmo(true);
    }

    public void StandardActionSlowmo(bool _delay)
    {
        if (_delay)
        {
            ChangeTimeScale(0.05f, 0.2f, 1f, 0.1f);
        }
        else
        {
            ChangeTimeScale(0.05f, 0.2f, 1f);
        }
    }
    
    IEnumerator SlowDownRoutine(float _timeScale, float _duration, float _leadOutTime)
    { 
        float _timer = 0f;

        // Duration and lead-out are timed in unscaled seconds, so they last the same real time
        // whatever the scale.
        while (_timer <= _duration)
        {
            Dev.Log("ChangeTimeScale", "settig timescale for duration", _timeScale);
            SetTimeScale(_timeScale);
            yield return null;
            _timer += Time.unscaledDeltaTime;
        }

        _timer = 0;

        while (_timer <= _leadOutTime)
        {
            // Linear ramp to 1; e.g. 0.05 with a 1 s lead-out is 0.525 halfway.
            float lerpedTimeScale = Mathf.Lerp(_timeScale, 1f, _timer / _leadOutTime);
            Dev.Log("ChangeTimeScale", "settig timescale for leadOutTime", lerpedTimeScale);
            SetTimeScale(lerpedTimeScale);
            yield return null;
            _timer += Time.unscaledDeltaTime;
        }

        SetTimeScale(1f);
        slowDownRoutine = null;
    }

    IEnumerator DelayedSlowDownRoutine(float _timeScale, float _duration, float _leadOutTime, float _startDelay)
    {
        // The realtime wait is unaffected by the current scale; a pause still cancels it via
        // StopAllCoroutines.
        yield return new WaitForSecondsRealtime(_startDelay);

        ChangeTimeScale(_timeScale, _duration, _leadOutTime);
    }

    void SetTimeScale(float _timeScale)
    {
        if(_timeScale > 1f)
        {
            Dev.LogError("TimeScale", "TimesScale set to >1:", _timeScale);
        }

        if (!paused)
        {
            Dev.Log("ChangeTimeScale", "not paused, actually changing scale", _timeScale);
            // Floors the scale at 0.001, so a requested 0 never reaches Time.timeScale from here.
            _timeScale = Mathf.Max(_timeScale, 0.001f); // avoid div by 0 somewhere?
            Time.timeScale = _timeScale;
            Dev.Log("ChangeTimeScale", "scale changed, is now", Time.timeScale);
            // Keeps physics steps per scaled second constant; e.g. at 0.05 the fixed step is about
            // 0.00083 s.
            Time.fixedDeltaTime = FIXED_DELTA * Time.timeScale;
        }
    }
}
