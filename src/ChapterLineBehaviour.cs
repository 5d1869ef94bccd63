/*
 * Reveals one chapter's title and its mission polaroids on a menu screen. MakePolaroidList must
 * run first, because every reveal path indexes polaroids from 0 to missionsToReveal - 1.
 * SetColours should run before Appear so that Update has an endColour to fade toward. Appear
 * starts the title fade and schedules the newer polaroids on their own showTimers, while
 * AppearInstant and DreamsPanelInitialize jump straight to an end state. Update drives the fade
 * and, once completionTimer completes, sets finishedDisplaying (which MissionPolaroid checks
 * before allowing hover), disables the layout groups and, if loadNextStageWhenDone is set, asks
 * the stage manager to complete the stage after nextStageDelay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Wizards;
using Wizards.Stages;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Serialization;
using Wizards.Controls;
using Wizards.UI;

public class ChapterLineBehaviour : MonoBehaviour
{
    public TextMeshProUGUI title;
    public AudioClip appearSound;
    
    public Color startColour;
    public Color faintEndColour;
    /// <summary>
    /// Target colour of the title fade, filled in by SetColours.
    /// </summary>
    Color endColour;
    public float fadeTime;
    [FormerlySerializedAs("timeBetweenPolaroids")]
    public float delayBeforeFlashPolaroid;
    public float delayBeforeQuickPolaroid;
    public Transform polaroidParent;
    public Transform additionalPolaroidParent;

    public ManualTimer fadeTimer = new ManualTimer();
    public List<MissionPolaroid> polaroids = new List<MissionPolaroid>();

    public bool isCurrentAct;
    public bool canBeShown;
    public bool finishedDisplaying;
    public bool loadNextStageWhenDone;
    public int missionsNewThisTime;
    [FormerlySerializedAs("missionsAlreadyCompleted")]
    public int missionsToReveal;

    private ManualTimer completionTimer = new ManualTimer();
    /// <summary>
    /// Wait between the completion timer firing and CompleteStage, started only when
    /// loadNextStageWhenDone is set.
    /// </summary>
    private ManualTimer nextStageDelay = new ManualTimer(2f);

    bool InDreamsMenu => MenuHelper.GetMode() == MenuMode.dreamSelect;


    private void Awake()
    {
        // The title stays hidden until one of the reveal methods enables it.
        title.enabled = false;
    }

    public void MakePolaroidList()
    {
        foreach (Transform _transform in polaroidParent)
        {
            // Children are added in hierarchy order, main parent first, so that order decides
            // which polaroids count as old or new in Appear.
            ProcessPolaroid(_transform);
        }
        if (additionalPolaroidParent != null)
        {
            foreach (Transform _transform in additionalPolaroidParent)
            {
                ProcessPolaroid(_transform);
            }
        }
    }

    /// <summary>
    /// Inactive children are skipped, so list indices count only active polaroids. The list is only
    /// ever appended to, and each active child needs a MissionPolaroid component because the
    /// back-link is set on it.
    /// </summary>
    void ProcessPolaroid(Transform _transform)
    {
        if (_transform.gameObject.activeInHierarchy)
        {
            MissionPolaroid polaroid = _transform.gameObject.GetComponent<MissionPolaroid>();
            polaroids.Add(polaroid);
            polaroid.myChapter = this;
        }
    }

    public void SetColours()
    {
        if (isCurrentAct)
        {
            // The current act keeps the title's authored colour as its fade target, while other
            // acts fade to faintEndColour; either way the title starts at startColour.
            endColour = title.color;
        }
        else
        {
            endColour = faintEndColour;
        }
        title.color = startColour;
    }

    public void Appear()
    {
        if (!canBeShown)
        {
            return;
        }

        // In the dreams menu the title appears at once with no sound and no colour fade. Control
        // still falls through to the scheduling below, so new polaroids keep their staggered
        // timers.
        if(InDreamsMenu)
        {
            // skip most of the animations, go straight to the end state

            fadeTimer.Stop();
            completionTimer.Stop();
            title.enabled = true;
            FadeInCanvasGroup fader = title.GetComponent<FadeInCanvasGroup>();
            if (fader != null)
            {
                fader.Stop();
            }
        }
        else
        {
            title.enabled = true;

            Managers.Sound.PlaySound(appearSound);

            fadeTimer.SetAndStart(fadeTime);
        }

        float newTimer = fadeTime + delayBeforeQuickPolaroid;
        // Polaroids before this index appear at once without sound, and the rest are staggered.
        // Example: fadeTime 1, delayBeforeQuickPolaroid 0.5, delayBeforeFlashPolaroid 0.3,
        // missionsToReveal 4 and missionsNewThisTime 2 give index 2, so polaroids 0 and 1 show
        // now, 2 at 1.5, 3 at 1.8, and the completion timer is set to 2.1. If missionsNewThisTime
        // exceeds missionsToReveal, the index is negative and every polaroid is staggered.
        int firstPolaroidToShowSlow = missionsToReveal - missionsNewThisTime;

        Dev.Log("NewMissions", gameObject.name, "missionsNewThisTime", missionsNewThisTime, "firstPolaroidToShowSlow", firstPolaroidToShowSlow);

        // this assumes missionsNewThisTime is pulled from the end of the list
        // so that the fast ones come first
        for (int i = 0; i < missionsToReveal; i++)
        {
            if(i < firstPolaroidToShowSlow)
            {
                // this mission is barely new! quick display
                Dev.Log("NewMissions", i, polaroids[i].missionName.text, "is a fast one, setting timer to", newTimer, polaroids[i].gameObject.name);
                polaroids[i].Show(false);
            }
            else
            {
                // ooh, looks like this one's novel
                Dev.Log("NewMissions", i, polaroids[i].missionName.text, "is a slow one, setting timer to", newTimer, polaroids[i].gameObject.name);
                polaroids[i].showTimer.SetAndStart(newTimer);
                newTimer += delayBeforeFlashPolaroid;
            }
        }
        
        // Completion lands one flash delay after the last staggered polaroid; with no new missions
        // it is fadeTime plus delayBeforeQuickPolaroid.
        completionTimer.SetAndStart(newTimer);

        Dev.Log("ChapterLines", gameObject.name, "appeared, setting completion timer to", completionTimer.TimeRemaining());
    }

    public void AppearInstant()
    {
        if (!canBeShown)
        {
            return;
        }

        // Stopping completionTimer means Update never runs its completion branch for this path.
        // finishedDisplaying comes from the coroutine instead, and the next stage is never loaded
        // from here.
        fadeTimer.Stop();
        completionTimer.Stop();
        title.enabled = true;

        // read: in case it was transitioning
        FadeInCanvasGroup fader = title.GetComponent<FadeInCanvasGroup>();
        if (fader != null)
        {
            fader.Stop();
        }

        for (int i = 0; i < missionsToReveal; i++)
        {
            // Pending timers are stopped so Update does not later call Show again with sound.
            polaroids[i].showTimer.Stop();
            polaroids[i].Show(false);
        }

        StartCoroutine(AppearInstantCleanup());
    }

    public void DreamsPanelInitialize()
    {
        if(!canBeShown)
        { 
            return;
        }

        // read: unlike appear instant, these should NOT be visible
        // just don't play a sound
        fadeTimer.Stop();
        completionTimer.Stop();
        title.enabled = true;

        // read: in case it was transitioning
        FadeInCanvasGroup fader = title.GetComponent<FadeInCanvasGroup>();
        if (fader != null)
        {
            fader.Stop();
        }

        // Only the older polaroids are shown and no timers are started, so the new ones stay
        // hidden. completionTimer is not restarted, so this method never sets finishedDisplaying.
        int firstPolaroidToShowSlow = missionsToReveal - missionsNewThisTime;

        for (int i = 0; i < missionsToReveal; i++)
        {
            if (i < firstPolaroidToShowSlow)
            {
                polaroids[i].Show(false);
            }
        }
    }

    /// <summary>
    /// Waits one frame, then does the same end-of-reveal work as Update's completion branch,
    /// without the next-stage delay.
    /// </summary>
    IEnumerator AppearInstantCleanup()
    {
        // do not be greyed out
        yield return null;

        finishedDisplaying = true;
        // With the layout group off, the SetAsLastSibling calls made on hover no longer rearrange
        // positions, since a HorizontalLayoutGroup places children by sibling order.
        polaroidParent.GetComponent<HorizontalLayoutGroup>().enabled = false;
        if (additionalPolaroidParent != null)
        {
            additionalPolaroidParent.GetComponent<HorizontalLayoutGroup>().enabled = false;
        }
    }

    public void HoverPolaroid(MissionPolaroid _polaroid)
    {
        // do not let front of additionalPolaroidParent render on top of main one
        if (additionalPolaroidParent != null)
        {
            // Whichever parent holds the hovered polaroid is moved last among its siblings so it
            // draws above the other; with a single parent nothing is reordered.
            if (_polaroid.transform.IsChildOf(additionalPolaroidParent))
            {
                additionalPolaroidParent.SetAsLastSibling();
            }
            else
            {
                polaroidParent.SetAsLastSibling();
            }
        }
    }

    private void Update() 
    {
        if(fadeTimer.IsRunning())
        {
            // FractionProgressed drives a linear blend from startColour to endColour.
            title.color = Color.Lerp(startColour, endColour, fadeTimer.FractionProgressed());

            if(fadeTimer.Complete)
            {
                // The timer is stopped and the colour snapped to endColour so the final frame is
                // exact and this branch stops running.
                fadeTimer.Stop();
                title.color = endColour;
            }
        }

        if (completionTimer.Complete)
        {
            Dev.Log("ChapterLines", gameObject.name, "completed");
            finishedDisplaying = true;
            completionTimer.Stop();
            polaroidParent.GetComponent<HorizontalLayoutGroup>().enabled = false;
            if (additionalPolaroidParent != null)
            {
                additionalPolaroidParent.GetComponent<HorizontalLayoutGroup>().enabled = false;
            }
            
            // read: only this one does this, since showing it will progress you to the next stage.
            // want to disable stuff and allow the player to click on stuff that's been revealed BEFORE progressing
            if (loadNextStageWhenDone)
            {
                // Only a chapter with loadNextStageWhenDone set starts the delay; the others
                // finish without leaving the stage.
                nextStageDelay.Start();
            }
        }

        // Stopped after firing, so CompleteStage is called only once.
        if(nextStageDelay.Complete)
        {
            nextStageDelay.Stop();
            Dev.Log("ChapterLines", gameObject.name, "CompleteStage");
            Managers.Stage.CompleteStage();
        }
    }

}
