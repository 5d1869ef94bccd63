using UnityEngine;

/// <summary>
/// Slides its object between where it started (while on) and that spot plus the move set by
/// SetMove (while off).
/// </summary>
public class Mover : MonoBehaviour
{
    public bool on;
    public float speed = 10f;

    Vector3 homePosition;
    Vector3 move;

    void Awake()
    {
        homePosition = transform.localPosition;
    }

    public void SetMove(Vector3 _move)
    {
        move = _move;
    }

    void Update()
    {
        Vector3 goal = on ? homePosition : homePosition + move;
        transform.localPosition = Vector3.Lerp(transform.localPosition, goal, Mathf.Clamp01(speed * Time.unscaledDeltaTime));
    }
}
