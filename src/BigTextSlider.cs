/*
 * Slides one credit text onto the screen, holds it, slides it off and then turns it off. Each
 * phase is timed from moveTime, remainTime and leaveTime, with the arrive and leave curves fed
 * through a Fader. ShowCredit picks which text from allTexts to play. Update advances the phases
 * until the text is switched off and cleared.
 */
using System.Collections.Generic;
using UnityEngine;
using Wizards;

/// <summary>
/// A script for BigTextSlider object - container for Credits.
/// Credit slides on/off across screen.
/// </summary>

public class BigTextSlider : MonoBehaviour
{
    public float moveTime = 1.0f;
    public float remainTime = 2.0f;
    /// <summary>
    /// -1 means "same as moveTime"; OnValidate replaces it.
    /// </summary>
    public float leaveTime = -1.0f;
    public GameObject thingToSlide;
    public List<GameObject> allTexts;
    public Vector3 startOffset;
    public Vector3 restPosition;
    public Vector3 endOffset;

    public AnimationCurve arriveCurve;
    public AnimationCurve leaveCurve;

    private float totalTime = 3.0f;
    private float currentTime;
    private Fader fader = new Fader();

    private void Awake()
    {
        // Called from Awake too, so the derived timings also exist at runtime, not only after
        // editor changes. E.g. moveTime 1, remainTime 2, leaveTime -1 gives leaveTime 1 and
        // totalTime 4.
        OnValidate();
        // Nothing plays until ShowCredit picks a text.
        thingToSlide = null;
        foreach (GameObject txt in allTexts)
        {
            txt.SetActive(false);
        }
    }

    void OnValidate()
    {
        if (leaveTime == -1)
        {
            leaveTime = moveTime;
        }
        fader.fadeInTime = moveTime;
        fader.fadeOutTime = leaveTime;

        totalTime = moveTime + remainTime + leaveTime;
        currentTime = 0;

        Dev.Log("BigTextSlide", gameObject.name, "totalTime", totalTime);
    }

    void Update()
    {
        if (thingToSlide != null)
        {
            currentTime += Time.deltaTime;

            // The phases run arriving up to moveTime, resting until moveTime + remainTime, leaving
            // until totalTime, then switching off.
            if (currentTime <= moveTime)
            {
                Dev.Log("BigTextSlide", "arriving");
                fader.Update(true);
                
                thingToSlide.transform.position = Vector3.Lerp(restPosition + startOffset, restPosition, fader.GetProgress(arriveCurve));
                thingToSlide.SetActive(true);
            }
            else if (currentTime < moveTime + remainTime)
            {
                Dev.Log("BigTextSlide", "resting");
                thingToSlide.transform.position = restPosition;
            }
            else if (currentTime < totalTime)
            {
                Dev.Log("BigTextSlide", "Leaving");
                fader.Update(false);
                // Leaving uses the arrival lerp with endOffset as the far point, driven by the
                // fader running with false.
                thingToSlide.transform.position = Vector3.Lerp(restPosition + endOffset, restPosition, fader.GetProgress(leaveCurve));
            }
            else
            {
                Dev.Log("BigTextSlide", "Turning off");
                thingToSlide.SetActive(false);
                thingToSlide = null;
            }
        }
    }

    public void ShowCredit(int _index)
    {
        // Out-of-range indices are ignored, leaving any current slide untouched.
        if (_index >= 0 && _index < allTexts.Count)
        {
            thingToSlide = allTexts[_index];
            // The rest position is read from the text's current placement, so each credit comes to
            // rest where it was laid out.
            restPosition = thingToSlide.transform.position;
            currentTime = 0;
        }
    }
}
