using UnityEngine;

public class MapMoveOverTime : MonoBehaviour
{
    public Vector3 velocity;

    // Update is called once per frame
    void Update()
    {
        // Scaled time, so the backdrop stops drifting when the time scale is 0.
        transform.localPosition += velocity * Time.deltaTime;
    }
}
