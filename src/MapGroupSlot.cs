/*
 * Holds its assigned item on this slot each LateUpdate, except while dragged.
 */
using UnityEngine;

public class MapGroupSlot : MonoBehaviour {

	public MapItem item;

	private void Awake()
	{

	}

	private void LateUpdate()
	{
		if(item != null && !item.dragging)
		{
			item.transform.position = transform.position;
		}
	}

}
