/*
 * Pulses its background between black and pulseColor while the conversation is waiting on a
 * scroll. Clicking it resets the conversation canvas scroll. It is visible only in dialogue mode,
 * while active, and while the conversation exists and is not paused.
 */
using UnityEngine;

public class DialogueScrollResetButton : Button
{
    public Color pulseColor;

    protected override void Awake()
    {
        base.Awake();
    }

	protected override void Update()
    {
        base.Update();

        if (Managers.Conversation != null && Managers.Conversation.waitingOnScroll)
        {
            float alphaFraction = Dev.Oscilate(0.75f);
            // Hovering holds the blend at full pulseColor, so the pulse stops under the pointer.
            if (isHovering)
                alphaFraction = 1;
            Color blendedColor = Color.Lerp(Color.black, pulseColor, alphaFraction);
            newBackground.color = blendedColor;
        }
        else
        {
            newBackground.color = Color.black;
        }
    }

    protected override void OnClicked()
    {
        base.OnClicked();
        Managers.Conversation.canvas.ResetScroll();
    }

    protected override bool ShouldBeVisible() =>
        Mode.Dialogue() &&
        gameObject.activeInHierarchy &&
        Managers.Conversation != null &&
        !Managers.Conversation.paused;
}
