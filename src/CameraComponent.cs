/*
 * Wraps a camera so its horizontal view is never narrower than at 16:9. The requested vertical FOV
 * is stored, and the camera gets a widened FOV whenever the screen is narrower than 16:9. Update
 * reapplies the FOV whenever the aspect ratio changes. The component also remembers a start pose
 * that dialogs can overwrite, reports whether the animator applies root motion, and holds a
 * clamped clip plane blend value.
 */
using UnityEngine;

[System.Serializable]
public class ScreenshakeConfig
{
    public AnimationCurve magnitudeCurve;
    public float frequency;
}

public class CameraComponent : MonoBehaviour
{
    Animator animator;

    static readonly float goalScreenRatio = 16.0f / 9.0f;

    public new Camera camera { get; private set; }

    public static CameraComponent FromCamera(Camera _camera)
    {
        var component = _camera.GetComponent<CameraComponent>();
        if (component == null)
        {
            component = _camera.gameObject.AddComponent<CameraComponent>();
        }
        return component;
    }

    public bool UsesRootMotion
    {
        get { return animator == null ? false : animator.applyRootMotion; }
    }

    float requestedFOV = 0;
    public float FOV
    {
        get { return requestedFOV; }
        set
        {
            requestedFOV = value;
            camera.fieldOfView = GetAdjustedFOV(value);

            // Despite its name, lastAdjustedFOV holds the aspect ratio the FOV was last adjusted
            // for, and Update compares against that ratio.
            lastAdjustedFOV = (float)Screen.width / (float)Screen.height;
        }
    }
    float lastAdjustedFOV = -1.0f;

    float __clipPlaneLerp;
    public float clipPlaneLerp
    {
        get { return __clipPlaneLerp; }
        set { __clipPlaneLerp = Mathf.Clamp01(value); }
    }

    // remember initial transform values so we can sync with active level
    public Vector3 initialPosition { get; private set; }
    public Quaternion initialRotation { get; private set; }

    void Awake()
    {
        camera = GetComponent<Camera>();

        FOV = camera.fieldOfView;

        initialPosition = transform.position;
        initialRotation = transform.rotation;

        clipPlaneLerp = 0;

        animator = GetComponent<Animator>();
    }

    void Update()
    {
        float newRatio = (float)Screen.width / (float)Screen.height;
        if (!Dev.ApproximatelyEqual(lastAdjustedFOV, newRatio))
        {
            // Setting the stored request again recomputes the adjusted FOV for the new ratio.
            float newFOV = FOV;
            FOV = newFOV;
        }
    }


    float GetAdjustedFOV(float _verticalFOV)
    {
        float currentRatio = (float)Screen.width / (float)Screen.height;

        if (currentRatio < goalScreenRatio)
        {
            // https://www.mathopenref.com/degrees.html
            // there is a function to calculate the required FOV for another ratio given one ratio
            // 54 degree FOV at 16x9 = 
            // 2 * atan[ tan(27°) * (16/9) / (3/2) ] = 62.26 deg FOV

            return Mathf.Atan(Mathf.Tan(_verticalFOV / 2 * Mathf.Deg2Rad) * goalScreenRatio / currentRatio) * 2 * Mathf.Rad2Deg;
        }
        return _verticalFOV;
    }

    public void DialogSetPosition(Vector3 _position, Quaternion _rotation)
    {
        initialPosition = _position;
        initialRotation = _rotation;
    }
}
