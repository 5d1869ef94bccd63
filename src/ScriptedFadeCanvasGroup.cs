/*
 * Once executed, moves a CanvasGroup's alpha by fadeSpeed per second towards 0, or towards 1 when
 * fadeInInstead is set, clamping at the end. With waitTilFaded it completes only when that end is
 * reached; for example fadeSpeed 2 takes half a second from 1 to 0.
 */
using UnityEngine;

public class ScriptedFadeCanvasGroup : TimedScriptedAction
{
	public CanvasGroup canvasToFade;
	public float fadeSpeed;
	bool started;
	public bool waitTilFaded;
	public bool fadeInInstead;
	public bool setValueOnAwake;

	void Awake()
	{
		// Optionally starts the group at the opposite end from the fade target.
		if(setValueOnAwake)
		{
			if(fadeInInstead)
			{
				canvasToFade.alpha = 0;
			}
			else
			{
				canvasToFade.alpha = 1;
			}
		}
	}
	public override void Execute()
	{
		base.Execute();
		started = true;
	}
	public override void Update()
	{
		base.Update();
		if(started)
		{
			if (fadeInInstead)
			{
				canvasToFade.alpha += fadeSpeed * Time.deltaTime;
				if (canvasToFade.alpha > 1)
				{
					canvasToFade.alpha = 1;
				}
			}
			else
			{
				canvasToFade.alpha -= fadeSpeed * Time.deltaTime;
				if (canvasToFade.alpha < 0)
				{
					canvasToFade.alpha = 0;
				}
			}
		}
	}
	public override bool IsComplete()
	{
		if (base.IsComplete())
		{
			if (waitTilFaded)
			{
				if (fadeInInstead)
				{
					return canvasToFade.alpha >= 1;
				} else
				{
					return canvasToFade.alpha <= 0;
				}
			}
			return true;
		}
		return false;
	}
}
