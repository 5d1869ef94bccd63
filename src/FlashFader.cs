using UnityEngine;

/// <summary>
/// Flashes an overlay fully on and then fades it out, or hides it at once.
/// </summary>
public class FlashFader : MonoBehaviour
{
    public float fadeTime = 1f;
    public AnimationCurve fadeCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);

    CanvasGroup canvasGroup;
    ManualTimer fadeTimer = new ManualTimer();

    void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    public void StartFade()
    {
        canvasGroup.alpha = 1f;
        fadeTimer.SetAndStart(fadeTime);
    }

    public void InstantOff()
    {
        fadeTimer.Stop();
        canvasGroup.alpha = 0f;
    }

    void Update()
    {
        if (fadeTimer.IsRunning())
        {
            canvasGroup.alpha = fadeCurve.Evaluate(fadeTimer.FractionProgressed());
            if (fadeTimer.Complete)
            {
                InstantOff();
            }
        }
    }
}
