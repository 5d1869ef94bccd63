/*
 * Timed step that, once reached, waits for MenuSelect while it is the current action, or for an
 * optional auto-progress timer.
 */
using UnityEngine;

public class ScriptedWaitForClick : TimedScriptedAction
{
    public bool complete = false;

    public float autoProgressAfter = -1f;
    EggTimer autoProgressTimer = new EggTimer(0f, true);

    public override void WhenReachedInList()
    {
        base.WhenReachedInList();
        complete = false;

        // -1 disables auto-progress. Any other value sets complete that many seconds after the
        // step is reached, though IsComplete still waits for the delay timer too.
        if(autoProgressAfter != -1f)
        {
            autoProgressTimer.SetAndStart(autoProgressAfter);
        }
    }

    public override void Update()
    {
        base.Update();

        if (autoProgressTimer.ReadyToPing)
        {
            autoProgressTimer.Ping();
            complete = true;
        }

        if (IsCurrentAction() && Managers.Input.ControlDown("MenuSelect"))
        {
            complete = true;
        }
    }

    public override bool IsComplete()
    {
        return (base.IsComplete() && complete);
    }
}
