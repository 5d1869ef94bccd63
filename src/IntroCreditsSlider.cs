/*
 * Slides a UI element in from an offset onto its rest position. Once asked to leave, it slides out
 * to another offset and then deactivates itself. SlideOut only sets a flag, which Update acts on
 * once the arrive timer has stopped ticking, so arrival always finishes before leaving starts.
 */
using UnityEngine;

public class IntroCreditsSlider : MonoBehaviour
{
    public Vector3 startOffset;
    public Vector3 restPosition;
    public Vector3 endOffset;

    public AnimationCurve arriveCurve;
    public AnimationCurve leaveCurve;

    bool waitingToLeave = false;

    RectTransform myRectTra;

    public float arriveTime;
    public float leaveTime;

    EggTimer arriveTimer = new EggTimer(0f);
    EggTimer leaveTimer = new EggTimer(0f);

    public bool arriveOnStart = true;

    void Awake()
    {
        myRectTra = GetComponent<RectTransform>();
        // The rest position is taken from the anchored position at wake, overwriting the inspector
        // value, and the element then jumps to its start offset.
        restPosition = myRectTra.anchoredPosition;
        myRectTra.anchoredPosition = restPosition + startOffset;
        Dev.Log("IntroSlide", "awake", "restPos", restPosition, "start pos");
    }

    void Start()
    {
        Dev.Log("IntroSlide", "Start", "restPos", restPosition, "start pos");
        if (arriveOnStart)
            SlideIn();
    }

    void OnValidate()
    {
    }

    public void SlideIn()
    {
        // Calling again while already arriving does not restart the slide.
        if (!arriveTimer.Ticking)
        {
            arriveTimer.SetAndStart(arriveTime);
        }
    }

    public void SlideOut()
    {
        Dev.Log("LeaveTrigger", "SlideOut");
        waitingToLeave = true;
    }

    void Update()
    {
        if (arriveTimer.Ticking)
        {
            //Firstly slide IN
            myRectTra.anchoredPosition = Vector3.Lerp(restPosition + startOffset, restPosition, arriveCurve.Evaluate(arriveTimer.FractionProgressed));
            Dev.Log("IntroSlide", "in", myRectTra.anchoredPosition, "restPos", restPosition, "start pos", (restPosition + startOffset));

            arriveTimer.PingIfReady();
        }
        else
        {
            if (waitingToLeave)
            {
                // A leave timer that has already started is never started again.
                if (!leaveTimer.started)
                {
                    Dev.Log("LeaveTrigger", "leaveTimer.SetAndStart");
                    leaveTimer.SetAndStart(leaveTime);
                    waitingToLeave = false;
                }
            }

            if (leaveTimer.Ticking)
            {
                //Secondly slide OFF
                myRectTra.anchoredPosition = Vector3.Lerp(restPosition, restPosition + endOffset, leaveCurve.Evaluate(leaveTimer.FractionProgressed));
                Dev.Log("IntroSlide", "out", myRectTra.anchoredPosition, "restPos", restPosition, "end pos", (restPosition + endOffset));

                leaveTimer.PingIfReady();
                // The object deactivates itself as soon as the leave timer has pinged.
                if (leaveTimer.pinged)
                {
                    gameObject.SetActive(false);
                }
            }
        }
    }
}
