/*
 * Untimed step that completes when the conversation passes HandleTag a tag equal to triggerTag. It
 * stays in the conversation's handler list from Start to OnDestroy, and ignores matches while not
 * current unless completeEvenIfInactive is set.
 */
using UnityEngine;

public class ScriptedWaitForTag : ScriptedAction
{
    public string triggerTag;
    public bool isComplete;
    public bool completeEvenIfInactive;

    void Start()
    {
        Managers.Conversation.scriptedTagHandlers.Add(this);
    }

    public override void ResetAction()
    {
        base.ResetAction();
        isComplete = false;
    }

    private void OnDestroy()
    {
        Managers.Conversation.scriptedTagHandlers.Remove(this);
    }

    public void HandleTag(string _tag)
    {
        if(_tag == triggerTag)
        {
            if(IsCurrentAction() || completeEvenIfInactive)
            {
                isComplete = true;
            }
        }
    }

    public override bool IsComplete()
    {
        return isComplete;
    }
}
