/*
 * Shows up to maxDots dots as children of a container, reusing existing dot objects and
 * instantiating only the ones that are missing; surplus dots are deactivated, never destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class ButtonCountDots
{
    public RectTransform dotContainer;
    public GameObject dotPrefab;
    public int maxDots;
    /// <summary>
    /// Example: maxDots 5 with 3 children and a count of 7 clamps to 5, activates the 3 and
    /// instantiates 2; a count of 2 with 5 children activates only the first two.
    /// </summary>
    public void SetDotCount(int _count)
    {
        _count = Mathf.Min(_count, maxDots);
        if (dotContainer.childCount > _count)
        {
            int i = 0;
            foreach (RectTransform t in dotContainer)
            {
                t.gameObject.SetActive(i < _count);
                i++;
            }
            return;
        }

        foreach (RectTransform t in dotContainer)
        {
            t.gameObject.SetActive(true);
        }
        for (int i = dotContainer.childCount; i < _count; i++)
        {
            MonoBehaviour.Instantiate(dotPrefab, dotContainer);
        }
    }

    public void SetVisible(bool _visible)
    {
        dotContainer.gameObject.SetActive(_visible);
    }
}
