/*
 * Base step for ScriptedActionList, which calls WhenReachedInList on reaching it, polls IsComplete
 * each frame to advance, and calls ResetAction on restart and InstantComplete when skipping. By
 * default a step does nothing and counts as complete.
 */
using UnityEngine;

public class ScriptedAction : MonoBehaviour
{
	public string description;
	[HideInInspector]
	public ScriptedActionList myList;

	public virtual void WhenReachedInList()
	{
		Dev.Log("ResetList", "triggering", description);
		Execute();
	}

	public bool IsCurrentAction()
	{
		if (myList == null)
		{
			Dev.LogError("ScriptedAction ", this, " has no list assigned");
		}
		return myList.currentAction == this;
	}

	public virtual void Execute()
	{

	}

	public virtual void ResetAction() {}

	public virtual void Update() {}
	public virtual void InstantComplete()
	{
		Execute();
	}
	public virtual bool IsComplete() { return true; }
}
