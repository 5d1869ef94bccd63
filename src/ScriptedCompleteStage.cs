/*
 * When executed, calls Managers.Stage.CompleteStage after the base Execute.
 */
using UnityEngine;

public class ScriptedCompleteStage : TimedScriptedAction
{
	public override void Execute ()
	{
		base.Execute ();
		Managers.Stage.CompleteStage ();
	}
}
