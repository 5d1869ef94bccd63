/*
 * A timed scripted action that, after the base execution, sets an audio low-pass filter's cutoff
 * frequency.
 */
using UnityEngine;

public class ScriptedLowPassFilter : TimedScriptedAction
{
	public AudioLowPassFilter lowPassFilter;

	public float cutOff;

	public override void Execute()
	{
		base.Execute();
		lowPassFilter.cutoffFrequency = cutOff;
	}
}
