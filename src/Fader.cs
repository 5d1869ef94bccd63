/*
 * Tracks a fade progress from 0 to 1, advanced by unscaled time so it keeps running while the time
 * scale is zero. Callers call Update each frame and read the value through Lerp, LerpColorAlpha or
 * GetProgress. In pulse mode the caller's on value is ignored, and the fader flips direction at
 * each end, looping between hidden and shown.
 */
using UnityEngine;

public class Fader
{
    public float progress = 0f;
    public bool on = false;
    public bool Visible
    {
        get { return progress > 0f; }
    }

    public bool pulseIndefinitely = false;
    public float fadeInTime = 1f;
    public float fadeOutTime = 1f;

    public Fader()
    {

    }

    public Fader(float _fadeInTime, float _fadeOutTime)
    {
        fadeInTime = _fadeInTime;
        fadeOutTime = _fadeOutTime;
    }

    public Fader(float _fadeInTime, float _fadeOutTime, bool _pulse)
    {
        fadeInTime = _fadeInTime;
        fadeOutTime = _fadeOutTime;
        pulseIndefinitely = _pulse;
    }

    public void Update(bool _on)
    {
        if (!pulseIndefinitely)
        {
            on = _on;
        }

        if (on)
        {
            if (progress < 1f)
            {
                // A zero or negative duration snaps straight to the end instead of dividing by it.
                if (fadeInTime <= 0f)
                {
                    progress = 1f;
                }
                else
                {
                    // Each frame adds its share of the fade, so a 0.5 s fade-in at 0.1 s per frame
                    // gains 0.2.
                    progress += Time.unscaledDeltaTime / fadeInTime;
                }
            }
        }
        else
        {
            if (progress > 0f)
            {
                if (fadeOutTime <= 0f)
                {
                    progress = 0f;
                }
                else
                {
                    progress -= Time.unscaledDeltaTime / fadeOutTime;
                }
            }
        }

        // Clamping after an overshoot lets the exact 1 and 0 checks below match.
        progress = Mathf.Clamp01(progress);

        if (pulseIndefinitely)
        {
            Dev.Log("Pulsing", "on", on, "progress", progress);

            if (progress == 1f)
            {
                Dev.Log("Pulsing", "so turning off");
                on = false;
            }

            if (progress == 0f)
            {
                Dev.Log("Pulsing", "so turning on");
                on = true;
            }
        }
    }

    /// <summary>
    /// Keeps the current direction, which pulse mode relies on since it drives on itself.
    /// </summary>
    public void Update()
    {
        Update(on);
    }

    public float Lerp(float _atZero, float _atOne)
    {
        return Mathf.Lerp(_atZero, _atOne, progress);
    }

    public float Lerp(float _atZero, float _atOne, AnimationCurve _curve)
    {
        return Mathf.Lerp(_atZero, _atOne, GetProgress(_curve));
    }

    public Color LerpColorAlpha(Color _color, float _alphaAtOne = 1f)
    {
        _color.a = Mathf.Lerp(0f, _alphaAtOne, progress);
        return _color;
    }

    public float GetProgress(AnimationCurve _curve)
    {
        return _curve.Evaluate(progress);
    }

    public bool IsVisible()
    {
        return progress > 0f;
    }
}
