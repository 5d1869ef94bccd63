/*
 * Two-step button: the first click plays firstClickSound and arms a confirm state that swaps the
 * label for confirmMessage, and the next click calls OnConfirmed, which clears the state and runs
 * Button's click sound and event. Subclasses can set SkipConfirmation so that a single click
 * confirms.
 */
using UnityEngine;

public class ConfirmButton : Button
{
    public GameObject confirmMessage;
    public AudioClip firstClickSound;
    protected bool wasClickedOnce;
    bool simulateOverride = false;
    protected virtual bool SkipConfirmation => false;
    /// <summary>
    /// True when armed or when confirmation is skipped, so OnClicked goes straight to OnConfirmed.
    /// </summary>
    public bool ClickedOnce => wasClickedOnce || SkipConfirmation;
    protected override void Start()
    {
        base.Start();
        borderTakesImageColour = false;
        wasClickedOnce = false;
        simulateOverride = false;
    }

    protected override void Update()
    {
        base.Update();
        // The confirm message and the label are shown alternately, and both are hidden when the
        // button is hidden.
        confirmMessage.SetActive(visible && wasClickedOnce);
        myText.gameObject.SetActive(visible && !wasClickedOnce);
    }

    protected override void OnClicked()
    {
        if (ClickedOnce) { wasClickedOnce = false; OnConfirmed(); }
        else
        {
            Managers.Sound.PlaySound(firstClickSound);
            wasClickedOnce = true;
        }
    }

    public override bool SimulateClick()
    {
        if (base.SimulateClick())
        {
            simulateOverride = true;
            return true;
        }
        return false;
    }
    protected override void OnHover(bool _anchorHovering)
    {
        base.OnHover(_anchorHovering);
        simulateOverride = false;
    }

    protected virtual void OnConfirmed()
    {
        wasClickedOnce = false;
        simulateOverride = false;
        base.OnClicked();
    }
}
