/*
 * Starts a fade in or out over duration and stays incomplete until the base check passes and the
 * fade manager reports the matching faded state.
 */
using UnityEngine;

public class ScriptedFadeCall : TimedScriptedAction
{
	public float duration;
	public bool fadeIn;

	public override void Execute()
	{
		base.Execute();
		Dev.Log("FadeTiming", fadeIn ? "FadeIn": "FadeOut", " starting");
		if (fadeIn)
		{
			Managers.Fade.FadeIn(duration);
		} else
		{
			Managers.Fade.FadeOut(duration);
		}
	}

	public override bool IsComplete()
	{
		bool retval = false;
		if (base.IsComplete() )
		{
			if (fadeIn)
			{
				retval = Managers.Fade.FadedIn();
			} else
			{
				retval = Managers.Fade.FadedOut();
			}
		}
		// Logs on every poll, which is each frame while this step sits at the list's index.
		Dev.Log("FadeTiming", fadeIn ? "FadeIn" : "FadeOut", " is complete?", retval);
		return retval;
	}
}
