/*
 * Holds a camera pose and field of view relative to this tile; the properties turn the local
 * offset and Euler angles into world space.
 */
using UnityEngine;
using Wizards.LevelBuilding;

namespace Wizards.Interactive
{
	public class DialogCameraTile : MonoBehaviour
	{
		public Vector3 WorldCameraPosition { get { return transform.TransformPoint(cameraPosition); } }
		public Quaternion WorldCameraRotation { get { return transform.rotation * Quaternion.Euler(cameraRotation); } }
		public Vector3 cameraPosition;
		public Vector3 cameraRotation;
		public float fieldOfView;
	}
}
