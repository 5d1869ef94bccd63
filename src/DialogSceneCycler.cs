/*
 * Keeps one object of a list active, beginning at index. It advances to the next object, wrapping
 * at the end, when its tag arrives or when TriggerFromScriptedActionList is called. ProgressStates
 * is virtual so subclasses can change how a step happens.
 */
using System.Collections.Generic;
using UnityEngine;

public class DialogSceneCycler : TagHandler
{
    public List<GameObject> states;
    public int index;

    protected override void Start()
    {
        base.Start();
        UpdateStates();
    }

    void UpdateStates()
    {
        foreach (var item in states)
        {
            item.SetActive(false);
        }

        // index must lie within states, both at Start and after each wrap. An empty list fails
        // here.
        states[index].SetActive(true);
    }

    protected virtual void ProgressStates()
    {
        index = (index + 1) % states.Count;
        UpdateStates();
    }

    public void TriggerFromScriptedActionList()
    {
        TriggerChange();
    }

    protected override void TriggerChange()
    {
        ProgressStates();
    }
}
