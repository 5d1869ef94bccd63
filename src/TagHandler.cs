/*
 * Base class for components that react to conversation tags. Each handler adds itself to
 * Managers.Conversation.tagHandlers on Start and removes itself on destroy. HandleTag compares an
 * incoming tag with triggerTag and calls TriggerChange, which subclasses override.
 */
using System.Collections.Generic;
using UnityEngine;

public class TagHandler : MonoBehaviour
{
    public string triggerTag;

    protected virtual void Start()
    {
        Managers.Conversation.tagHandlers.Add(this);
    }

    protected virtual void OnDestroy()
    {
        Managers.Conversation.tagHandlers.Remove(this);
    }

    public virtual void HandleTag(string tag)
    {
        // An empty tag never matches, so a handler without a triggerTag does nothing.
        if(tag == triggerTag && tag != "")
        {
            Dev.Log("SceneCycle", "tag handler got a match", tag);
            TriggerChange();
        }
    }

    protected virtual void TriggerChange()
    {

    }

    protected virtual void Update() { }
}
