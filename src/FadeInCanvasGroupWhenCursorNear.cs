/*
 * Sets this CanvasGroup's alpha every frame from how far the cursor is from the rect, with full
 * opacity near it and none far away.
 */
using UnityEngine;
using Wizards.UI;

public class FadeInCanvasGroupWhenCursorNear : MonoBehaviour 
{
	private CanvasGroup cGroup;

	public float xExtent;
    public float yExtent;
    public float fadeRange;

	public RectTransform rectTra;

	void Awake()
	{
		cGroup = GetComponent<CanvasGroup>();
        rectTra = GetComponent<RectTransform>();
	}
    void Update()
    {
		Vector2 fracPos = rectTra.GetFractionalPosition(Managers.Input.CursorPosition);
		float largestDistance = Mathf.Max(Mathf.Abs(fracPos.x),Mathf.Abs(fracPos.y));

		// InverseLerp is clamped, so 0.5 or less gives alpha 1 and 1 or more gives 0; for example
		// 0.75 gives 0.5.
		cGroup.alpha = Mathf.InverseLerp(1f, .5f, largestDistance);

    }
}
