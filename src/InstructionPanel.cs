/*
 * Shows the current goals as a panel of pooled entry rows that callers rebuild each frame.
 * AddEntry fills rows and flags the panel as requested; LateUpdate combines that flag with the
 * hide and focus timers and the game mode to drive the fader, then clears the flag and disables
 * unused rows. ResetForNextFrame snapshots the rows so the next rebuild can flash any row whose
 * title or status changed. PlaySlideUpAnimation starts a sequence: the panel sits centred until
 * faded in, then a coroutine reveals entries one at a time, holds, slides back into its layout
 * slot and resets.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Wizards;
using Wizards.UI;

public class InstructionPanel : MonoBehaviour
{
    public InstructionPanelEntry entryPrefab;
    /// <summary>
    /// Set by AddEntry and cleared at the end of every LateUpdate, so it only holds in frames where
    /// entries were added before LateUpdate ran.
    /// </summary>
    public bool requested;

    public CanvasGroup canvasGroup;
    RectTransform rectTra;

    public AnimationCurve slideInCurve;
    public AnimationCurve fadeInCurve;
    Fader fader = new Fader(0.10f, 0.20f);

    public GameObject wizardsDown;
    public TextMeshProUGUI wizardsDownText;
    public TextMeshProUGUI goalsCount;

    /// <summary>
    /// Pool of entry instances; only the first usedEntryCount are in use, and the rest stay alive
    /// but are disabled each LateUpdate.
    /// </summary>
    List<InstructionPanelEntry> entries;

    /// <summary>
    /// Last frame's row titles and statuses, compared index by index in AddEntry.
    /// </summary>
    List<InstructionEntryState> oldEntries;
    int usedEntryCount;

    readonly struct InstructionEntryState
    {
        public readonly string title;
        public readonly InstructionPanelEntry.Status status;

        public InstructionEntryState(string _title, InstructionPanelEntry.Status _status)
        {
            title = _title;
            status = _status;
        }
    }

    public float focusTime;
    Timer focusTimer;

    public float hideTime;
    Timer hideTimer;

    [Header("Animation")]
    public float bounceHeight;
    public float bounceFrequency;

    public RoundedPanel backdrop;
    public AnimationCurve slideUpCurve;

    public float centeredTime;
    public float slideUpTime;

    [NonSerialized]
    public bool tutorialOverride;

    /// <summary>
    /// While set, Update keeps the panel centred until the fader reaches 1, then starts the reveal
    /// coroutine.
    /// </summary>
    bool slideUpFlag;

    public float instructionAppearanceTime;
    public float newEntryBounceTime;
    public float newEntryAppearDelay;

    private LayoutElement layout;
    private LayoutGroup layoutGroup;
    private bool showDescriptions;
    /// <summary>
    /// Negative means no reveal. Otherwise entry i is shown at this value minus i, clamped to 0..1.
    /// For example, 1.4 gives entry 0 at 1, entry 1 at 0.4 and entry 2 at 0.
    /// </summary>
    private float instructionAppearanceProgress;

    [NonSerialized]
    public bool hideUntilNextInstruction;
    private Coroutine newInstructionRoutine;
    private Coroutine pingInstructionRoutine;
    private Color backdropColor;
    /// <summary>
    /// One-shot flag consumed by the next LateUpdate, so a bounce only continues while
    /// PlayBounceAnimation is called every frame.
    /// </summary>
    private bool playBounce;

    private bool shownLastFrame;
    private bool isAnimating;

    void Awake()
    {
        rectTra = GetComponent<RectTransform>();
        layout = GetComponent<LayoutElement>();
        layoutGroup = GetComponent<VerticalLayoutGroup>();
        entries = new List<InstructionPanelEntry>();
        oldEntries = new List<InstructionEntryState>();
        usedEntryCount = 0;
        focusTimer = new Timer(true);
        hideTimer = new Timer(true);

        if (backdrop != null)
        {
            backdrop.enabled = false;
            backdropColor = backdrop.color;
        }

        if (wizardsDown != null)
        {
            wizardsDown.SetActive(false);
        }
        showDescriptions = true;
        instructionAppearanceProgress = -1;
        newInstructionRoutine = null;
        isAnimating = false;
    }

    public void SetAsLastSibling()
    {
        transform.SetAsLastSibling();
    }

    public bool IsActive()
    {
        return fader.IsVisible();
    }

    public bool IsFullyVisible()
    {
        // Stays false while the reveal coroutine is running, even at full fade.
        return fader.progress > 0.99f && newInstructionRoutine == null;
    }

    public bool DoneAnimating()
    {
        return IsFullyVisible() && !slideUpFlag && !isAnimating;
    }

    public void PlayBounceAnimation()
    {
        playBounce = true;
    }

    public void PlaySlideUpAnimation()
    {
        hideUntilNextInstruction = false;
        slideUpFlag = true;
        instructionAppearanceProgress = 0f;
        // Restarting the fader from 0 makes Update hold the panel centred until it has fully faded
        // in again.
        fader.progress = 0f;
    }

    public void AppearInstantly()
    {
        // Does nothing while a reveal is in progress, so a running appearance is not cut short.
        if (instructionAppearanceProgress < 0f)
        {
            hideUntilNextInstruction = false;
            slideUpFlag = false;
            instructionAppearanceProgress = -1f;
            for (int i = 0; i < usedEntryCount; i++)
            {
                entries[i].SetAppearanceProgress(1f);
            }
        }
    }

    public void ClearEntries()
    {
        // Rows are not disabled here; LateUpdate disables every pooled row past the count.
        usedEntryCount = 0;
    }

    public void ResetForNextFrame()
    {
        // Must run before ClearEntries, because it reads the first usedEntryCount rows.
        oldEntries.Clear();
        for (int i = 0; i < usedEntryCount; i++)
        {
            oldEntries.Add(new InstructionEntryState(entries[i].text.text, entries[i].status));
        }
        ClearEntries();
    }

    public InstructionPanelEntry AddEntry(string _text, string _description, InstructionPanelEntry.Status _status, Color? _iconOverride = null)
    {
        Dev.Log("ObjUpdate", "AddEntry");
        // Grows the pool only when every existing instance is already used this frame.
        if (usedEntryCount >= entries.Count)
        {
            entries.Add(Instantiate(entryPrefab, rectTra));
        }

        InstructionPanelEntry entry = entries[usedEntryCount];

        // showDescriptions is false from MoveToCenter until ResetAnimation, so centred panels show
        // titles only.
        if (!showDescriptions)
        {
            _description = null;
        }
        // With no snapshot, nothing flashes. Otherwise a row flashes if it is past last frame's
        // row count or differs in title or status at the same index. For example, a fourth row
        // after a frame of three rows flashes.
        if (oldEntries.Count > 0)
        {
            if (oldEntries.Count <= usedEntryCount || _text != oldEntries[usedEntryCount].title || _status != oldEntries[usedEntryCount].status)
            {
                Dev.Log("ObjUpdate", "FlashBackground");
                entry.FlashBackground();
            }
        }
        entry.SetText(_text, _description, _status, _iconOverride);
        requested = true; 
        usedEntryCount++;
        return entry;
    }

    public void ShowEntries(bool _show)
    {
        // The goals count line is hidden whichever way entries are toggled.
        goalsCount.transform.parent.gameObject.ChangeActive(false);
        for (int i = 0; i < usedEntryCount; i++)
        {
            entries[i].gameObject.ChangeActive(_show);
        }
        if (_show)
        {
            Managers.Instructions.HandleMessage(InstructionManager.readingConfidenceGoalsPanel);
        }
    }

    public void SetFocusTimed()
    {
        focusTimer.SetTimer(focusTime);
    }

    public void SetHidden(bool _instant = false)
    {
        hideTimer.SetTimer(hideTime);
        if (_instant)
        {
            fader.progress = 0f;
        }
    }

    bool ShouldBeOnScreen()
    {
        bool hiddenByTimerFlag = !hideTimer.Complete;
        bool focusedByTimerFlag = !focusTimer.Complete;
        bool requestedFlag = requested && Managers.Turn.CanShowInstructionPanel();
        bool modeFlag = (Managers.UI.on && (Mode.Game() || Mode.TutorialPopup()));
        bool everythingOff = true;
        // tutorialOverride wins over the timers, the mode and minimal mode.
        if (tutorialOverride)
        {
            return true;
        }
        // Otherwise the hide timer must have finished, the UI must be on in game or tutorial popup
        // mode, and minimal mode must be off. On top of that, entries must have been requested
        // this frame and allowed by the turn manager, or the focus timer must still be running.
        return (!hiddenByTimerFlag && everythingOff && modeFlag && (requestedFlag || focusedByTimerFlag)) && !Managers.UI.minimalMode;
    }

    // Update is called once per frame
    void Update()
    {
        if (wizardsDown != null)
        {
            // With no current instruction the comparison is not true, so the indicator stays
            // hidden.
            wizardsDown.SetActive(Managers.Turn.AllWizardsAreDown() && Managers.Instructions.CurrentInstruction?.allowAllWizardsDown == false);
            // The message is replaced for official levels in the Prologue folder.
            if (wizardsDownText != null && Managers.Level.currentFile.IsOfficial() && Managers.Level.currentFile.folder == "Prologue")
            {
                wizardsDownText.text = "Zan Must Survive";
            }
        }

        if (goalsCount != null)
        {
            goalsCount.text = "+" + Dev.CountStringPluralised(usedEntryCount, "Confidence Goal");
        }

        // Outside game mode the pending slide-up simply waits.
        if (slideUpFlag && Mode.Game())
        {
            if (fader.progress >= 1f)
            {
                // Stops any earlier reveal so two never run at once.
                if (newInstructionRoutine != null)
                {
                    StopCoroutine(newInstructionRoutine);
                    newInstructionRoutine = null;
                }
                // Completed instructions are flushed before the new reveal is built.
                Managers.Instructions.FlushCompletedInstructions();

                slideUpFlag = false;
                newInstructionRoutine = StartCoroutine(NewInstructionAnimation());
            }
            else
            {
                MoveToCenter();
            }
        }

        // Forces zero alpha whatever the fader says; PlaySlideUpAnimation and AppearInstantly
        // clear this flag.
        if (hideUntilNextInstruction)
        {
            canvasGroup.alpha = 0f;
            Managers.UI.confidenceGoalPanel.SetHidden(true);
        }
        else
        {
            // Alpha is the curved fade progress multiplied by the instruction manager's fade-out
            // factor.
            canvasGroup.alpha = fader.GetProgress(fadeInCurve) * Managers.Instructions.GetPanelFadeOutAlpha();
        }
    } 

    void LateUpdate()
    {
        shownLastFrame = ShouldBeOnScreen();

        // Runs before requested is cleared, so the next frame's AddEntry calls must set it again.
        fader.Update(shownLastFrame);
        requested = false;
        if (playBounce)
        {
            // The padding is rounded to whole pixels, and the bounce stays active only for this
            // frame.
            float bouncePadding = Dev.Oscilate(bounceFrequency) * bounceHeight;
            layoutGroup.padding.top = Mathf.RoundToInt(bouncePadding);
            Managers.UI.confidenceGoalPanel.SetHidden(false);
            playBounce = false;
            LayoutRebuilder.MarkLayoutForRebuild(rectTra);
        }
        else if (layoutGroup.padding.top != 0)
        {
            layoutGroup.padding.top = 0;
            LayoutRebuilder.MarkLayoutForRebuild(rectTra);
        }
        // During a reveal, row flashes are cancelled and each row follows its share of the
        // progress.
        if (instructionAppearanceProgress >= 0f)
        {
            for (int i = 0; i < usedEntryCount; i++)
            {
                entries[i].CancelBackgroundFlash();
                entries[i].SetAppearanceProgress(Mathf.Clamp01(instructionAppearanceProgress - i));
            }
        }
        for (int i = usedEntryCount; i < entries.Count; i++)
        {
            entries[i].Disable();
        }
    }

    void OnDisable()
    {
        // If disabled mid-reveal, the slide-up is re-armed so that OnEnable restarts it.
        if (instructionAppearanceProgress >= 0)
        {
            slideUpFlag = true;
        }
        ResetAnimation();
    }

    void OnEnable()
    {
        if (slideUpFlag)
        {
            // At 0, LateUpdate keeps every row at zero alpha until the reveal coroutine advances.
            instructionAppearanceProgress = 0;
        }
        else
        {
            AppearInstantly();
        }
        // The panel fades in from hidden after every enable.
        fader.progress = 0f;
    }

    void MoveToCenter()
    {
        showDescriptions = false;
        Vector2 fullScreenPos = new Vector2(Screen.width / 2f, Screen.height / 2f);
        // The null camera maps screen points as for a screen-space overlay canvas.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.parent.GetComponent<RectTransform>(), fullScreenPos, null, out var localPoint);
        var objectSize = rectTra.sizeDelta / 2f;
        layout.enabled = true;
        // With ignoreLayout set, the parent layout group stops positioning the panel, so
        // anchoredPosition can be set freely.
        layout.ignoreLayout = true;
        // Subtracting half the width and adding half the height centres the panel if its pivot is
        // its top-left corner. For example, a 400×200 panel with the screen centre at local (0,0)
        // gets (-200, 100).
        rectTra.anchoredPosition = new Vector2(localPoint.x - objectSize.x,
                                                 localPoint.y + objectSize.y);
        backdrop.enabled = true;
        backdrop.FadeAlpha = 1f;
        Managers.UI.confidenceGoalPanel.SetHidden(true);
    }

    void ResetAnimation()
    {
        if (newInstructionRoutine != null)
        {
            StopCoroutine(newInstructionRoutine);
            newInstructionRoutine = null;
        }
        if (pingInstructionRoutine != null)
        {
            StopCoroutine(pingInstructionRoutine);
            pingInstructionRoutine = null;
        }

        // Returns the panel to its layout slot and restores the backdrop colour faded during the
        // slide-up.
        rectTra.anchoredPosition = Vector2.zero;
        layout.ignoreLayout = false;

        if (backdrop != null)
        {
            backdrop.enabled = false;
            backdrop.color = backdropColor;
        }
        showDescriptions = true;
        instructionAppearanceProgress = -1f;
        isAnimating = false;
    }

    IEnumerator NewInstructionAnimation()
    {
        isAnimating = true;
        MoveToCenter();

        int _instructionsVisible = 0;

        // Runs for instructionAppearanceTime per entry on unscaled time, so it also runs with time
        // scale at 0. For example, 0.3 s and 3 entries give 0.9 s.
        for (float timer = 0f; timer < instructionAppearanceTime * usedEntryCount; timer += Time.unscaledDeltaTime)
        {
            instructionAppearanceProgress = timer / instructionAppearanceTime;
            // The +1 plays the sound as each row starts appearing: at timer 0 i becomes 1, and at
            // 0.45 s (progress 1.5) it becomes 2.
            int i = Mathf.Clamp(Mathf.FloorToInt(instructionAppearanceProgress) + 1, 0, usedEntryCount);
            if (i > _instructionsVisible)
            {
                Managers.Sound.PlaySound(Managers.Sound.objectiveAppear);
                _instructionsVisible = i;
            }
            Managers.UI.confidenceGoalPanel.SetHidden(true);
            yield return null;
        }
        instructionAppearanceProgress = -1f;

        // The centred hold also uses real time.
        float _endTime = Time.realtimeSinceStartup + centeredTime;
        while (Time.realtimeSinceStartup < _endTime)
        {
            Managers.UI.confidenceGoalPanel.SetHidden(true);
            yield return null;
        }

        Vector2 _startPos = rectTra.anchoredPosition;
        Color _startColor = backdrop.color;
        Color _endColor = _startColor;
        _endColor.a = 0f;

        for (float timer = 0f; timer < slideUpTime; timer += Time.unscaledDeltaTime)
        {
            float _animationProgress = slideUpCurve.Evaluate(timer / slideUpTime);
            rectTra.anchoredPosition = Vector2.Lerp(_startPos, Vector2.zero, _animationProgress);
            // Color.Lerp clamps t, so the backdrop is fully transparent once the curve reaches
            // 0.1.
            backdrop.color = Color.Lerp(_startColor, _endColor, _animationProgress * 10);
            Managers.UI.confidenceGoalPanel.SetHidden(true);
            yield return null;
        }

        // Clears isAnimating and the routine handle, which lets DoneAnimating and IsFullyVisible
        // become true.
        ResetAnimation();
    }
}
