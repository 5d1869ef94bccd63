/*
 * Every frame sets each listed object's scale to 1, or, when the camera field of view is below
 * scaleBelowFOV, to the value Dev.Remap gives for mapping doubleScaleAtFOV..scaleBelowFOV onto
 * 2..1.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScaleAtCloseZoom : MonoBehaviour
{
	public float scaleBelowFOV = 6.15f;
	public float doubleScaleAtFOV = 3;
	public List<GameObject> thingsToScale;

	void Start()
	{
	}
	void Update()
	{
		float scaleAmount = 1;
		if (Managers.Camera.camera.fieldOfView < scaleBelowFOV)
		{
			scaleAmount = Dev.Remap(Managers.Camera.camera.fieldOfView, doubleScaleAtFOV, scaleBelowFOV, 2, 1);
		}

		foreach (GameObject o in thingsToScale)
		{
			o.transform.localScale = Vector3.one * scaleAmount;
		}
	}
}
