/*
 * Unity UI behaviours for a dialogue and event-log screen. ConversationSpeechBubble starts at zero
 * scale and, after SetText, grows along the conversation manager's curves, pivoting on its stalk
 * and keeping its drop shadow aligned. When typing completes it reports back to the conversation
 * manager. The two credits buttons toggle tab pages and a resolved state, and the disconnect
 * button appears only while the map has wrong connections. EventManager builds the event log from
 * instantiated prefab items, fades the panel in and out, and saves counts per turn.
 * EventScrollView handles overflow scrolling, deferred scroll-to-bottom and locking under click
 * priority, and a nested scrollbar forwards its drags to it.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using TMPro;

using Wizards;
using Wizards.SaveSystem;
using Wizards.People;
using Ink.Runtime;
using Wizards.Controls;
using Wizards.Dialog;
using Wizards.Effects;
using Wizards.AI;
using Wizards.UI;

/// <summary>
/// Its lifecycle runs in order: Awake shrinks the bubble to zero scale, SetText picks the pivot and
/// starts growTimer, Update scales it each frame until the timer pings, and OnComplete reserves
/// canvas height and notifies the conversation manager.
/// </summary>
public class ConversationSpeechBubble : SpeechBubble
{
	[Header("Conversation Speech Bubble")]
	public bool autoStalkAlign = false;
	/// <summary>
	/// When true, ApplyAlignment keeps whatever padding the layout group already has instead of
	/// writing the 70-unit side margin.
	/// </summary>
	public bool respectExistingIndents = false;
	/// <summary>
	/// Drives the grow animation: started in SetText, read by Update and pinged once ready or when
	/// the conversation is fast-skipping.
	/// </summary>
	public EggTimer growTimer = new EggTimer(0.25f, true);
	public string speakerTag = "";
	public ClassData optionalClassSO = null;
	public Color previewBackgroundColor = new Color(1, 1, 1, 1);
	public Image miniPortrait = null;
	public Image miniPortraitBorder = null;
	/// <summary>
	/// Set only by SetHidden, so Awake sees it only if SetHidden runs first; hidden bubbles never
	/// pick a default stalk and skip the completion callback.
	/// </summary>
	bool isHidden = false;
	VerticalLayoutGroup _layoutGroup = null;
	/// <summary>
	/// Paddings recorded by ApplyAlignment; SetText restores them before adding the stalk
	/// adjustment, so repeated SetText calls do not pile up extra left padding.
	/// </summary>
	int normalLeftPadding = 0;
	int normalRightPadding = 0;

	public RectTransform bubbleTransform = null;
	public GameObject leftStalk = null;
	public GameObject rightStalk = null;

	VerticalLayoutGroup parentLayoutGroup;
	/// <summary>
	/// Cached on first access.
	/// </summary>
	VerticalLayoutGroup LayoutGroup
	{
		get
		{
			if (_layoutGroup == null)
			{
				_layoutGroup = GetComponent<VerticalLayoutGroup>();
			}
			return _layoutGroup;
		}
	}

	protected override float startDelay
	{
		get
		{
			return 0.150f;
		}
	}

	RectTransform _internalRectTra = null;
	/// <summary>
	/// Cached on first access; the log line fires only on that first lookup.
	/// </summary>
	RectTransform rectTra
	{
		get
		{
			if (_internalRectTra == null)
			{
				_internalRectTra = GetComponent<RectTransform>();
				Dev.Log("BubblePerf", "GetComponent for", gameObject.name);
			}
			return _internalRectTra;
		}
	}

	protected override void Awake()
	{
		// Setup is guarded by awakeRun so a repeated Awake call does not redo it.
		if (!awakeRun)
		{
			SetVisualsFromClassSO(optionalClassSO);

			// A hidden bubble shows no stalk and shows the mini portrait in its place.
			if (isHidden)
			{
				if (rightStalk != null) { rightStalk.SetActive(false); }
				if (leftStalk != null) { leftStalk.SetActive(false); }
				ShowPortrait(true);
			}
			else
			{
				ApplyAlignment();
			}

            // Sets the scale of the gameObject to be 0 assigns
            // Finds the parent layout group and ensures childScaleHeight to false
            parentLayoutGroup = transform.parent.GetComponent<VerticalLayoutGroup>();
			// The bubble stays invisible at zero scale until SetText starts the grow timer.
			transform.localScale = Vector3.zero;
			// With childScaleHeight false the parent lays children out at unscaled size; SetText
			// switches it on during growth and Update switches it off again at full height.
			parentLayoutGroup.childScaleHeight = false;

			base.Awake();
		}
	}

	protected override void Update()
	{
		if (growTimer.Ticking)
		{
			Dev.Log("BubbleTimer", "growTimer for", gameObject.name, growTimer.FractionProgressed, "Running?", growTimer.Ticking);
			Dev.Log("BubblePerf", "Timer stuff running for", gameObject.name);
			// Both axes come from separate curves sampled at the timer's 0–1 progress, so width
			// and height can grow at different rates.
			float heightScale = Managers.Conversation.speechBubbleHeightGrowCurve.Evaluate(growTimer.FractionProgressed);
			transform.localScale = new Vector3(Managers.Conversation.speechBubbleWidthGrowCurve.Evaluate(growTimer.FractionProgressed), heightScale, 1);
			Dev.Log("BubbleGrow", gameObject.name, "timer ticking", growTimer.FractionProgressed, "scale is", heightScale);

			// Once full height is reached the parent no longer needs scaled heights for layout.
			if (heightScale >= 1)
			{
				parentLayoutGroup.childScaleHeight = false;
			}

			// Fast skipping ends the animation at once; the scale snaps to one either way so no
			// rounding in the curves is left behind.
			if (growTimer.ReadyToPing || Managers.Conversation.fastSkipping)
			{
				Dev.Log("BubbleTimer", "<color=red>Stopping Timer for", gameObject.name, "</color>");
				growTimer.Ping();
				transform.localScale = Vector3.one;
			}

			// Layout and stalk are refreshed every frame of growth so the shadow and stalk follow
			// the changing size.
			UpdateLayout();
			SetStalkActive();
		}

		base.Update();
	}

	public override void SetText(string _text, bool _instant = false,
	TextSpeed _speed = TextSpeed.Default, AudioClip _typeSound = null)
	{
		// An explicit sound wins; otherwise the class's type sound is used when a class is set.
		if (_typeSound == null && optionalClassSO != null)
		{
			_typeSound = optionalClassSO.typeSound;
		}

		base.SetText(_text, _instant, _speed, _typeSound);
		Dev.Log("BubblePerf", "SetText called for", gameObject.name);

		// Shifts the bubble right so it sits over its stalk. Example: layout width 420 with
		// padding 20 gives maxWidth 400; bubbleWidth 300 gives spareSpace 98; a stalk 50 units
		// right of the bubble adds 50 to the left padding. A stalk left of the bubble gives a
		// negative offset, clamped to 0.
		if (autoStalkAlign)
		{
			LayoutGroup.padding.left = normalLeftPadding;
			LayoutGroup.padding.right = normalRightPadding;
			Dev.Log("BubbleAlign", "layoutGroup.padding.left ", LayoutGroup.padding.left, "layoutGroup.padding.right", LayoutGroup.padding.right);

			ConversationCanvas parent = GetComponentsInParent<ConversationCanvas>(true).FirstOrDefault();
			// The canvas is rebuilt first so bubbleTransform's width reflects the new text before
			// it is measured.
			parent.UpdateLayout();
			float bubbleWidth = bubbleTransform.rect.width;
			float maxWidth = LayoutGroup.GetComponent<RectTransform>().rect.width - (LayoutGroup.padding.left + LayoutGroup.padding.right);
			Dev.Log("BubbleAlign", "bubbleWidth", bubbleWidth, "maxWidth", maxWidth, "layoutGroup width", LayoutGroup.GetComponent<RectTransform>().rect.width);

			float stalkPos = stalk.transform.localPosition.x;
			float bubblePos = bubbleTransform.localPosition.x;

			// Only a bubble narrower than the space by more than one unit is moved, and two units
			// are held back from the spare space.
			if (bubbleWidth < maxWidth - 1)
			{
				float spareSpace = maxWidth - bubbleWidth - 2;
				Dev.Log("BubbleAlign", "stalkPos", stalkPos, "bubblePos", bubblePos);
				Dev.Log("BubbleAlign", "spareSpace", spareSpace, "stalkPos - bubblePos", stalkPos - bubblePos);
				float adjustment = Mathf.Min(spareSpace, stalkPos - bubblePos);
				adjustment = Mathf.Max(adjustment, 0);
				Dev.Log("BubbleAlign", "adjustment", adjustment);

				LayoutGroup.padding.left += Mathf.RoundToInt(adjustment);
				Dev.Log("BubbleAlign", "vlg.padding.left set to", LayoutGroup.padding.left);
			}
		}

		// Sets the pivot's x to the stalk's position so growth expands outward from the stalk.
		// With a right-edge anchor the anchored x is measured from the right, so width is added:
		// width 300 and x −40 give 260, pivot 0.867.
		if (stalk != null)
		{
			RectTransform stalkTransform = stalk.GetComponent<RectTransform>();
			float absStalkPos = stalkTransform.anchoredPosition.x;
			if (Dev.ApproximatelyEqual(stalkTransform.anchorMin.x, 1))
			{
				Dev.Log("BubblePivot", gameObject.name, "anchor x is 1, changing stalkpos from", absStalkPos);
				absStalkPos = rectTra.rect.width + absStalkPos;
			}
			Dev.Log("BubblePivot", gameObject.name, "absStalkPos", absStalkPos, "rectTra.rect.width", rectTra.rect.width);
			rectTra.pivot = new Vector2(absStalkPos / rectTra.rect.width, rectTra.pivot.y);
			Dev.Log("BubbleTimer", "<color=green>Start Timer for", gameObject.name, "</color>");

		}

		// The timer restarts on every SetText, so new text replays the grow animation.
		growTimer.Start();
		parentLayoutGroup.childScaleHeight = true;
	}

	/// <summary>
	/// Rebuilds the owning canvas layout, then lays the drop shadow behind the background. The
	/// shadow is anchored top-left, moved to the background's world-rect minimum in its parent's
	/// space plus one unit right and down, and sized one unit larger than the background.
	/// </summary>
	protected override void UpdateLayout()
	{
		Dev.Log("BubblePerf", "UpdateLayout called for", gameObject.name);
		ConversationCanvas parent = GetComponentsInParent<ConversationCanvas>(true).FirstOrDefault();
		if (parent == null)
		{
			Dev.LogError("ConverstationSpeechBubble", name, "could not find parent");
		}
		else
		{
			parent.UpdateLayout();
		}
		if (dropShadow != null)
		{
			RectTransform dropTransform = dropShadow.GetComponent<RectTransform>();
			RectTransform bgTransform = background.GetComponent<RectTransform>();

			dropTransform.pivot = new Vector2(0, 1);
			dropTransform.anchorMin = new Vector2(0, 1);
			dropTransform.anchorMax = new Vector2(0, 1);

			dropTransform.anchoredPosition = dropTransform.parent.InverseTransformPoint(bgTransform.WorldRect().min) + new Vector3(1, -1);

			float fullWidth = rectTra.rect.width;
			Dev.Log("ShadowOffset", "fullWidth", fullWidth, "pivot.x", rectTra.pivot.x);

			// The shadow is anchored to the left edge while the converted point is relative to the
			// pivot, so width × pivot.x is added back: width 300 and pivot 0.5 shift it 150 units.
			float adjustX = fullWidth * rectTra.pivot.x;
			dropTransform.anchoredPosition = new Vector2(dropTransform.anchoredPosition.x + adjustX, dropTransform.anchoredPosition.y);

			dropTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, bgTransform.rect.width + 1);
			dropTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, bgTransform.rect.height + 1);
		}
	}

	/// <summary>
	/// A null class leaves the text colour alone, but the shadow is still matched to the text
	/// colour.
	/// </summary>
	public void SetVisualsFromClassSO(ClassData _class)
	{
		classSO = _class;
		if (classSO != null)
		{
			text.color = classSO.signatureColour;
			if (miniPortrait != null && classSO.miniPortrait != null)
			{
				miniPortrait.sprite = classSO.miniPortrait;
			}
			
		}

		if (dropShadow != null)
		{
			dropShadow.color = text.color;
		}
	}

	/// <summary>
	/// Puts a 70-unit margin on the side away from the alignment: right for Left, left for Right,
	/// both for Center. The resulting paddings become the baseline that SetText restores.
	/// </summary>
	protected override void ApplyAlignment()
	{
		base.ApplyAlignment();

		ShowPortrait(false);
		int sideMargin = 70;
		if (!respectExistingIndents)
		{
			if (alignment == BubbleAlignment.Left)
			{
				LayoutGroup.padding.right = sideMargin;
			}
			else if (alignment == BubbleAlignment.Right)
			{
				LayoutGroup.padding.left = sideMargin;
			}
			else if (alignment == BubbleAlignment.Center)
			{
				LayoutGroup.padding.left = sideMargin;
				LayoutGroup.padding.right = sideMargin;
			}
		}
		normalLeftPadding = LayoutGroup.padding.left;
		normalRightPadding = LayoutGroup.padding.right;
	}

	/// <summary>
	/// Both stalks are switched off first. A default is picked only when none is assigned and the
	/// bubble is not hidden: the right stalk for Right alignment, the left one for anything else.
	/// </summary>
	protected override GameObject SetStalkActive()
	{
		if (rightStalk != null) { rightStalk.SetActive(false); }
		if (leftStalk != null) { leftStalk.SetActive(false); }

		if (stalk == null && !isHidden)
		{
			if (alignment == BubbleAlignment.Right) { stalk = rightStalk; }
			else { stalk = leftStalk; }
		}

		base.SetStalkActive();
		if (stalk != null && dropShadow != null)
		{
			UpdateLayout();	// it just plain won't align up in the same frame otherwise
			dropShadow.gameObject.SetActive(true);
		}
		return stalk;
	}

	/// <summary>
	/// The border is shown only when asked and the class has a mini portrait; every other case
	/// hides it. Without a border reference it does nothing.
	/// </summary>
	public void ShowPortrait(bool _show)
	{
		if (miniPortraitBorder != null)
		{
			if (_show)
			{
				if (classSO?.miniPortrait != null)
				{
					miniPortraitBorder.gameObject.SetActive(true);
					return;
				}
			}
			miniPortraitBorder.gameObject.SetActive(false);
		}
	}

	public void SetHidden()
	{
		isHidden = true;
	}

	/// <summary>
	/// ShowPortrait(false) runs after HideStalk, which turns the portrait on, so the order leaves
	/// stage directions without a portrait.
	/// </summary>
	public void SetAsStageDirection(BubbleAlignment _alignment)
	{
		alignment = _alignment;
		ApplyAlignment();
		HideStalk(false);
		ShowPortrait(false);
		Managers.Sound.PlaySound(Managers.Sound.stageDirection, SoundType.Dialogue);
	}

	/// <summary>
	/// Text alpha is scaled by the preview colour's alpha; text alpha 1 with preview alpha 0.5
	/// becomes 0.5.
	/// </summary>
	public void SetAsPreview()
	{
		Color newColor = text.color;
		newColor.a *= previewBackgroundColor.a;
		text.color = newColor;
		background.color = previewBackgroundColor;
		HideStalk(false);
	}

	public void SetAsRadio()
	{
		HideStalk(true);
		ShowPortrait(true);
	}

	/// <summary>
	/// Hiding the stalk always asks for the portrait to be shown in its place, subject to
	/// ShowPortrait's rules.
	/// </summary>
	public override void HideStalk(bool _keepShadow = false)
	{
		base.HideStalk(_keepShadow);
		ShowPortrait(true);
	}

	protected override void OnComplete(bool _skipped)
	{
		if (!isHidden)
		{
			// Reserves twice the bubble's height on the conversation canvas before signalling that
			// this bubble is done.
			Managers.Conversation.canvas.AddHeight(Height * 2);
			Managers.Conversation.SpeechBubbleDone();
		}
	}
}

/// <summary>
/// A credits button that can be resolved once: Awake hides the done tag, Resolve swaps the pulsing
/// tag for it, and IsAvailable then returns false. Hovering stops the pulse at 1.6× scale; leaving
/// restarts it.
/// </summary>
public class CreditsResolveButton : StageDoneButton
{
	public Pulser resolveTag = null;
	public GameObject doneTag = null;

	protected override void Awake()
	{
		base.Awake();
		doneTag.SetActive(false);
	}

	public void Resolve()
	{
		resolveTag.gameObject.SetActive(false);
		doneTag.SetActive(true);
	}

	protected override void OnHoverEnter()
	{
		base.OnHoverEnter();
		resolveTag.on = false;
		resolveTag.transform.localScale = 1.6f * Vector3.one;
	}

	protected override void OnHoverExit()
	{
		base.OnHoverExit();
		resolveTag.on = true;
	}

	public override bool IsAvailable()
	{
		return base.IsAvailable() && !doneTag.activeSelf; 
	}
}

/// <summary>
/// Clicking activates this tab's contents and deactivates every sibling under the same parent, so
/// exactly one page is open; the border and active text colour follow whether this tab's page is
/// active.
/// </summary>
public class CreditsTabButton : Button
{
	public GameObject tabContents = null;
	public Color dormantColour = new Color(1, 1, 1, 1);

	override protected Color textColor { get { return dormantColour; } }

	protected override void OnClicked()
	{
		base.OnClicked();

		foreach (Transform tab in tabContents.transform.parent)
		{
			tab.gameObject.SetActive(tab == tabContents.transform);
		}
	}

	protected override bool ShouldBeVisible()
	{
		return true;
	}

	protected override bool ShouldShowBorder()
	{
		return tabContents.activeSelf;
	}

	protected override void UpdateTextColour()
	{
		if (myText != null)
		{
			if (isHovering || tabContents.activeSelf)
			{
				myText.color = activeColour;
			}
			else
			{
				myText.color = textColor;
			}
		}
	}
}

/// <summary>
/// Visible only while a map manager exists and reports at least one wrong connection; clicking
/// disconnects all of them.
/// </summary>
public class DisconnectWrongConnectionsButton : MapButton
{
	protected override void Awake()
	{
		base.Awake();
	}

	protected override void OnClicked()
	{
		base.OnClicked();
		Managers.Map.DisconnectAllWrongConnections();
	}
	
	protected override bool ShouldBeVisible()
	{
		return base.ShouldBeVisible() && Managers.Map != null && Managers.Map.AnyConnectionsAreWrong();
	}
}

/// <summary>
/// Saved per turn (TurnStateOnly). Only the entry counts are saved; the log items stay in the scene
/// and are trimmed back after a load.
/// </summary>
public class EventManager : SingletonSaveBehaviour
{

	public GameObject logItemPrefab = null;
	public Color defaultTextColour = Color.white;
	[NonSerialized]
	public bool shown = true;
	/// <summary>
	/// nextColourToUse holds the colour for the next Log call only and returns to this default
	/// afterwards.
	/// </summary>
	private Color defaultLogColour = Color.white;
	private Color nextColourToUse;
	List<LogItem> logItems = new List<LogItem>();
	/// <summary>
	/// The entry count read by LoadData; FinishLoadingData fades out entries beyond it.
	/// </summary>
	private int logCountOnSave = 0;
	public Color unimportantColour = Color.gray;

	public override string SaveName
	{
		get
		{
			return "EventManager";
		}
	}
	public override SaveModes SaveMode
	{
		get
		{
			return SaveModes.TurnStateOnly;
		}
	}

	/// <summary>
	/// Ranges from 0 to logItemFadeTime; logItemAlpha is their ratio, so 0.05 seconds gives alpha
	/// 0.5.
	/// </summary>
	private float secondsUntilFadeOut = 0;
	public float logItemFadeTime => 0.1f;
	private bool fadingIn = false;
	public float logItemAlpha
	{
		get
		{
			return Mathf.Clamp01(secondsUntilFadeOut / logItemFadeTime);
		}
	}

	public void SetUnimportantColour()
	{
		nextColourToUse = unimportantColour;
	}

	[Header("Layout")]
	public RectTransform rightColumn;
	public EventScrollView scroll;
	public RectTransform viewport;
	public RectTransform logPanel;
	UnityEngine.UI.LayoutElement layout;
	public bool summoned { get; private set; }
	public RectTransform tutorialBoxContainer;
	/// <summary>
	/// Counts entries logged with a colour other than the default and unimportant colours.
	/// </summary>
	public int importantLogCount
	{
		get;
		private set;
	}

	void Awake()
	{
		base.Awake();

		layout = logPanel.GetComponent<LayoutElement>();
		nextColourToUse = defaultLogColour;
		summoned = false;
		secondsUntilFadeOut = 0;
		fadingIn = false;

		scroll.gameObject.SetActive(false);

		importantLogCount = 0;
	}

	/// <summary>
	/// Passing false only clears the flag; Update then fades the panel out and deactivates the
	/// scroll view.
	/// </summary>
	public void SummonEventsLog(bool _summoned)
	{
		summoned = _summoned;
		if(summoned)
		{
			fadingIn = true;
			scroll.gameObject.SetActive(true);
			LayoutRebuilder.MarkLayoutForRebuild(GetComponent<RectTransform>());
		}
	}

	/// <summary>
	/// Shared by every instance and cleared at the start of each Log call.
	/// </summary>
	static StringBuilder builder = new StringBuilder();

	/// <summary>
	/// Joins the converted arguments with single spaces. An empty result logs nothing and leaves
	/// the pending colour set, while AddGapToLog's single space still creates an entry.
	/// </summary>
	public void Log(params object[] _objects)
	{
		builder.Clear();
		for (int i = 0; i < _objects.Length; i++)
		{
			if (i > 0) { builder.Append(" "); }
			builder.Append(Dev.ConvertObjectForLogging(_objects[i]));
		}
		if (builder.ToString() == "") { return; }

		Dev.Log("EventLog", builder.ToString());

		if (nextColourToUse != defaultLogColour && nextColourToUse != unimportantColour)
		{
			importantLogCount++;
		}

		// The prefab is parented to the log panel, moved to the end, and its local scale reset to
		// one after reparenting.
		GameObject item = Instantiate<GameObject>(logItemPrefab);
		LogItem logItem = item.GetComponent<LogItem>();
		RectTransform logItemTransform = item.GetComponent<RectTransform>();
		logItemTransform.SetParent(logPanel);
		logItemTransform.SetAsLastSibling();
		logItemTransform.localScale = Vector3.one;

		LogItem newItem = logItem.GetComponent<LogItem>();
		logItems.Add(newItem);
		newItem.SetText(builder.ToString());
		newItem.SetColour(nextColourToUse);
		// The colour is consumed, so each coloured entry needs its own SetColour call first.
		nextColourToUse = defaultLogColour;
	}

	public void AddGapToLog()
	{
		Log(" ");
	}

	/// <summary>
	/// Works in viewport-local space: x must be non-negative and, if _useWidth, within the width;
	/// if _useHeight, y must lie between 0 and minus the height. With height 200, y of −150 is
	/// inside and −250 or 10 are outside.
	/// </summary>
	public bool CursorOverLog(bool _useHeight = false, bool _useWidth = false)
	{
		Vector2 localMousePos = GetRelativeCursorPosition();

		if (localMousePos.x >= 0 && (!_useWidth || localMousePos.x <= viewport.rect.width))
		{
			if (_useHeight)
			{
				if (localMousePos.y < 0)
				{
					return -localMousePos.y < viewport.rect.height;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return true;
			}
		}

		return false;
	}

	public void SetColour(Color _colour)
	{
		nextColourToUse = _colour;
	}

	/// <summary>
	/// Tags the most recent entry, so call it right after the matching Log; does nothing on an
	/// empty log.
	/// </summary>
	public void SetLastLogEntryFrom(GridPosition pos)
	{
		if (logItems.Count > 0)
		{
			logItems[logItems.Count - 1].fromPosition = pos;
		}
	}

	public void SetLastLogEntryTo(GridPosition pos)
	{
		if (logItems.Count > 0)
		{
			logItems[logItems.Count - 1].toPosition = pos;
		}
	}

	public bool CanBeShown()
	{
		return Managers.UI.on && Mode.Game() && !Managers.UI.minimalMode && Managers.Turn.CanShowMainGameplayUIElements();
	}

	void Update()
	{
		// Losing the right to show the UI unsummons the log on the same frame.
		if (!CanBeShown())
		{
			summoned = false;
		}

		// A click outside the log unsummons it through a coroutine, so summoned stays true until
		// the next frame.
		if (summoned && Managers.Input.ControlDown("MenuClick") && !CursorOverLog(true))
		{
			StartCoroutine(UnSummonRoutine());
		}

		if (summoned && scroll.needScrolling)
		{
			if (scroll.scrolling || (CursorOverLog(true, true) && !Managers.Input.ControlIsPressed("MenuClick")))
			{
				Managers.Cursor.Set(CursorManager.CursorType.pan);
			}
		}

		// Unscaled time drives the fade so it still runs when game time is paused. Fading in
		// climbs to 0.1 seconds; once unsummoned it counts down, and at zero the scroll view is
		// deactivated.
		if (summoned)
		{
			if (fadingIn)
			{
				secondsUntilFadeOut += Time.unscaledDeltaTime;
				if (secondsUntilFadeOut >= logItemFadeTime)
				{
					fadingIn = false;
					secondsUntilFadeOut = logItemFadeTime;
				}
			}
			else
			{
				secondsUntilFadeOut = logItemFadeTime;
			}
		}
		else
		{
			if (secondsUntilFadeOut > 0)
			{
				secondsUntilFadeOut -= Time.unscaledDeltaTime;
			}
			else
			{
				scroll.gameObject.SetActive(false);
				secondsUntilFadeOut = 0;
				fadingIn = false;
			}
		}
		// The tutorial container is active only while at least one of its children is active.
		tutorialBoxContainer.gameObject.ChangeActive(NeedToShowTutorials());
		scroll.enableScrolling = summoned;
	}

	IEnumerator UnSummonRoutine()
	{
		yield return null;
		summoned = false;
	}

	Vector2 GetRelativeCursorPosition()
	{
		Vector2 localPos;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(viewport, Managers.Input.CursorPosition, null, out localPos);
		return localPos;
	}

	/// <summary>
	/// Only official levels are written, one folder per application version. An existing file is
	/// left untouched, so only the first save per level and version is kept. Writes the level's
	/// metric name, then one line per entry with from/to positions when set.
	/// </summary>
	public void SaveLogToDisk()
	{
		if (Managers.Level.currentFile.IsOfficial())
		{
			string folderPath = Application.persistentDataPath + "/Wizard Event Logs/" + Application.version + "/";
			Wizards.SaveSystem.FileTools.CreateFolder(folderPath);

			string path = folderPath + Managers.Level.currentFile.MetricName + " - Event Log.txt";

			if (File.Exists(path)) { return; }

			using (StreamWriter writer = new StreamWriter(path, append: false))
			{
				writer.WriteLine(Managers.Level.currentFile.MetricName);

				foreach (LogItem log in logItems)
				{
					string text = log.textComponent.text;

					if (log.fromPosition != GridPosition.NullGridPosition)
					{
						text += " - from " + log.fromPosition + " to " + log.toPosition;
					}

					writer.WriteLine(text);
				}
			}
		}
	}

	/// <summary>
	/// Same line format as SaveLogToDisk, without the header line.
	/// </summary>
	public void WriteLog(FileWriter _writer)
	{
		foreach (LogItem log in logItems)
		{
			string text = log.textComponent.text;

			if (log.fromPosition != GridPosition.NullGridPosition)
			{
				text += " - from " + log.fromPosition + " to " + log.toPosition;
			}

			_writer.WriteLine(text);
		}
	}

	public void ClearAllLogs()
	{
		foreach (LogItem item in logItems)
		{
			MonoBehaviour logItem = item;
			// Deactivated first because Destroy only takes effect at the end of the frame.
			logItem.gameObject.SetActive(false);
			Destroy(logItem.gameObject);
		}
		logItems.Clear();
		importantLogCount = 0;
	}

	/// <summary>
	/// Drops the item from the list only; the GameObject is not destroyed here.
	/// </summary>
	public void RemoveLogItem(LogItem _item)
	{
		logItems.Remove(_item);
	}

	public bool AnyLogToShow()
	{
		return logItems.Count > 0;
	}

	public void AddItemToTutorialBoxContainer(RectTransform _toAdd)
	{
		_toAdd.SetParent(tutorialBoxContainer);
		_toAdd.localScale = Vector3.one;
		LayoutRebuilder.ForceRebuildLayoutImmediate(_toAdd);
	}

	private bool NeedToShowTutorials()
	{
		int childCount = tutorialBoxContainer.childCount;
		if (childCount > 0)
		{
			for (int i = 0; i < childCount; i++)
			{
				if (tutorialBoxContainer.GetChild(i).gameObject.activeSelf)
				{
					return true;
				}
			}
		}
		return false;
	}

	public override void SaveData(IDataBlockRecorder writer)
	{
		base.SaveData(writer);
		writer.WriteData("logCount", logItems.Count);
		writer.WriteData("importantLogCount", importantLogCount);
	}

	/// <summary>
	/// A missing count defaults to the current number of items, so nothing is trimmed afterwards.
	/// </summary>
	public override void LoadData(DataBlock data)
	{
		base.LoadData(data);
		logCountOnSave = data.GetIntValueOrDefault("logCount", logItems.Count);
		importantLogCount = data.GetIntValueOrDefault("importantLogCount", 0);
	}

	/// <summary>
	/// Entries added after the save are faded out: saved 5 with 8 present fades indices 5–7. The
	/// important count is then capped at the number of entries.
	/// </summary>
	public override void FinishLoadingData()
	{
		base.FinishLoadingData();
		for (int index = logCountOnSave; index < logItems.Count; ++index)
			logItems[index].GetComponent<LogItem>().FadeOutAndDestroy();
		if (importantLogCount <= logItems.Count)
			return;
		importantLogCount = logItems.Count;
	}
}

/// <summary>
/// Turns vertical scrolling on only when the content overflows, defers scroll-to-bottom to OnGUI,
/// and holds the position while a drag is refused click priority. It also keeps its preferred width
/// one unit wider than the content.
/// </summary>
[RequireComponent(typeof(ScrollRect))]
[RequireComponent(typeof(LayoutElement))]
public class EventScrollView : MonoBehaviour, IInitializePotentialDragHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
{
	ScrollRect scroll;
	LayoutElement layout;
	public bool locked { get; private set; }
	public bool scrolling { get; private set; }
	/// <summary>
	/// Follows the normalized position while unlocked, and is written back each OnGUI pass while
	/// locked.
	/// </summary>
	float lockPosition = 0;
	public bool enableScrolling { get; set; }

	/// <summary>
	/// Set by ScrollToBottom and applied in OnGUI; while already at the bottom it stays set and
	/// snaps back later unless a drag clears it.
	/// </summary>
	bool autoScrollSignal = false;

	void Awake()
	{
		scroll = GetComponent<ScrollRect>();
		layout = GetComponent<LayoutElement>();
		locked = false;
		scrolling = false;
		lockPosition = 0;

		autoScrollSignal = false;
	}
	/// <summary>
	/// Always false while scrolling is disabled, which EventManager does whenever the log is not
	/// summoned.
	/// </summary>
	public bool needScrolling
	{
		get
		{
			if (!enableScrolling) { return false; }
			return scroll.content.rect.height > scroll.viewport.rect.height;
		}
	}
	void OnGUI()
	{
		// When content fits, every pass disables vertical scrolling and asks for the bottom again.
		if (needScrolling && !scroll.vertical)
		{
			scroll.vertical = true;
			ScrollToBottom();
		}
		else if (!needScrolling)
		{
			scroll.vertical = false;
			ScrollToBottom();
		}

		// hack. if we are scrolling but also have an autoscroll active, turn autoscroll off
		if (scrolling)
		{
			autoScrollSignal = false;
		}

		if (autoScrollSignal && Mathf.Abs(scroll.verticalNormalizedPosition) >= 0.001f)
		{
			// A normalized position of 0 is the bottom of the content.
			scroll.verticalNormalizedPosition = 0;
			autoScrollSignal = false;
		}

		if (locked)
		{
			if (!Mathf.Approximately(scroll.verticalNormalizedPosition, lockPosition))
			{
				scroll.verticalNormalizedPosition = lockPosition;
				scroll.verticalScrollbar.value = scroll.verticalNormalizedPosition;
			}
		}
		else
		{
			lockPosition = scroll.verticalNormalizedPosition;
		}

		// Rebuilds only when the width actually changes, so the forced layout pass is not repeated
		// every call.
		if (layout.preferredWidth != scroll.content.rect.width + 1)
		{
			layout.preferredWidth = scroll.content.rect.width + 1;
			LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
		}

	}

	public void ScrollToBottom()
	{
		// we need autoscrolls to wait until next update to avoid a known unityengine bug...
		// detailed in this thread: https://forum.unity.com/threads/scrollrect-verticalnormalizedposition-bug.1158650
		autoScrollSignal = true;
	}


	public void OnDrag(PointerEventData eventData)
	{
		if (needScrolling)
		{
			// Locks scrolling whenever the click-priority request is refused; OnEndDrag unlocks
			// it.
			locked = !Managers.ClickPriority.Request(ClickPriority.scrollingLogPriority);
		}
	}

	public void OnInitializePotentialDrag(PointerEventData eventData)
	{
		//hand priority to scrolling early
		if (needScrolling)
		{ 
			Managers.ClickPriority.Request(ClickPriority.scrollingLogPriority);
		}
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		// A drag that starts while locked does not count as scrolling.
		if (needScrolling && !locked)
		{
			scrolling = true;
		}
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		scrolling = false;
		locked = false;
	}

	/// <summary>
	/// Forwards every drag event from the scrollbar to the enclosing EventScrollView found in
	/// Awake, so the same priority and lock rules apply.
	/// </summary>
	public class EventScrollbar : MonoBehaviour, IInitializePotentialDragHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
	{
		EventScrollView parent;

		void Awake()
		{
			parent = GetComponentInParent<EventScrollView>();
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			parent.OnBeginDrag(eventData);
		}

		public void OnDrag(PointerEventData eventData)
		{
			parent.OnDrag(eventData);
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			parent.OnEndDrag(eventData);
		}

		public void OnInitializePotentialDrag(PointerEventData eventData)
		{
			parent.OnInitializePotentialDrag(eventData);
		}
	}
}
