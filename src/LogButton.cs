/*
 * Event log toggle. In game mode it reads "Hide Log" while the log is summoned, otherwise "Event
 * Log" plus a coloured count of important entries when there are any. A click flips the log's
 * summoned state.
 */
using UnityEngine;
using Wizards;

public class LogButton : Button
{
    public Color numberColour;

    protected override void Awake()
    {
        base.Awake();

        activeColour = Color.white;
    }

    protected override void Update()
    {
        base.Update();

        if (Mode.Game())
        {
            if (Managers.Events.summoned)
            {
                myText.text = "Hide Log";
                return;
            }

            string text = "Event Log";

            if (Managers.Events.importantLogCount > 0)
            {
                // The colour is written as an RGBA hex rich-text tag; pure red, for example,
                // becomes FF0000FF around the count.
                text += $" <color=#{ColorUtility.ToHtmlStringRGBA(numberColour)}>{Managers.Events.importantLogCount}</color>";
            }

            myText.text = text;
        }
    }

    protected override void OnClicked()
    {
        base.OnClicked();

        Managers.Events.SummonEventsLog(!Managers.Events.summoned);
    }

    protected override bool ShouldBeVisible()
    {
        if (!Mode.Game())
        {
            return false;
        }

        // The null check on Managers.Events comes before CanBeShown and AnyLogToShow, so
        // short-circuiting keeps those calls off a null manager.
        return base.ShouldBeVisible() && Managers.Events != null && Managers.Events.CanBeShown() && Managers.Events.AnyLogToShow();
    }
}
