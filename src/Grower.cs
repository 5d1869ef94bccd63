/*
 * Animates a UI object's scale, CanvasGroup alpha and LayoutElement preferred size between off and
 * on values, using a Fader built in Awake from the grow and shrink times. Setting On changes the
 * target, and Update advances the fader, samples growCurve while on or shrinkCurve while off, and
 * maps the result into the min to max ranges. Optional flags deactivate the object or disable this
 * component once it reaches an end.
 */
using UnityEngine;
using UnityEngine.UI;

public class Grower : MonoBehaviour
{
    public AnimationCurve growCurve;
    public AnimationCurve shrinkCurve;

    public float timeToGrow;
    public float timeToShrink;

    public float minScale;
    public float maxScale = 1f;

    public float minAlpha;
    public float maxAlpha = 1f;

    public bool fade;
    public bool grow;
    public bool pulseIndefinitely;

    public bool deactivateWhenOff;
    public bool deactivateWhenGrown;
    public bool disableWhenGrown;
    public bool setInitialValuesFromOnState = true;

    CanvasGroup canvasGroup;
    Fader fader;
    Vector2 size = Vector2.zero;
    LayoutElement layout;

    [SerializeField]
    private bool on;
    /// <summary>
    /// Turning on reactivates an object that deactivateWhenOff had hidden, so Update can run the
    /// grow; turning off only hides it later, once Update sees the progress at 0.
    /// </summary>
    public bool On
    {
        get
        {
            return on;
        }
        set
        {
            if(value && deactivateWhenOff)
            {
                gameObject.SetActive(true);
            }

            on = value;
        }
    }

    void Awake()
    {
        fader = new Fader(timeToGrow, timeToShrink, pulseIndefinitely);
        canvasGroup = GetComponent<CanvasGroup>();
        layout = GetComponent<LayoutElement>();
        InitialiseFromValues();
    }

    public void InitialiseFromValues()
    {
        // Snaps scale and alpha straight to their end values and leaves the fader alone; alpha
        // uses 1 or 0 here, not minAlpha or maxAlpha.
        if(setInitialValuesFromOnState)
        {
            if(on)
            {
                transform.localScale = maxScale * Vector3.one;
                if(canvasGroup != null && fade)
                {
                    canvasGroup.alpha = 1f;
                }
            }
            else
            {
                transform.localScale = minScale * Vector3.one;
                if(canvasGroup != null && fade)
                {
                    canvasGroup.alpha = 0f;
                }
            }
            return;
        }
        // Otherwise the fader is set to its matching end, and the first Update applies the values.
        if(on)
        {
            fader.progress = 1;
        }
        else
        {
            fader.progress = 0;
        }
    }

    /// <summary>
    /// Stores the size only when width and height are both positive; until then, size stays zero
    /// and Update leaves the layout alone.
    /// </summary>
    public void RefreshSize()
    {
        RectTransform rectTra = GetComponent<RectTransform>();

        if(rectTra.rect.width > 0)
        {
            if(rectTra.rect.height > 0)
            {
                size = new Vector2(rectTra.rect.width, rectTra.rect.height);
            }
        }
    }

    public void InstantOff()
    {
        // Moves the progress straight to 0, so the next Update shows the fully-off values without
        // animating.
        fader.progress = 0;
        On = false;
    }

    void Update()
    {
        Dev.Log("Pulsing","Grower calling fader update");
        fader.Update(on);

        // Determine the correct lerp amount based on whether we're on or off
        float scaleLerp = fader.GetProgress(growCurve);
        if(!on)
        {
            scaleLerp = fader.GetProgress(shrinkCurve);
        }

        if(grow)
        {
            // set scale
            var _newScale = minScale + ((maxScale - minScale) * scaleLerp);
            transform.localScale = Vector3.one * _newScale;
            // set layout
            if(layout != null && size != Vector2.zero)
            {
                if(on && fader.progress >= 1f)
                {
                    // Once fully grown, -1 clears the preferred size so the layout goes back to
                    // its normal sizing instead of a scaled override.
                    layout.preferredWidth = -1;
                    layout.preferredHeight = -1;
                }
                else
                {
                    layout.preferredWidth = size.x * _newScale;
                    layout.preferredHeight = size.y * _newScale;
                }
            }
        }

        if(fade)
        {
            canvasGroup.alpha = minAlpha + ((maxAlpha - minAlpha) * scaleLerp);
        }

        if(deactivateWhenOff && fader.progress <= 0 && !on)
        {
            gameObject.SetActive(false);
        }

        // Hides the object once it is fully on, a one-shot grow.
        if(deactivateWhenGrown && fader.progress >= 1 && on)
        {
            gameObject.SetActive(false);
        }

        // Stops Update at full progress whether or not the object is on, so later changes to On
        // have no effect until it is enabled again.
        if(disableWhenGrown && fader.progress >= 1)
        {
            enabled = false;
        }
    }
}
