/*
 * One row of the instruction panel: an icon, a title and an optional description, styled by
 * status. SetText applies the sprite and colours for the status, activates the row, updates the
 * text, and re-measures the child LayoutMaxSize components only when the text changed. Update runs
 * two timer effects. One is a background flash fading from the flash colour to black; the other is
 * a title highlight fading back to the normal colour, shown only on incomplete rows.
 * SetAppearanceProgress is driven by the panel's reveal sequence.
 */
using UnityEngine;
using UnityEngine.Serialization;
using TMPro;
using UnityEngine.UI;

public class InstructionPanelEntry : MonoBehaviour
{
    public Sprite incompleteSprite;
    public Sprite completeSprite;
    public Color uncompletedColour = Color.white;
    public Color completedColour;
    public Color failedColour;
    public Color disabledColour = Color.gray;
    public TextMeshProUGUI text;
    public TextMeshProUGUI description;
    GameObject descriptionPanel;
    Image image;
    LayoutMaxSize[] layouts;
    CanvasGroup canvasGroup;

    [Header("Flash Background Animation")]
    [FormerlySerializedAs("highlightedBackgroundColour")]
    public Color flashBackgroundColour;
    public RoundedPanel backgroundPanel;
    [FormerlySerializedAs("highlightTime")]
    public float flashBackgroundTime;
    [FormerlySerializedAs("highlightCurve")]
    public AnimationCurve flashBackgroundCurve;
    ManualTimer flashBackgroundTimer = new ManualTimer();

    [Header("Highlight Text Animation")]
    public Color highlightTextColour;
    public float highlightTextTime;
    public AnimationCurve highlightTextCurve;
    ManualTimer highlightTextTimer = new ManualTimer();

    public enum Status
    {
        incomplete,
        complete,
        failed,
        previouslyComplete,
        hidden,
    }

    public Status status { get; private set; }

    public GameObject hintButton;

    void Awake()
    {
        image = GetComponentInChildren<Image>();
        layouts = GetComponentsInChildren<LayoutMaxSize>();
        canvasGroup = GetComponent<CanvasGroup>();
        if (description != null)
        {
            descriptionPanel = description.transform.parent.gameObject;
        }
        else
        {
            descriptionPanel = null;
        }
    }

    public void FlashBackground(bool _playSound = false)
    {
        // A flash already running is not restarted, so repeated requests within
        // flashBackgroundTime give one flash and at most one sound.
        if (!flashBackgroundTimer.IsRunning())
        {
            flashBackgroundTimer.SetAndStart(flashBackgroundTime);
            if (_playSound)
            {
                Managers.Sound.PlaySound(Managers.Sound.objectiveComplete, 0.5f);
            }
        }
    }

    public void CancelBackgroundFlash()
    {
        flashBackgroundTimer.Stop();
        // Black is the resting background colour the flash always returns to.
        backgroundPanel.color = Color.black;
    }

    public void HighlightText()
    {
        highlightTextTimer.SetAndStart(highlightTextTime);
    }

    // Update is called once per frame
    void Update()
    {
        if (flashBackgroundTimer.IsRunning())
        {
            // A curve value of 0 shows the flash colour and 1 shows black.
            backgroundPanel.color = Color.Lerp(flashBackgroundColour, Color.black, flashBackgroundCurve.Evaluate(flashBackgroundTimer.FractionProgressed()));
            if (flashBackgroundTimer.Complete)
            {
                flashBackgroundTimer.Stop();
                backgroundPanel.color = Color.black;
            }
        }

        // Rows in any other status keep the text colour chosen by SetText.
        if (highlightTextTimer.IsRunning() && status == Status.incomplete)
        {
            text.color = Color.Lerp(highlightTextColour, uncompletedColour, highlightTextCurve.Evaluate(highlightTextTimer.FractionProgressed()));
            if (highlightTextTimer.Complete)
            {
                highlightTextTimer.Stop();
                text.color = uncompletedColour;
            }
        }
    }

    public void SetText(string _text, string _description, Status _status, Color? _iconOverride)
    {
        status = _status;
        if (_status == Status.complete)
        {
            image.sprite = completeSprite;
            image.color = completedColour;
            text.color = completedColour;
        }
        else if (_status == Status.failed)
        {
            image.sprite = incompleteSprite;
            image.color = failedColour;
            text.color = failedColour;
        }
        else if (_status == Status.previouslyComplete)
        {
            image.sprite = completeSprite;
            image.color = disabledColour;
            text.color = disabledColour;
        }
        else
        {
            // Incomplete, hidden and any other status land here: the incomplete sprite, the
            // uncompleted text colour, and the override colour for the icon when one is given.
            image.sprite = incompleteSprite;
            text.color = uncompletedColour;
            if (_iconOverride != null)
            {
                image.color = (Color) _iconOverride;
            }
            else
            {
                image.color = completedColour;
            }
        }

        // Re-activates a row the panel disabled when it fell outside the used count.
        gameObject.ChangeActive(true);
        bool dirty = false;
        if (_text != text.text)
        {
            text.text = _text;
            dirty = true;
        }
        if (description != null)
        {
            // A null or empty description hides the whole description panel.
            if (!string.IsNullOrEmpty(_description))
            {
                descriptionPanel.gameObject.ChangeActive(true);
                if (description.text != _description)
                {
                    description.text = _description;
                    dirty = true;
                }
            }
            else
            {
                descriptionPanel.gameObject.ChangeActive(false);
            }
        }

        // Gated on changes because each LayoutMaxSize update forces an immediate parent layout
        // rebuild.
        if (dirty)
        {
            foreach (var layout in layouts)
            {
                layout.Update();
            }
        }
    }

    public void SetAppearanceProgress(float _progress)
    {
        if (_progress > 0)
        {
            // The row starts enlarged and settles at normal size halfway through, while alpha
            // follows progress. For example, 0.1 gives scale 1.08 and alpha 0.1; 0.5 and above
            // give scale 1.
            float _scale = 0.2f * Mathf.Clamp01(0.5f - _progress);
            transform.localScale = Vector3.one * (1f + _scale);
            canvasGroup.alpha = _progress;
        }
        else
        {
            // At 0 or below the row is invisible, and its scale is left as it was.
            canvasGroup.alpha = 0f;
        }
    }

    public void Disable()
    {
        gameObject.ChangeActive(false);
    }
}
