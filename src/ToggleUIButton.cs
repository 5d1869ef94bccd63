/*
 * Caches its parent's CanvasGroup on Awake, and its visibility override always returns false.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Wizards;

public class ToggleUIButton : Button
{
    CanvasGroup canvasGroup;

    protected override void Awake()
    {
        base.Awake();
        // The group is read from the parent transform, not from this object.
        canvasGroup = transform.parent.gameObject.GetComponent<CanvasGroup>();
    }

    protected override bool ShouldBeVisible()
    {
        return false;
    }

    protected override void OnClicked()
    {
        base.OnClicked();
    }
}
