/*
 * A dialogue choice that fades in after a delay and reports clicks and hover changes for its
 * choice index to handlers supplied by SetLabel. Before base.Update each frame, three timers run
 * in turn: the delay timer starts the fade and the stay-lit timer, the drop timer raises the alpha
 * from 0 to 1 over 0.3 seconds, and the stay-lit timer eases the portrait and background alpha
 * down over 1 second. Highlighting follows hover or the conversation's selected choice, and the
 * base text and image colouring are turned off so these manual colours stand.
 */
using Ink.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Wizards.People;

public class DialogChoiceButton : Button
{
    public GameObject choiceStalk;
    int choiceIndex;
    public delegate void OnClickChoice(int index);
    OnClickChoice clickHandler;
    public delegate void OnHoverChoice(int index, bool hovering);
    OnHoverChoice hoverHandler;

    public RoundedPanel choiceBackground;
    Color highlightedTextColour;
    public Color highlightedBackgroundColour;
    public Color lowlightedBackgroundColour;
    public Color lowlightedTextColour;

    public Image miniPortrait;


    public Image miniPortraitBackground;
    /// <summary>
    /// Captured in Awake from the inspector colour, so the stay-lit fade ends at the resting alpha.
    /// </summary>
    public float normalLowlightBGAlpha;
    /// <summary>
    /// Overwritten by the stay-lit fade, which always ends at 0.5.
    /// </summary>
    public float minPortraitAlpha = 0.5f;

    CanvasGroup canvasGroup;
    public Transform bubbleRect;
    public CanvasGroup textGroup;

    EggTimer delayTimer = new EggTimer(0);
    EggTimer dropTimer = new EggTimer(0.3f, false);
    EggTimer stayLitTimer = new EggTimer(0);

    protected override void Awake()
    {
        base.Awake();
        canvasGroup = GetComponent<CanvasGroup>();
        // Starts fully transparent and collapsed horizontally until the appear sequence runs.
        canvasGroup.alpha = 0;
        bubbleRect.localScale = bubbleRect.localScale.WithChangedX(0);
        normalLowlightBGAlpha = lowlightedBackgroundColour.a;
    }

    /// <summary>
    /// Only starts the delay timer; the rest of the sequence is driven from Update.
    /// </summary>
    public void AppearIn(float _seconds, float _stayLitFor)
    {
        Dev.Log("ChoiceAppear", "AppearIn", _seconds);
        delayTimer.SetAndStart(_seconds);
    }

    protected override void Update()
    {
        if (delayTimer.ReadyToPing)
        {
            Dev.Log("ChoiceAppear", "delayTimer done");
            delayTimer.Ping();
            Managers.Sound.PlaySound(Managers.Sound.choiceAppearSound);
            dropTimer.Start();
            stayLitTimer.SetAndStart(1f);
        }
        if (dropTimer.Ticking)
        {
            Dev.Log("ChoiceAppear", choiceIndex, "dropTimer.Ticking", dropTimer.FractionProgressed);
            // Example: halfway through the 0.3-second drop, FractionProgressed is 0.5 and the
            // choice is at half alpha.
            canvasGroup.alpha = dropTimer.FractionProgressed;
            if (dropTimer.ReadyToPing)
            {
                // The alpha is set to exactly 1 at the end, since the last fraction read may fall
                // short of it.
                canvasGroup.alpha = 1;
                dropTimer.Ping();
            }
        }
        if (stayLitTimer.Ticking)
        {
            // Example: halfway through, the portrait alpha is 0.75 and the background alpha is
            // midway between 1 and its resting value.
            minPortraitAlpha = Mathf.Lerp(1, 0.5f, stayLitTimer.FractionProgressed);
            lowlightedBackgroundColour = lowlightedBackgroundColour.WithChangedAlpha(Mathf.Lerp(1, normalLowlightBGAlpha, stayLitTimer.FractionProgressed));
            if (stayLitTimer.ReadyToPing)
            {
                stayLitTimer.Ping();
            }
        }
        // Base hover and click handling runs after the timers, so it sees this frame's alpha.
        base.Update();
        if (hoveringOrSelected)
        {
            choiceBackground.color = highlightedBackgroundColour;
            myText.color = highlightedTextColour;
            miniPortraitBackground.enabled = false;
            miniPortrait.SetAlpha(1);
        }
        else {
            base.OnHoverExit();
            choiceBackground.color = lowlightedBackgroundColour;
            myText.color = lowlightedTextColour;
            miniPortraitBackground.enabled = true;
            miniPortrait.SetAlpha(minPortraitAlpha);
        }
    }

    /// <summary>
    /// Without a speaker class the text uses the player speech colour and the portrait sprite is
    /// left unchanged.
    /// </summary>
    public void SetLabel(Choice _choice, OnClickChoice _clickHandler, OnHoverChoice _hoverHandler, ClassData _speakerClass)
    {
        if (_speakerClass != null)
        {
            highlightedTextColour = _speakerClass.signatureColour;
            miniPortrait.sprite = _speakerClass.miniPortrait;
        }
        else
        {
            highlightedTextColour = Managers.Conversation.canvas.PlayerSpeechColor.Value;
        }
        myText.text = _choice.text;
        choiceIndex = _choice.index;
        clickHandler = _clickHandler;
        hoverHandler = _hoverHandler;
    }

    protected override void OnClicked()
    {
        base.OnClicked();
        // The click handler is called without a null check, so SetLabel must have run before the
        // first click.
        clickHandler(choiceIndex);
    }

    protected override void OnHoverEnter()
    {
        base.OnHoverEnter();
        if (hoverHandler != null) hoverHandler(choiceIndex, true);
    }
    protected override void OnHoverExit()
    {
        base.OnHoverExit();
        if (hoverHandler != null) hoverHandler(choiceIndex, false);
    }

    /// <summary>
    /// A choice stays highlighted when selected by the conversation, for example through keys, even
    /// without hover.
    /// </summary>
    bool hoveringOrSelected { get { return isHovering || Managers.Conversation.selectedChoice == choiceIndex; } }
    protected override bool ShouldBeVisible() { return Mode.Dialogue() && gameObject.activeInHierarchy && Managers.Conversation != null && !Managers.Conversation.paused; }
    protected override void UpdateTextColour() { }
    protected override void UpdateImageColour() { }

}
