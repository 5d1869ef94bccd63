/*
 * Timed step that, after the base Execute plays any sound, tells the assigned cycler to trigger.
 */
using UnityEngine;

public class ScriptedSceneCycle : TimedScriptedAction
{
    public DialogSceneCycler cycler;
    public override void Execute()
    {
        base.Execute();
        Dev.Log("SceneCycle", "timedscene cycler");
        cycler.TriggerFromScriptedActionList();
    }
}
