/*
 * Number badge that flies from where it was placed to the screen position of an object's action
 * button. It grows from the curve's start scale as it goes, timed by a timer constructed with 0.3.
 */
using UnityEngine;
using TMPro;
using Wizards;
using Wizards.Interactive;

public class ActionButtonBadge : MonoBehaviour
{
    public TextMeshProUGUI myText;

    public AnimationCurve curve;

    public ActiveObject myObject;


    ManualTimer timer = new ManualTimer(0.3f);

    Vector3 initialPosition;

    public void SetObject(ActiveObject tObject, int tOrder)
    {
        myObject = tObject;
        // The start point is fixed when SetObject is called; the target is recomputed each frame,
        // so the badge follows camera movement.
        initialPosition = transform.position;
        myText.text = tOrder.ToString();
        timer.Start();
    }

    void Update()
    {
        if (myObject != null)
        {
            Vector3 target = Managers.Camera.camera.WorldToScreenPoint(myObject.ActionButtonPosition);

            // One minus the fraction remaining turns the timer into elapsed progress, and the
            // curve then shapes both the position and the scale.
            float t = curve.Evaluate(1.0f - timer.FractionRemaining());

            transform.position = Vector3.Lerp(initialPosition, target, t);
            transform.localScale = t * Vector3.one;

            Dev.Log("TimerProgress", timer.FractionRemaining());
        }
    }
}
