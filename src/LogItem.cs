/*
 * One line of an event log. Until marked for removal, it shows at the events manager's log alpha,
 * or fully transparent when its text is a single space. After FadeOutAndDestroy, alpha falls on
 * unscaled time over the manager's fade time and the object is destroyed. OnDestroy then removes
 * the item from the manager when the manager still exists.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LogItem : MonoBehaviour
{
    public TextMeshProUGUI textComponent;
    public GridPosition fromPosition = null;
    public GridPosition toPosition = null;
    private Image imageComponent;
    private CanvasGroup canvasGroup;

    private bool dueToBeRemoved;
    private float alpha;

    void Awake()
    {
        imageComponent = GetComponent<Image>();
        canvasGroup = GetComponent<CanvasGroup>();

        // The alpha field is still 0 here, so the item starts invisible until its first Update.
        canvasGroup.alpha = alpha;
    }

    void Update()
    {
        if (dueToBeRemoved)
        {
            // For example, with a fade time of 0.5 s, alpha 1 reaches 0 after 0.5 s of real time,
            // even when the game is paused.
            alpha -= Time.unscaledDeltaTime / Managers.Events.logItemFadeTime;
            Dev.Log("Fadeout", alpha);
            if (alpha <= 0)
            {
                gameObject.SetActive(false);
                Destroy(gameObject);
            }
            else
            {
                canvasGroup.alpha = alpha;
            }
        }
        else
        {
            // A single space counts as an empty placeholder line and is hidden.
            if (textComponent.text == " ")
            {
                alpha = 0;
            }
            else
            {
                alpha = Managers.Events.logItemAlpha;
            }

            canvasGroup.alpha = alpha;
        }
    }

    public void SetColour(Color _colour)
    {
        textComponent.color = _colour;
    }

    public void SetText(string _text)
    {
        textComponent.text = _text;
    }

    public void FadeOutAndDestroy()
    {
        Dev.Log("Fadeout", "Fading out");
        dueToBeRemoved = true;
    }

    private void OnDestroy()
    {
        if (Managers.Events != null)
        {
            Managers.Events.RemoveLogItem(this);
        }
    }
}
