/*
 * Gamepad cursor anchor for a map item that targets the parent MapItem's rect or an override,
 * counts as visible only in map mode, and rescales itself each LateUpdate.
 */
using UnityEngine;

public class MapItemGamepadAnchor : GamepadAnchor {

    public RectTransform overrideRectTransform;

    public MapItem item { get; private set; }

    protected override void AssignRectTransform()
    {
        item = GetComponentInParent<MapItem>();

		if(overrideRectTransform != null)
		{
			myRectTra = overrideRectTransform;
		}
		else
		{
			myRectTra = item.rectTra;
		}
    }

	public override bool IsVisible()
	{
		if(base.IsVisible())
		{
			return item != null && Mode.Map();
		}
		return false;
	}

	private void LateUpdate()
	{
        float _normalisedScale = (transform.parent.localScale.x + transform.parent.localScale.y) / 2;
		// Cancels map zoom and parent scale: map scale 2 with parent scale 0.5 gives 0.5 × 2 ×
		// 0.75 = 0.75.
		base.transform.localScale = Vector3.one * 1f/(Managers.Map.GetScale()) * (1f/_normalisedScale) * 0.75f;
	}
}
