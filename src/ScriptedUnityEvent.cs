/*
 * Timed step that invokes a UnityEvent once. It can also fire early when a named message arrives.
 * The isComplete guard makes whichever trigger comes first the only run until ResetAction clears
 * it.
 */
using UnityEngine;
using UnityEngine.Events;

public class ScriptedUnityEvent : TimedScriptedAction
{
    public UnityEvent eventToPerform;
    bool isComplete;
    public string instantTriggerMessage;

    void Start()
    {
        if (!string.IsNullOrEmpty(instantTriggerMessage))
        {
            Managers.Message.StartListening(instantTriggerMessage, Execute);
        }
    }

    void OnDestroy()
    {
        if (!string.IsNullOrEmpty(instantTriggerMessage))
        {
            Managers.Message.StopListening(instantTriggerMessage, Execute);
        }
    }

    public override void Execute()
    {
        // The guard stops a message-triggered run and the timer's later Execute from both invoking
        // the event.
        if (!isComplete)
        {
            base.Execute();

            if (eventToPerform != null)
            {
                eventToPerform.Invoke();
            }

            isComplete = true;
        }
    }

    public override void ResetAction()
    {
        base.ResetAction();
        isComplete = false;
    }
}
