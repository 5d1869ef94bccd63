/*
 * Starts a fade to white, or a plain fade out, and in both cases completes once the base check
 * passes and the fade manager reports FadedOut.
 */
using UnityEngine;

public class ScriptedFadeToWhite : TimedScriptedAction
{
	public float duration;

	public bool white = true;

	public override void Execute()
	{
		base.Execute();
		if (white)
		{
			Managers.Fade.FadeToWhite(duration);
		} else
		{
			Managers.Fade.FadeOut(duration);
		}
	}

	public override bool IsComplete()
	{
		return base.IsComplete() && Managers.Fade.FadedOut();
	}
}
