/*
 * Base for polled UI buttons. Each frame Update recomputes visibility, then hover from visibility,
 * click priority and the mouse-over test. A click goes through only if the button wins the
 * click-priority request and is available. Subclasses change the behaviour through the virtual
 * hooks.
 */
using UnityEngine;
using Wizards;
using Wizards.Controls;
using Wizards.UI;

public class BasicButton : MonoBehaviour
{
    public bool isHovering { get; protected set; }
    public bool visible;
    protected bool clickable;
    public AudioClip clickSound;

    private MouseOverCheck mouseOver;

    public virtual ClickPriority clickPriority
    {
        get { return ClickPriority.buttonPriority; }
    }

    public UnityEngine.Events.UnityEvent onClickEvent;

    protected virtual void Awake()
    {
        isHovering = false;
        // Buttons start hidden until the first Update finds that ShouldBeVisible holds.
        SetVisible(false);
        mouseOver = new MouseOverCheck(this);
    }

    virtual protected void Update()
    {
        SetVisible(ShouldBeVisible());

        // Hover needs visibility, a passing priority check and the cursor over the button, so
        // hidden buttons never react.
        isHovering = visible && Managers.ClickPriority.Check(clickPriority) && mouseOver.Check();

        // Reset every frame, so the border shown by ShouldShowBorder reflects only this frame's
        // result.
        clickable = false;

        if (isHovering)
        {
            Dev.Log("ButtonHover", "hovered");

            OnHover();

            if (Managers.ClickPriority.Request(clickPriority))
            {
                Dev.Log("ButtonHover", "clickPriority");

                if (IsAvailable())
                {
                    Dev.Log("ButtonHover", "IsAvailable");

                    clickable = true;
                    // A press that begins this frame clicks once; WhileHeld runs on every frame
                    // the control stays down.
                    if (Managers.Input.ControlDown("MenuClick"))
                    {
                        OnClicked();
                    }
                    if (Managers.Input.ControlIsPressed("MenuClick"))
                    {
                        WhileHeld();
                    }
                }
            }
        }
    }

    virtual protected void WhileHeld()
    {
    }

    virtual protected void OnHover()
    {

    }

    virtual protected bool IsAvailable()
    {
        return visible;
    }

    virtual protected bool IsActive()
    {
        return true;
    }

    virtual protected void OnClicked()
    {
        Managers.Sound.PlaySound(clickSound, SoundType.Gameplay);
        if (onClickEvent != null)
        {
            onClickEvent.Invoke();
        }
    }

    /// <summary>
    /// Skips hover and click priority entirely but still requires the button to be active,
    /// available and visible.
    /// </summary>
    virtual public bool SimulateClick()
    {
        if (IsActive() && IsAvailable() && ShouldBeVisible())
        {
            OnClicked();
            return true;
        }
        return false;
    }

    virtual protected bool ShouldBeVisible()
    {
        // By default buttons hide during any screen fade or while the UI is switched off.
        return !Managers.Fade.FadeIsInProgress() && Managers.UI.on;
    }

    virtual protected bool ShouldShowBorder()
    {
        return clickable;
    }

    virtual protected bool ShouldShowBackground()
    {
        return true;
    }


    virtual protected void SetVisible(bool _visible)
    {
        visible = _visible;
    }

    /// <summary>
    /// Clears visibility and hover so a re-enabled button starts from a neutral state.
    /// </summary>
    private void OnDisable()
    {
        SetVisible(false);
        isHovering = false;
    }
}
