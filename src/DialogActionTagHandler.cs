/*
 * Invokes the assigned UnityAction each time the conversation sends this handler's tag.
 */
using UnityEngine;
using UnityEngine.Events;

public class DialogActionTagHandler : TagHandler
{
    public UnityAction action;

    protected override void TriggerChange()
    {
        action.Invoke();
    }
}
