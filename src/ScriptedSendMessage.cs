/*
 * Timed step that broadcasts its message string through the message manager when it executes.
 */
using UnityEngine;
using UnityEngine.Events;

public class ScriptedSendMessage : TimedScriptedAction
{
    public string message;

    public override void Execute()
    {
        base.Execute();
        Managers.Message.SendMessage(message);
    }
}
