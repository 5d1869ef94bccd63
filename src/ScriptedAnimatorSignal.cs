/*
 * Two scripted steps that send one animator parameter when executed, to a list of animators or to
 * a single one: a trigger when isTrigger is set, otherwise a bool set to setToTrue. Neither
 * overrides IsComplete, so completion comes from TimedScriptedAction.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScriptedAnimatorListSignal : TimedScriptedAction
{
	public string signalName;
	public bool isTrigger;
	public List<Animator> controllers;
	public bool setToTrue = true;

	public override void Execute()
	{
		base.Execute();

		if (isTrigger)
		{
			foreach (var controller in controllers)
			{
				controller.SetTrigger(signalName);
			}
		} else
		{
			Dev.Log("ScriptedBool", "Setting", signalName, "to", setToTrue);
			foreach (var controller in controllers)
			{
				controller.SetBool(signalName, setToTrue);
			}
		}
	}
}

public class ScriptedAnimatorSignal : TimedScriptedAction
{
	public string signalName;
	public bool isTrigger;
	public Animator controller;
	public bool setToTrue = true;

	public override void Execute()
	{
		base.Execute();

		if (isTrigger)
		{
			controller.SetTrigger(signalName);
		} else
		{
			Dev.Log("ScriptedBool", "Setting", signalName, "to", setToTrue);
			controller.SetBool(signalName, setToTrue);
		}
	}
}
