/*
 * Fades a CanvasGroup from invisible to fully opaque over fadeTime seconds, starting once the
 * initialDelay timer runs out. Stop jumps straight to opaque and turns off further updates.
 */
using UnityEngine;

public class FadeInCanvasGroup : MonoBehaviour
{
    private CanvasGroup canvasGroup;
    private ManualTimer delayTimer = new ManualTimer();

    public float fadeTime;
    public bool useRealTime;
    private float secondsAlive = 0f;
    public float initialDelay;

    void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0;
    }

    private void Start()
    {
        delayTimer.SetAndStart(initialDelay);
    }

    public void Stop()
    {
        if (canvasGroup != null)
        {
            canvasGroup.alpha = 1f;
        }

        delayTimer.Stop();
        this.enabled = false;
    }

    void Update()
    {
        if (delayTimer.Elapsed)
        {
            if (secondsAlive < fadeTime)
            {
                secondsAlive += useRealTime ? Time.unscaledDeltaTime : Time.deltaTime;
                // Alpha is elapsed time over fadeTime, so 0.5 s into a 2 s fade gives 0.25; a
                // fadeTime of zero skips this and goes straight to 1.
                canvasGroup.alpha = (float) secondsAlive / (float) fadeTime;
            }
            else
            {
                canvasGroup.alpha = 1f;
            }
        }
    }
}
