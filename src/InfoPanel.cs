/*
 * Shows a header and content panel only while a caller keeps requesting it each frame:
 * ShowInfoPanel fills the texts and stamps the frame, and LateUpdate drops the request once a
 * frame passes without a call, then fades the canvas group in or out. Callers must call
 * ShowInfoPanel every frame, before LateUpdate runs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using Wizards.UI;
using Wizards;
using Random=UnityEngine.Random;

public class InfoPanel : MonoBehaviour
{
	public TextMeshProUGUI header, content, secondaryContent;
	GameObject secondaryContentPanel;
	RectTransform rectTra;
	public StatusItemList statusItems{get;private set;}
	public CanvasGroup canvasGroup;
	Fader fader = new Fader(0.2f, 0.5f);
	/// <summary>
	/// Frame of the latest ShowInfoPanel call. For example, a call on frame 10 keeps the panel
	/// requested through frame 10's LateUpdate, and frame 11 clears it unless called again.
	/// </summary>
	int lastFrameSet = -1;
	public bool requested;
	void Awake ()
	{
		rectTra = GetComponent<RectTransform>();
		statusItems = new StatusItemList(rectTra);
		secondaryContentPanel = secondaryContent.transform.parent.gameObject;
	}
	public void ShowInfoPanel(string headerText, string contentText, string secondaryContentText = null)
	{
		if (Mode.Game())
		{
			gameObject.SetActive(true); //may have been inactive by SetStuffActive
			if (header != null)
				header.text = headerText;
			content.text = contentText;
			lastFrameSet = Time.frameCount;
			Rect rect = GetComponent<RectTransform>().rect;
			Dev.Log("PanelHeight", gameObject.GetUIPosition().y - rect.height - 7);
			requested = true;
			secondaryContent.text = secondaryContentText;
			// Null or empty secondary text hides its whole parent panel.
			secondaryContentPanel.SetActive(!string.IsNullOrEmpty(secondaryContentText));
		}
	}
	public float GetBottomY()
	{
		if (rectTra == null)
			return 0;
		// For example, an anchored y of 100 and a height of 30 give 70.
		return rectTra.anchoredPosition.y - rectTra.rect.height;
	}
	public bool IsActive()
	{
		return fader.Visible;
	}
	public bool ShouldBeShown()
	{
		return Managers.UI.on && Managers.Turn.CanShowMainGameplayUIElements() && requested;
	}
	void LateUpdate()
	{
		if (lastFrameSet < Time.frameCount || Managers.Turn.GetUnitIsActing() || !Managers.UI.on || Managers.Events.summoned)
			requested = false;
		fader.Update(ShouldBeShown());
		canvasGroup.alpha = fader.progress;
		if (header != null)
			header.gameObject.ChangeActive(fader.Visible);
		content.gameObject.ChangeActive(fader.Visible && !string.IsNullOrEmpty(content.text));
		if (!fader.Visible)
			statusItems.BeforeShowItem();
		statusItems.AfterShowItem();
	}
}
