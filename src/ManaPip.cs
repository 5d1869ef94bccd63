/*
 * One pip in a mana display, shown in an empty, normal or overfull look; the overfull look shows a
 * count. ShowLook activates only the look passed in. Each frame, whether the normal look is active
 * feeds two faders. While it is shown, the pip grows from 1 towards maxScale and tints from the
 * Mana status colour towards white along the curves. Setting instant snaps both faders to the end
 * state once.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Wizards;

public class ManaPip : MonoBehaviour
{
    private Color normalColour;
    private Color highlightColour = Color.white;
    private Fader fader = new Fader(4f, 4f);
    Fader colorFader = new Fader(4f, 1f);
    private float maxScale = 2;
    public Image image;
    public AnimationCurve growCurve;
    public AnimationCurve colourCurve;
    public bool instant;
    public GameObject emptyLook;
    public GameObject normalLook;
    public TextMeshProUGUI overfullText;
    public GameObject overfullLook => overfullText.gameObject;
    public bool showingManaIcon = true;

    void Start()
    {
        // Read at Start, which Unity runs before the first Update.
        normalColour = Managers.StatusItems["Mana"].colour;
    }

    void ShowLook(GameObject look)
    {
        emptyLook.ChangeActive(look == emptyLook);
        normalLook.ChangeActive(look == normalLook);
        overfullLook.ChangeActive(look == overfullLook);
    }

    public void BeEmpty()
    {
        ShowLook(emptyLook);
    }

    public void BeNormal()
    {
        ShowLook(normalLook);
    }

    public void BeCount(int count)
    {
        ShowLook(overfullLook);
        overfullText.text = count.ToString();
    }

    void Update()
    {
        // Uses activeInHierarchy, so a pip under an inactive parent counts as not showing.
        showingManaIcon = normalLook.activeInHierarchy;
        fader.Update(showingManaIcon);
        colorFader.Update(showingManaIcon);

        if (instant)
        {
            if (showingManaIcon)
            {
                fader.progress = 1f;
            }
            else
            {
                fader.progress = 0f;
            }
            // The colour fader is matched to the scale fader so both snap together.
            colorFader.progress = fader.progress;
            // instant is a one-shot request and clears itself after one frame.
            instant = false;
        }

        if (showingManaIcon)
        {
            transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * maxScale, fader.GetProgress(growCurve));
            image.color = Color.Lerp(normalColour, highlightColour, colorFader.GetProgress(colourCurve));
        }
        else
        {
            // Only the scale is reset when hidden; the image colour keeps its last tint.
            transform.localScale = Vector3.one;
        }

        image.enabled = true;
    }
}
