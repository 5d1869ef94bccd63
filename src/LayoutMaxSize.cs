/*
 * Caps an element's width. It clears the preferred width, rebuilds the parent layout immediately
 * to measure the natural width, and pins the preferred width to maxWidth if that is exceeded.
 * Because the method is also Unity's Update message, it runs every frame while enabled, besides
 * explicit calls.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(LayoutElement))]
public class LayoutMaxSize : MonoBehaviour
{
    public float maxWidth;

    RectTransform rectTra;
    LayoutElement layout;

    void Awake()
    {
        rectTra = GetComponent<RectTransform>();
        layout = GetComponent<LayoutElement>();
    }

    public void Update()
    {
        layout.preferredWidth = -1f;
        LayoutRebuilder.ForceRebuildLayoutImmediate(rectTra.parent as RectTransform);
        if (rectTra.rect.width > maxWidth)
        {
            layout.preferredWidth = maxWidth;
            LayoutRebuilder.MarkLayoutForRebuild(rectTra);
        }
    }
}
