/*
 * Turns the object each frame so it faces the same way as the main camera.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    public Transform cam;

    void Start()
    {
        cam = Camera.main.transform;
    }

    void LateUpdate() // Runs after camera update position
    {
        // Looking at a point one camera-forward ahead matches the camera's orientation rather than
        // pointing at the camera's position.
        transform.LookAt(transform.position + cam.forward);
    }
}
