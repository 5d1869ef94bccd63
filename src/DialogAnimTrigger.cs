/*
 * When its tag arrives, sets the named trigger on each Animator in the list and logs each send.
 * Subclasses extend TriggerChange and call the base to keep this behaviour.
 */
using System.Collections.Generic;
using UnityEngine;

public class DialogAnimTrigger : TagHandler
{
    public List<Animator> animControllers = new List<Animator>();

    public string trigger;

    protected override void Start()
    {
        base.Start();
    }

    protected override void TriggerChange()
    {
        foreach (var item in animControllers)
        {
            Dev.Log("PyroBump", "sending", item, "trigger", trigger, "in response to tag", triggerTag);
            item.SetTrigger(trigger);
        }
    }
}
