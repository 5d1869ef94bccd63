/*
 * Scripted-list step that switches one object on or off when its timer fires. When disableOnAwake
 * is set it hides the object on Awake, and ResetAction repeats that hiding so a replayed list
 * starts from the same state.
 */
using UnityEngine;

public class ScriptedObjectActivator : TimedScriptedAction
{
    public bool turnOn = true;
    public GameObject thingToActivate;
    public bool disableOnAwake = true;

    public override void ResetAction()
    {
        Dev.Log("ResetList", "resetting", description);
        if (disableOnAwake)
        {
            thingToActivate.SetActive(false);
        }
    }

    private void Awake()
    {
        ResetAction();
    }

    public override void Execute()
    {
        base.Execute();
        Dev.Log("ResetList", "activating", thingToActivate != null ? thingToActivate.name : null);
        if (thingToActivate != null)
        {
            thingToActivate.SetActive(turnOn);
            Dev.Log("ResetList", "done, its active is now", thingToActivate.activeInHierarchy);
        }
    }
}
