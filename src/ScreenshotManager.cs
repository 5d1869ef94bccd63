/*
 * Captures the rendered screen into a reused texture and sprite through a coroutine, optionally
 * resampling a centred 16:9 crop into a fixed-size workshop texture; a separate key-press path
 * writes a timestamped PNG to the screenshot directory. The getters return null while a capture
 * runs, and hideUI stays set from the request until the screen has been copied.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class ScreenshotManager : MonoBehaviour
{
	// Returns null while a screenshot is pending
	public Texture2D Screenshot
	{
		get
		{
			if (!screenshotReady)
			{
				return null;
			}
			return screenshot;
		}
	}

	// Returns null while a screenshot is pending
	public Texture2D ScreenshotWorkshop
	{
		get
		{
			if (!screenshotReady)
			{
				return null;
			}
			return screenshotWorkshop;
		}
	}

	public Sprite ScreenshotSprite
	{
		get
		{
			if (!screenshotReady)
			{
				return null;
			}
			return screenshotSprite;
		}
	}

	public bool ScreenshotPending { get { return !screenshotReady; } }

	public int workshopWidth = 1024;
	public int workshopHeight = 576;

	/// <summary>
	/// Set by each request and cleared by the coroutine once the screen has been copied.
	/// </summary>
	public bool hideUI { get; private set; }

	Texture2D screenshot;
	Texture2D screenshotWorkshop;
	Sprite screenshotSprite;
	bool screenshotReady;

	void Awake ()
	{
		screenshot = null;
		screenshotWorkshop = null;
		screenshotReady = true;
	}

	public void TakeScreenshot (bool _hideUI= false)
	{
		hideUI = _hideUI;
		StartCoroutine (ScreenshotRoutine (false));
	}

	public void ScreenshotKeyPressed()
	{
		//must create the directory first
		if (!Directory.Exists(Managers.Save.screenshotDirectory))
		{
			Directory.CreateDirectory(Managers.Save.screenshotDirectory);
		}
		ScreenCapture.CaptureScreenshot(Managers.Save.screenshotDirectory + "Tactical Breach Wizards screenshot " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ".png");
	}

	public void TakeWorkshopScreenshot ()
	{
		hideUI = true;
		StartCoroutine (ScreenshotRoutine (true));
	}

	IEnumerator ScreenshotRoutine (bool _workshop)
	{
		screenshotReady = false;
		Dev.Log("Screenshot", "Started Screenshot Routine");

		// Skipping a frame and then waiting for its end makes ReadPixels run after a full frame
		// has rendered since the request.
		yield return null;

		yield return new WaitForEndOfFrame ();

		CopyScreen ();
		if (_workshop)
		{
			CopyScreenshotToWorkshop ();
		}

		hideUI = false;

		screenshotReady = true;
		Dev.Log("Screenshot", "Screenshot Ready");
	}

	void CopyScreen ()
	{
		if (screenshot == null)
		{
			// Created once at the screen size of that moment and reused by later captures.
			screenshot = new Texture2D (Screen.width, Screen.height, TextureFormat.RGB24, false, true);
		}


		screenshot.ReadPixels (new Rect (0, 0, screenshot.width, screenshot.height), 0, 0, false);
		screenshot.Apply (false);

		screenshotSprite = Sprite.Create(screenshot, new Rect(0, 0, screenshot.width, screenshot.height), new Vector2(screenshot.width / 2f, screenshot.height / 2f));
	}

	void CopyScreenshotToWorkshop ()
	{
		if (screenshotWorkshop == null)
		{
			screenshotWorkshop = new Texture2D (workshopWidth, workshopHeight, TextureFormat.RGB24, false, true);
		}

		float xFromPercent = 1;
		float xFromPixels = 0;
		float yFromPercent = 1;
		float yFromPixels = 0;
		float heightAtDesiredRatio = (float)screenshot.width * 0.5625f; //aka 9/16

		// A screen wider than 16:9 loses its sides, otherwise its top and bottom; offsets and
		// spans are in 0..1 texture coordinates. At 2560x1080, heightAtDesiredRatio is 1440, so
		// xFromPercent is 1080*16/9/2560 = 0.75 starting at 0.125; at 1920x1200 it is 1080, giving
		// yFromPercent 0.9 from 0.05.
		if (heightAtDesiredRatio > screenshot.height)
		{
			xFromPercent = ((float)screenshot.height * 1.7777778f) / (float)screenshot.width;
			xFromPixels = (1 - xFromPercent) / 2;
		} else
		{
			yFromPercent = heightAtDesiredRatio / (float)screenshot.height;
			yFromPixels = (1 - yFromPercent) / 2;
		}

		for (int x = 0; x < workshopWidth; x++)
		{
			for (int y = 0; y < workshopHeight; y++)
			{
				float srcX = xFromPixels + (float)x / (float)workshopWidth * xFromPercent;
				float srcY = yFromPixels + (float)y / (float)workshopHeight * yFromPercent;

				// Bilinear sampling scales the crop to workshopWidth by workshopHeight whatever
				// the screen size.
				screenshotWorkshop.SetPixel(x, y,
					screenshot.GetPixelBilinear(srcX, srcY));
			}
		}

		screenshotWorkshop.Apply ();
	}
}
