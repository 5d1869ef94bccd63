using System.Collections.Generic;
using UnityEngine;

public class ScriptedActionList : MonoBehaviour
{
	[UnityEngine.Serialization.FormerlySerializedAs("playOnAwake")]
	public bool playOnStart = true;
	public bool restartOnEnable = true;

	/// <summary>
	/// Order follows GetComponents, which is the component order on the GameObject.
	/// </summary>
	private List<ScriptedAction> actions = new List<ScriptedAction>();
	private int index;

	[HideInInspector] public bool finished;

	public ScriptedAction currentAction;

	/// <summary>
	/// Throws when there are no enabled actions.
	/// </summary>
	private ScriptedAction NextAction { get { return actions[index]; } }

	private float debugTimer;

	public bool loop;

	#region Unity Methods
	void Awake()
	{
		var foundActions = GetComponents<ScriptedAction>();
		foreach (var action in foundActions)
		{
			//if we add disabled components, they won't get unpaused or prewarmed when they're supposed to
			if (action.enabled)
			{
				actions.Add(action);
				action.myList = this;
			}
		}
		debugTimer = 0;
	}

	void Start()
	{
		if (playOnStart && !restartOnEnable)
		{
			TriggerNextAction();
		}
	}

	public void StartFromTheTop()
	{
		ResetAllActions();
		finished = false;
		index = 0;
		TriggerNextAction();
	}

	void ResetAllActions()
	{
		foreach (ScriptedAction a in actions)
		{
			a.ResetAction();
			Dev.Log("ResetList", "resetting", a.description);
		}
	}

	void TriggerNextAction()
	{
		currentAction = NextAction;
		Dev.Log("ScriptedActionsList", debugTimer, "Triggering", NextAction, NextAction.description);
		NextAction.WhenReachedInList();
	}

	/// <summary>
	/// OnEnable runs before Start, so with both flags set Start does not trigger the first action again.
	/// </summary>
	void OnEnable()
	{
		if (restartOnEnable)
		{
			StartFromTheTop();
		}
	}
	#endregion

	// Update is called once per frame
	void Update()
	{
		Dev.Log("TitleLag", "Update");
		if (NextAction.IsComplete() && !finished)
		{
			if (index < actions.Count - 1)
			{
				index++;
				TriggerNextAction();
			} else
			{
				OnFinish();
			}
		}
		debugTimer += Time.deltaTime;
	}

	/// <summary>
	/// Runs InstantComplete on the current action as well, so an action already executed runs
	/// Execute again.
	/// </summary>
	public void InstantComplete()
	{
		for (int i = index; i < actions.Count; i++)
		{
			actions[i].InstantComplete();
		}
		OnFinish();
	}

	/// <summary>
	/// With loop set, the list restarts at once and finished goes back to false.
	/// </summary>
	private void OnFinish()
	{
		if(!finished)
		{
			finished = true;
			if (loop)
			{
				StartFromTheTop();
			}
		}
	}
}
