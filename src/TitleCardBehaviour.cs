/*
 * Runs a title card: after its display time or a select press it fades its canvas group out,
 * completes the title card stage and destroys itself. A press first finishes any text, title-card
 * delay elements and action lists still playing, then starts a short delay before the fade.
 * Ambient sound is muted from Start until the fade begins.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using Wizards.Controls;
using Wizards.Stages;

public class TitleCardBehaviour : MonoBehaviour
{
    public float displayTime;
    float endTime = float.MaxValue;
    bool fadingOut;
    public float fadeOutTime = 0.5f;
    WordByWordText[] textPanels;
    DelayElements[] delayElements;
    ScriptedActionList[] actionLists;
    ManualTimer fadeOutDelay = new ManualTimer(0.5f, false);
    CanvasGroup canvasGroup;
    AmbientLoopingSound ambience;
    public bool sendCampaignCompleteEvent = false;

    void Awake()
    {
        StartTimer();
        textPanels = GetComponentsInChildren<WordByWordText>(true);
        delayElements = GetComponentsInChildren<DelayElements>();
        actionLists = GetComponentsInChildren<ScriptedActionList>();
        canvasGroup = GetComponentInChildren<CanvasGroup>();
        fadeOutDelay.Stop();
        Dev.Log("TitleLag", "title card awake");
    }
    void Start()
    {
        ambience = FindObjectOfType<AmbientLoopingSound>();
        if (ambience != null )
            ambience.isOn = false;
    }

    void Update()
    {
        Dev.Log("TitleClick", "fadeOutDelay", fadeOutDelay.TimeRemaining());
        if (Mode.InGameMenu())
        {
            // Keeps pushing endTime forward, so time spent in the menu does not count toward the
            // display time.
            StartTimer();
        }
        else if (! fadingOut)
        {
            //Fade out if timers have run out
            if (fadeOutDelay.started && fadeOutDelay.Complete)
            {
                Dev.Log("TitleClick", "fadeout timer complete");
                FadeOut();
                fadeOutDelay.Stop();
            } else if (Mode.TitleCard() && Managers.ClickPriority.Request(ClickPriority.generalSelectPriority) && Managers.Input.ControlDown("MenuSelect"))
            {
                Dev.Log("TitleClick", "ControlDown");
                // Content is skipped only if something is still playing, but every accepted press
                // starts the fade delay.
                if (textPanels.Any(t => t.IsInProgress()) || delayElements.Any(d => d.inTitleCard && d.IsInProgress) || actionLists.Any(a => !a.finished))
                {
                    Dev.Log("TitleClick", "if passed");
                    foreach (var t in textPanels)
                    {
                        t.InstantComplete(true);
                    }
                    foreach (var d in delayElements)
                    {
                        if (d.inTitleCard)
                            d.InstantComplete();
                    }
                    foreach (var a in actionLists)
                    {
                        a.InstantComplete();
                    }

                    
                }

                fadeOutDelay.Start();
            }
            
            // The timeout fades only once all scripted action lists have finished; otherwise it is
            // checked again next frame.
            if (Time.time >= endTime)
            {
                         
                if (! actionLists.Any(a => ! a.finished))
                {
                    FadeOut();
                } 
            }
        }
    }

    public void FadeOut()
    {
        // The coroutine sets fadingOut before its first yield, so a second call in the same frame
        // returns here.
        if (fadingOut)
            return;
        Dev.Log("TitleClick", "fadeout started");
        StartCoroutine(FadeOutRoutine());
    }

    public void StartTimer()
    {
        endTime = Time.time + displayTime;
    }

    IEnumerator FadeOutRoutine()
    {
        Dev.Log("ZoomFade", "FadeOutRoutine");
        fadingOut = true;
        Dev.Log("TitleClick", "FadeOutRoutine");
        if (sendCampaignCompleteEvent)
            Managers.Analytics.CampaignCompleteEvent(false);
        // The stage is completed and the ambience restored at the start of the fade, not after it.
        Managers.Stage.CompleteStageOfType(StageType.TitleCard);
        if (ambience != null)
            ambience.isOn = true;

        // Alpha falls linearly with frame time; with fadeOutTime 0.5 and 0.1 s frames it goes
        // roughly 1, 0.8, 0.6, 0.4, 0.2, 0.
        for (float timer = 0; timer <= fadeOutTime; timer += Time.deltaTime)
		{
			canvasGroup.alpha = 1 - timer / fadeOutTime;
            Dev.Log("ZoomFade", "canvasGroup.alpha", canvasGroup.alpha);
            yield return null;
		}
		// Deactivated first because Destroy only takes effect at the end of the frame.
		gameObject.SetActive(false);
        Destroy(gameObject);
    }
}
