/*
 * Base button built on MonoBehaviour. Awake gathers child images, text and the rect transform,
 * then starts hidden. Each Update takes visibility from ShouldBeVisible and works out hover from
 * cursor position and click priority, firing enter and exit callbacks on changes. On a menu click
 * it calls Clicked when the button is available and wins the click-priority request. It then shows
 * the border only while it holds that request and recolours images and text from the virtual
 * availability and selection checks.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Wizards;
using Wizards.Controls;

public class NewButton : MonoBehaviour
{
    public bool visible;

    /// <summary>
    /// Replaced in Awake by every Image in children, which includes an Image on this object itself.
    /// </summary>
    public Image[] myImages;
    public Image highlightBorder;
    protected Image background;
    protected TMPro.TextMeshProUGUI myText;
    protected RectTransform myRectTra;
    public Color unavailableColour = new Color(1f, 1f, 1f, 0.3f);
    public Color unselectedColour = new Color(1f, 1f, 1f, 1f);
    public Color activeColour = new Color(0.76f, 1f, 0.23f);
    public Color textColor = Color.white;

    protected bool isHovering;

    public ClickPriority clickPriority = ClickPriority.buttonPriority;
    public UnityEvent action;
    public AudioClip clickSound;

    protected virtual void Awake()
    {
        myRectTra = GetComponent<RectTransform>();
        myImages = GetComponentsInChildren<Image>();
        myText = GetComponentInChildren<TMPro.TextMeshProUGUI>();
        background = GetComponent<Image>();

        isHovering = false;

        // Starts hidden; the first Update shows it if ShouldBeVisible allows.
        SetVisible(false);
    }

    protected virtual void OnHover()
    {

    }

    protected virtual void OnHoverEnter()
    {

    }

    protected virtual void OnHoverExit()
    {

    }

    /// <summary>
    /// By default available exactly when visible, so a hidden button is coloured as unavailable and
    /// cannot click.
    /// </summary>
    protected virtual bool IsAvailable()
    {
        return visible;
    }

    protected virtual bool IsSelected()
    {
        return false;
    }

    protected virtual void Clicked()
    {
        Managers.Sound.PlaySound(clickSound, SoundType.Gameplay);
    }

    protected virtual bool ShouldBeVisible()
    {
        return Managers.UI.on;
    }

    protected bool CursorIsOnMe()
    {
        return Dev.MouseWithinRecTra(myRectTra);
    }

    protected virtual Color GetColour()
    {
        if (!IsAvailable())
        {
            return unavailableColour;
        }

        if (IsSelected())
        {
            return activeColour;
        }

        return unselectedColour;
    }

    protected virtual void Update()
    {
        SetVisible(ShouldBeVisible());

        // Check only queries priority; hover also requires visible, so a hidden button neither
        // hovers nor clicks.
        bool hover = visible && CursorIsOnMe() && Managers.ClickPriority.Check(clickPriority);

        if (hover)
        {
            OnHover();
        }

        if (hover && !isHovering)
        {
            OnHoverEnter();
        }
        else if(!hover && isHovering)
        {
            OnHoverExit();
        }

        // Saved after the comparison so the next frame detects enter and exit against this frame.
        isHovering = hover;

        bool clicking = false;

        if (hover)
        {
            // Request is evaluated first, so a hovered button makes the request even when
            // unavailable; clicking needs both to succeed.
            if (Managers.ClickPriority.Request(clickPriority) && IsAvailable())
            {
                clicking = true;

                // The border follows clicking, which is true while the request is held whether or
                // not the control is down this frame.
                if (Managers.Input.ControlDown("MenuClick"))
                {
                    Clicked();
                }
            }
        }

        if (clicking)
        {
            SetBorderVisible(true);
        }
        else
        {
            SetBorderVisible(false);
        }

        UpdateImageColour();
        UpdateTextColour();
    }

    protected virtual void UpdateTextColour()
    {
        if (IsAvailable())
        {
            myText.color = textColor;
            return;
        }

        myText.color = unavailableColour;
    }

    protected void SetBorderVisible(bool _visible)
    {
        if (highlightBorder != null)
        {
            highlightBorder.enabled = _visible;
        }
    }

    protected virtual void SetVisible(bool _visible)
    {
        visible = _visible;
        // Only the enabled flags change, so the object stays active and Update can show it again.
        Array.ForEach(myImages, img => img.enabled = _visible);
        myText.enabled = _visible;
    }

    protected virtual void UpdateImageColour()
    {
        Color colour = GetColour();

        foreach (Image img in myImages)
        {
            // The background keeps its own colour while the other images take the state colour.
            if (img != background)
            {
                img.color = colour;
            }
        }

        if (highlightBorder != null)
        {
            // The border always uses activeColour, whatever state the button is in.
            highlightBorder.color = activeColour;
        }
    }
}
