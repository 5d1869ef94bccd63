using UnityEngine;

/**
 * MousePopup should be attached to any popup I want to appear at the mouse's position.
 */
[RequireComponent(typeof(RectTransform))]
public class MousePopup : MonoBehaviour
{
	RectTransform myRectTra;
	
	protected void Awake()
	{
		myRectTra = GetComponent<RectTransform>();
	}
	
	public void ShowPopup(Vector2 _pos)
	{
		// Activate first: on a never-active object this runs Awake, which sets myRectTra.
		this.gameObject.SetActive(true);
		myRectTra.position = _pos;
	}
	
	public void ShowPopup()
	{
		// Offset by +20 x and -20 y from the cursor.
		ShowPopup(Managers.Input.CursorPosition + new Vector3(20, -20));
	}
	
	public void HidePopup()
	{
		this.gameObject.SetActive(false);
	}
}
