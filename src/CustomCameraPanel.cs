/*
 * Sets this panel's CanvasGroup alpha every frame, hiding it during turn transitions, outcome
 * panels, minimal mode, the level editor, or unrotated auto-rotate; when UI is off, the cursor's
 * distance drives the fade. Awake must cache the CanvasGroup first.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CustomCameraPanel : MonoBehaviour
{
    protected CanvasGroup canvasGroup;

    public TextMeshProUGUI autoRotateMessage;

    protected void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    protected void Update()
    {
        bool fade = Managers.UI.turnNumberPanel.visible || Managers.UI.turnButtonArea.Transitioning
            || Managers.Turn.ShouldShowOutcomePanel();
        float targetAlpha = 1;
        if (Managers.UI.minimalMode
            || (!Managers.Camera.cameraIsRotated && Managers.Camera.autoRotate)
            || Mode.LevelEditor()
            || fade)
        {
            targetAlpha = 0;
        }
        else if (! Managers.UI.on)
        {
            float upperBoundary = Screen.height / 2;
            float lowerBoundary = 150;
            // Distance 150 or less gives 1 and half the screen height or more gives 0; on a
            // 1080-pixel screen, 345 gives (345-540)/(150-540) = 0.5.
            targetAlpha = Mathf.InverseLerp(upperBoundary, lowerBoundary, 
                Vector3.Distance(Managers.Input.CursorPosition, transform.position));
            Dev.Log("ButtonFade", "cursor", Managers.Input.CursorPosition);
            Dev.Log("ButtonFade", "me", transform.position);
        }
        canvasGroup.alpha = targetAlpha;

        // The hint text changes only while the panel is at least partly visible.
        if (targetAlpha > 0)
            autoRotateMessage.text = Managers.Camera.autoRotate ? "Press R (at any time) to keep camera rotated" : "Press R to Reset Camera";

    }
}
