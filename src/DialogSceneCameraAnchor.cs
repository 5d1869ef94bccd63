/*
 * Marks a camera pose: the transform gives position and rotation, and fov gives the field of view
 * to blend to.
 */
using UnityEngine;

public class DialogSceneCameraAnchor : MonoBehaviour
{
    public float fov;
}
