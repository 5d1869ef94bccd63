/*
 * Button that fires its click only after being held. Each frame Update advances a Fader while the
 * menu click control is held on a clickable button and mirrors its progress into fillImage. Once
 * that progress reaches 1, OnFilled resets it and runs the base click. A second click inside the
 * double-click timer's window, or any click when beInstantInstead is true, skips the hold and
 * fires at once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Wizards;

public class FillButton : Button
{
    protected Fader fillFader = new Fader(0.4f, 0);

    public Image fillImage;
    protected ManualTimer doubleClickTimer = new ManualTimer(0.3f);
    protected virtual bool beInstantInstead => false;

    protected override void Awake()
    {
        base.Awake();

        // Taken out of imagesToColour so whatever the base class applies to that list leaves the
        // fill image alone.
        imagesToColour.Remove(fillImage);
    }

    protected override void OnClicked()
    {
        Dev.Log("ButtonHover", "OnClicked");
        // A single click only starts the timer; the base click is reached through OnFilled, either
        // by holding or by clicking again within 0.3 seconds.
        if (doubleClickTimer.started || beInstantInstead)
        {
            Dev.Log("ButtonHover", "set to zero by double click");
            fillFader.progress = 0;
            OnFilled(); //Make certain the fill is complete.
        }
        else
        {
            doubleClickTimer.Start();
        }
    }

    protected override void Update()
    {
        base.Update();
        Dev.Log("ButtonHover", "clickable");
        Dev.Log("ButtonHover", "clickable && Managers.Input.ControlIsPressed()", clickable && Managers.Input.ControlIsPressed("MenuClick"));
        fillFader.Update(clickable  && Managers.Input.ControlIsPressed("MenuClick"));
        Dev.Log("ButtonHover", "fillFader.progress", fillFader.progress);
        fillImage.fillAmount = fillFader.progress;
        Dev.Log("ButtonHover", " fillImage.fillAmount", fillImage.fillAmount);


        if (fillFader.progress >= 1f)
        {
            OnFilled();
        }

        // Stopping a completed timer closes the double-click window, so a later click starts a
        // fresh one.
        if (doubleClickTimer.Complete)
        {
            doubleClickTimer.Stop();
        }
    }

    protected virtual void OnFilled()
    {
        Dev.Log("ButtonHover", "OnFilled");
        Dev.Log("ButtonHover", "set to zero by filled");
        // Reset before firing so the next Update does not still see progress at 1 and fire a
        // second time.
        fillFader.progress = 0;
        base.OnClicked();
    }
}
