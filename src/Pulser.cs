using UnityEngine;

/// <summary>
/// Pulses its object's scale around the starting scale while on; when switched off the scale is
/// left as it is.
/// </summary>
public class Pulser : MonoBehaviour
{
    public bool on = true;
    public float amount = 0.1f;
    public float pulsesPerSecond = 1f;

    Vector3 baseScale;

    void Awake()
    {
        baseScale = transform.localScale;
    }

    void Update()
    {
        if (on)
        {
            transform.localScale = baseScale * (1f + amount * Mathf.Sin(Time.unscaledTime * pulsesPerSecond * 2f * Mathf.PI));
        }
    }
}
