/*
 * After executing, lowers an Image's alpha by fadeSpeed per second, clamped at 0, and with
 * waitTilFaded completes only once alpha reaches 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScriptedFadeImage : TimedScriptedAction
{
	public Image imageToFade;
	public float fadeSpeed;
	bool started;
	public bool waitTilFaded;
	public bool setToOneOnStart;

	/// <summary>
	/// Restores alpha 1 when setToOneOnStart is set; Awake calls this too, so the image starts
	/// visible.
	/// </summary>
	public override void ResetAction()
	{
		base.ResetAction();
		if(setToOneOnStart)
		{
			imageToFade.SetAlpha(1);
		}
	}

	void Awake()
	{
		ResetAction();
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
			imageToFade.SetAlpha(imageToFade.color.a - fadeSpeed * Time.deltaTime);
			if (imageToFade.color.a < 0)
			{
				imageToFade.SetAlpha(0);
			}
		}
	}
	public override bool IsComplete()
	{
		return base.IsComplete() && (!waitTilFaded || imageToFade.color.a <= 0);
	}
}
