using UnityEngine;

/// <summary>
/// Untimed step that completes when its message is broadcast. It listens from Start to OnDestroy,
/// so a message sent before the step is reached can already mark it complete unless onlyIfCurrent
/// is set.
/// </summary>
public class ScriptedWaitForMessage : ScriptedAction
{
    public string message;
    public bool isComplete;
    public bool onlyIfCurrent;

    void Start()
    {
        Managers.Message.StartListening(message, MarkAsComplete);
    }

    void OnDestroy()
    {
        Managers.Message.StopListening(message, MarkAsComplete);
    }

    public override void ResetAction()
    {
        base.ResetAction();
        isComplete = false;
    }

    void MarkAsComplete()
    {
        Dev.Log("ScriptedWaitForMessage", "MarkAsComplete", message);
        if(IsCurrentAction() || !onlyIfCurrent)
        {
            isComplete = true;
        }
    }

    void OnDisable()
    {
        Dev.Log("ScriptedWaitForMessage", "Disabled!! Why!!");
    }

    public override bool IsComplete()
    {
        return isComplete;
    }
}
