/*
 * A button that needs a confirming gesture: a press starts a drag whose fill follows the cursor
 * across the button, and releasing at or past the right edge fires the click; a second press
 * inside the double-click window fires it as well. OnFilled runs Button's click sound and event
 * and sets confirmed, and SimulateClick fills at once without any gesture.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using Wizards;

public class DragFillButton : Button
{
    public DragFillProgress fillProgress;

    /// <summary>
    /// The button width captured at the press, used as the divisor for Progress.
    /// </summary>
    float startX;
    /// <summary>
    /// Set when the button fills; this class never clears it.
    /// </summary>
    protected bool confirmed;

    public bool dragging { get; private set; }
    float Progress
    {
        get
        {
            if (!dragging) { return 0; }
            // The local mouse x measured from the button's left edge against its width: 0 at the
            // left edge, 1 at the right edge, whatever the pivot.
            return (GetRelativeMouseX() - myRectTra.rect.xMin) / startX;
        }
    }
    /// <summary>
    /// The double-click window; a second press counts only while the timer is started and not yet
    /// complete.
    /// </summary>
    ManualTimer doubleClickTimer = new ManualTimer(0.5f);

    protected override void Start()
    {
        base.Start();
        borderTakesImageColour = false;
        // Stopped at start so the first press is not taken as the second half of a double click.
        doubleClickTimer.Stop();
    }

    protected override void Update()
    {
        base.Update();
        // The fill tracks the cursor only while dragging, held and granted click priority; losing
        // any of these ends the drag.
        if (dragging && Managers.Input.ControlIsPressed("MenuClick") && Managers.ClickPriority.Request(this.clickPriority))
        {
            fillProgress.SetProgress(Progress);
            Dev.Log("DragFill", "mouse", GetRelativeMouseX(), "start", startX, "Progress", Progress);
        }
        else
        {
            // Fires only on release with Progress at or past 1. Example: width 200, xMin -100,
            // local mouse x 105 gives (105 + 100) / 200 = 1.025, so it fills; losing priority
            // while still held cancels the drag without firing.
            if (dragging && !Managers.Input.ControlIsPressed("MenuClick") && Progress >= 1) { OnFilled(); }
            dragging = false;
            fillProgress.SetProgress(0);
        }
        fillProgress.Show(dragging);
    }

    protected override void UpdateImageColour()
    {
        base.UpdateImageColour();
    }

    protected override void OnClicked()
    {
        // A second press inside the window fills immediately, and any other press starts the
        // window.
        if (doubleClickTimer.started && !doubleClickTimer.Complete) { doubleClickTimer.Stop(); OnFilled(); }
        else { doubleClickTimer.Start(); }
        dragging = true;
        startX = myRectTra.rect.width;
    }

    public override bool SimulateClick()
    {
        // Also requires ShouldBeVisible, which the base SimulateClick does not check.
        if (IsActive() && IsAvailable() && ShouldBeVisible())
        {
            OnFilled();
            return true;
        }
        return false;
    }

    protected virtual void OnFilled()
    {
        base.OnClicked();
        confirmed = true;
    }

    protected override bool ShouldShowBorder() { return base.ShouldShowBorder() || dragging; }

    float GetRelativeMouseX()
    {
        Vector2 relativeMousePos;
        // A null camera is what the Unity API expects for a screen-space overlay canvas.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(myRectTra, Managers.Input.CursorPosition, null, out relativeMousePos);
        return relativeMousePos.x;
    }

}
