/*
 * Marks out a rectangle around the object's position and passes each unit step inside it, as a
 * grid position, to a callback.
 */
using Wizards;
using UnityEngine;
using System;

public class ManaStashShared : MonoBehaviour {
	public float xMin;
	public float xMax;
	public float zMin;
	public float zMax;
	public GridPosition gridPosition {
		get { return transform.position.AsGridPosition(); }
	}
	public void ForEachTileInTheStash(Action<GridPosition> _action) {
		// xMin and zMin are distances below the position and bounds are inclusive: x 3, xMin 1,
		// xMax 2 gives 2, 3, 4, 5.
		for (float x = transform.position.x - xMin; x <= transform.position.x + xMax; x++) {
			for (float z = transform.position.z - zMin; z <= transform.position.z + zMax; z++) {
				GridPosition pos = new Vector3(x, 0, z).AsGridPosition();
				_action(pos);
			}
		}
	}
}
