/*
 * Slides a UI element from startPosition to restPosition along arriveCurve once initialDelay has
 * passed, playing the sound when the move begins.
 */
using UnityEngine;

public class UISlider : MonoBehaviour
{

    public Vector2 startPosition;
    public Vector2 restPosition;
    RectTransform rectTra;

    ManualTimer timer = new ManualTimer(.5f);
    ManualTimer initialTimer = new ManualTimer(1f);
    public bool xStatic, yStatic;
    public AnimationCurve arriveCurve;
    public float initialDelay;
    public float moveTime;
    public AudioClip sound;
    // Use this for initialization
    void Start()
    {
        rectTra = GetComponent<RectTransform>();
        initialTimer.SetAndStart(initialDelay);
        // A static axis copies the current position into both ends, so that axis never moves.
        if (xStatic)
        {
            startPosition.x = rectTra.anchoredPosition.x;
            restPosition.x = rectTra.anchoredPosition.x;
        }
        if (yStatic)
        {
            startPosition.y = rectTra.anchoredPosition.y;
            restPosition.y = rectTra.anchoredPosition.y;
        }
        rectTra.anchoredPosition = startPosition;
        Dev.Log("SlideNo", "anchpos at end of awake", rectTra.anchoredPosition);
        Dev.Log("SlideNo", "startPosition at end of awake", startPosition);

    }

    // Update is called once per frame
    void Update()
    {
        // Runs once: stopping initialTimer ends the delay and starts the move timer for moveTime.
        if (initialTimer.Complete)
        {
            initialTimer.Stop();
            timer.SetAndStart(moveTime);
            Managers.Sound.PlaySound(sound, SoundType.Gameplay);
        }
        // Interpolation runs only after the delay timer has been stopped; until then the element
        // stays at the startPosition set in Start.
        if (!initialTimer.started)
        {
            Dev.Log("SlideNo", "fader.progress", timer.FractionProgressed());
            Dev.Log("SlideNo", "anchpos", rectTra.anchoredPosition);
            rectTra.anchoredPosition = Vector2.Lerp(startPosition, restPosition, arriveCurve.Evaluate(timer.FractionProgressed()));
        }
    }
}
