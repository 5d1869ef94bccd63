/*
 * A clickable UI control built from its own Image or RoundedPanel, its child images and its text,
 * all driven by a per-frame Update. Each frame it decides visibility, works out hover from the
 * mouse or from a gamepad anchor that points at it, and, when hovered and available, asks the
 * shared click-priority manager for the right to take input before firing OnClicked. A press that
 * is refused priority is buffered and retried on the next frame only, as long as hover continues.
 * After input handling it refreshes border, background, image colour and text colour, and
 * subclasses change behaviour by overriding the virtual hooks and predicates.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Wizards.UI;

public class Button : MonoBehaviour
{
    /// <summary>
    /// Filled from this object's own RectTransform in Awake when left unset in the inspector.
    /// </summary>
    public RectTransform myRectTra;
    /// <summary>
    /// Only these images are tinted by UpdateImageColour, unlike allMyImages, which are only
    /// switched on and off by SetVisible.
    /// </summary>
    public List<Image> imagesToColour = new List<Image>();
    /// <summary>
    /// Every child Image except those carrying a ButtonGamepadAnchor, enabled and disabled together
    /// by SetVisible.
    /// </summary>
    protected List<Image> allMyImages;
    /// <summary>
    /// The Image on this same object; Awake deactivates it and sets it to null when a RoundedPanel
    /// is also present.
    /// </summary>
    protected Image background;
    public Image highlightBorder;
    public TextMeshProUGUI myText;
    /// <summary>
    /// The last value passed to SetVisible; the base IsAvailable returns it, so a hidden button is
    /// never available unless a subclass overrides that.
    /// </summary>
    public bool visible;
    protected RoundedPanel newBackground;
    public bool borderTakesImageColour;

    /// <summary>
    /// True only on a frame where the button was hovered and available; the base border shows
    /// exactly when it is set.
    /// </summary>
    protected bool clickable;
    public AudioClip clickSound;
    public UnityEvent onClickEvent;
    public bool colourTextWhenHovered;
    Wizards.UI.MouseOverCheck mouseOver;
    /// <summary>
    /// Set when a press arrived while hovered but click priority was refused, so the click can fire
    /// on the next frame if priority is granted then.
    /// </summary>
    bool bufferClickNoPriority;

    [FormerlySerializedAsAttribute("availableColour")]
    public Color unselectedColour = new Color(1, 1, 1);
    [FormerlySerializedAsAttribute("selectedColour")]
    public Color activeColour = new Color(0.76f, 1, 0.23f);

    /// <summary>
    /// When false, Update cancels hover whenever IsActive or IsAvailable is false, so no hover
    /// effects or clicks reach an unavailable button.
    /// </summary>
    public virtual bool canHoverWhileUnavailable => true;
    public bool isHovering { get; protected set; }
    protected virtual Color textColor => Color.white;
    protected virtual Color unavailableColour => new Color(1, 1, 1, 0.3f);
    public virtual Wizards.Controls.ClickPriority clickPriority => Wizards.Controls.ClickPriority.buttonPriority;
    private CanvasGroup myCanvasGroup;
    /// <summary>
    /// With no parent CanvasGroup the button always counts as interactible; with one, a group alpha
    /// of 0.5 blocks it even if the group is marked interactable.
    /// </summary>
    public bool CanvasIsInteractible => myCanvasGroup == null || (myCanvasGroup.alpha >= 0.8f && myCanvasGroup.interactable);

    protected virtual void Awake()
    {
        background = GetComponent<Image>();
        newBackground = GetComponent<RoundedPanel>();
        myCanvasGroup = GetComponentInParent<CanvasGroup>();
        if (myRectTra == null)
        {
            myRectTra = GetComponent<RectTransform>();
        }

        allMyImages = new List<Image>(GetComponentsInChildren<Image>().Where(i => i.GetComponent<ButtonGamepadAnchor>() == null));
        if (myText == null)
        {
            myText = GetComponentInChildren<TextMeshProUGUI>();
        }
        isHovering = false;
        // Starts hidden, so nothing shows until the first Update applies ShouldBeVisible.
        SetVisible(false);

        // When both a RoundedPanel and an Image background exist, the RoundedPanel wins and the
        // Image's object is deactivated.
        if (newBackground != null)
        {
            if (background != null || highlightBorder != null)
            {
                if (background != null)
                {
                    Dev.LogError("Button", this.name, "has both a RoundedPanel and Image background, disabling background");
                    background.gameObject.SetActive(false);
                    background = null;
                }
            }
        }
        mouseOver = new MouseOverCheck(this);
        bufferClickNoPriority = false;
    }

    protected virtual void Start()
    {
    }

    protected virtual void Update()
    {
        SetVisible(ShouldBeVisible());
        bool wasAlreadyHovering = isHovering;
        // Mouse hover needs all four checks; the priority check comes before the mouse-over test.
        isHovering = visible && CanvasIsInteractible && Managers.ClickPriority.Check(clickPriority) && mouseOver.Check();
        bool isHoveringViaAnchor = false;
        // Gamepad fallback: if the virtual cursor's nearest anchor is a ButtonGamepadAnchor bound
        // to this button, it counts as hovered even without the mouse.
        if (!isHovering)
        {
            if (Managers.VirtualCursor.NearestAnchor is ButtonGamepadAnchor)
            {
                var btnAnchor = (ButtonGamepadAnchor)Managers.VirtualCursor.NearestAnchor;
                if (btnAnchor != null && btnAnchor.button == this)
                {
                    isHovering = true;
                    isHoveringViaAnchor = true;
                }
            }
        }
        if (!canHoverWhileUnavailable)
        {
            if (!IsActive() || !IsAvailable())
            {
                isHovering = false;
            }
        }
        // Enter and exit fire only on a change of state, and only after the availability override
        // above, so a button that becomes unavailable while hovered gets OnHoverExit.
        if (isHovering && !wasAlreadyHovering) { OnHoverEnter(); }
        else if (!isHovering && wasAlreadyHovering) { OnHoverExit(); }

        clickable = false;
        bool requestUnderPriority = false;
        if (isHovering)
        {
            Dev.Log("ButtonHover", "hovered");
            OnHover(isHoveringViaAnchor);
            // Priority is requested on every hovered frame, even when the button is unavailable.
            bool cdGood = Managers.ClickPriority.Request(this.clickPriority);
            Dev.Log("ButtonHover", "clickPriority:", cdGood);
            if (IsAvailable())
            {
                Dev.Log("ButtonHover", "IsAvailable");
                clickable = true;
                bool controlDown = Managers.Input.ControlDown("MenuClick") ||
                                   Managers.Input.ControlDown("MenuSelect");
                // When hovered through an anchor, only a gamepad MenuSelect counts, so a mouse or
                // keyboard press does not click a button that is merely anchor-hovered.
                if (isHoveringViaAnchor)
                {
                    controlDown = Managers.Input.ControlDown("MenuSelect") &&
                            Managers.Input.CurrentControlIsDevice("MenuSelect", Wizards.Controls.InputManager.Device.Gamepad);
                }
                // A buffered press from the previous frame fires here without a new press once
                // priority is granted.
                if (cdGood && (controlDown || bufferClickNoPriority))
                {
                    // The anchor lock is cleared before the click handler runs, so a lock set by
                    // the handler itself is kept.
                    Managers.VirtualCursor.LockAnchor(null);
                    OnClicked();
                }
                else if (!cdGood && controlDown) { requestUnderPriority = true; }


                bool controlHeld = Managers.Input.ControlIsPressed("MenuClick") ||
                                   Managers.Input.ControlDown("MenuSelect");
                if (isHoveringViaAnchor)
                {
                    controlHeld = Managers.Input.ControlIsPressed("MenuSelect") &&
                                  Managers.Input.CurrentControlIsDevice("MenuSelect", Wizards.Controls.InputManager.Device.Gamepad);
                }
                // WhileHeld runs on every frame that the press continues, with priority, while
                // hovered and available.
                if (cdGood && controlHeld)
                {
                    WhileHeld();
                }
            }
            // The buffer keeps only this frame's refused press, so an older refused press is
            // dropped if priority is refused again.
            if (requestUnderPriority) { bufferClickNoPriority = true; }
            else { bufferClickNoPriority = false; }
        }
        else { bufferClickNoPriority = false; }
        // Visuals are refreshed after input handling so this frame's clickable value drives the
        // border.
        SetBorderVisible(ShouldShowBorder());
        SetBackgroundVisible(ShouldShowBackground());
        UpdateImageColour();
        UpdateTextColour();
    }

    protected virtual void WhileHeld()
    {

    }

    protected virtual void OnHover(bool _anchorHovering) { Managers.Cursor.Set(CursorManager.CursorType.action); }
    protected virtual void OnHoverEnter() { }
    protected virtual void OnHoverExit() { }

    public virtual bool IsAvailable() { return visible; }
    protected virtual bool IsActive() { return true; }

    protected virtual void OnClicked()
    {
        PlayClickSound();
        if (onClickEvent != null) { onClickEvent.Invoke(); }
    }

    protected virtual void PlayClickSound() { Managers.Sound.PlaySound(clickSound); }

    /// <summary>
    /// Fires OnClicked directly, skipping hover, priority and input, but only when active and
    /// available; the return value reports whether it fired.
    /// </summary>
    public virtual bool SimulateClick()
    {
        Dev.Log("EnterNoUI", "foresee SimulateClick", "active", this.IsActive(), "available", this.IsAvailable());
        if (IsActive() && IsAvailable())
        {
            OnClicked();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Visible only while no fade is running and the UI manager exists and is on; a missing UI
    /// manager makes it hidden.
    /// </summary>
    protected virtual bool ShouldBeVisible()
    {
        if (Managers.Fade == null || !Managers.Fade.FadeIsInProgress())
        {
            if (Managers.UI != null) { return Managers.UI.on; }
        }
        return false;
    }

    /// <summary>
    /// Unavailable beats active; since the base IsActive is always true, unselectedColour is only
    /// used by subclasses whose IsActive can return false.
    /// </summary>
    protected virtual Color GetImageColour()
    {
        if (!IsAvailable()) { return unavailableColour; }
        else if (IsActive()) { return activeColour; }
        return unselectedColour;
    }

    protected virtual bool ShouldShowBorder()
    {
        return clickable;
    }

    protected virtual bool ShouldShowBackground()
    {
        return true;
    }

    /// <summary>
    /// Example: available, hovered and colourTextWhenHovered set gives activeColour; available
    /// otherwise gives textColor; unavailable gives unavailableColour, whatever the hover state.
    /// </summary>
    protected virtual void UpdateTextColour()
    {
        if (myText != null)
        {
            if (IsAvailable())
            {
                if (isHovering && colourTextWhenHovered) { myText.color = activeColour; }
                else { myText.color = textColor; }
            }
            else { myText.color = unavailableColour; }
        }
    }

    protected virtual void SetBorderVisible(bool _visible)
    {
        if (highlightBorder != null) { highlightBorder.enabled = _visible; }
        if (newBackground != null)
        {
            newBackground.HasBorder = _visible;
        }
    }

    protected virtual void SetBackgroundVisible(bool _visible)
    {
        // The panel is shown only when the button is visible and the caller asks for it, so it
        // never reappears on a hidden button.
        if (newBackground != null) { newBackground.enabled = (visible && _visible); }
    }

    protected virtual void SetVisible(bool _visible)
    {
        visible = _visible;
        foreach (Image im in allMyImages)
        {
            im.enabled = _visible;
        }
        if (myText != null) { myText.enabled = _visible; }
        if (newBackground != null) { newBackground.enabled = _visible; }
    }

    protected virtual void UpdateImageColour()
    {
        Color c = GetImageColour();
        foreach (Image im in imagesToColour) im.color = c;
        if (borderTakesImageColour && newBackground != null) { newBackground.BorderColor = c; }
    }


    /// <summary>
    /// While a screenshot is pending, visibility is applied as soon as the object is enabled rather
    /// than waiting for the next Update.
    /// </summary>
    protected virtual void OnEnable()
    {
        if (Managers.Screenshot != null && Managers.Screenshot.ScreenshotPending)
        {
            SetVisible(ShouldBeVisible());
        }
    }

    /// <summary>
    /// Hover is closed with OnHoverExit and any buffered click is dropped, so re-enabling does not
    /// fire a stale click.
    /// </summary>
    void OnDisable()
    {
        if (isHovering) { OnHoverExit(); isHovering = false; }
        SetVisible(false);
        bufferClickNoPriority = false;
    }
}
