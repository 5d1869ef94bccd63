/*
 * Animates this transform's world position, localScale and world rotation between origin and
 * destination snapshots taken in Awake. Progress from 0 to 1 shaped by changeCurve advances while
 * on is true and rewinds while it is false. An initial delay turns it on when the delay ends.
 */
using UnityEngine;
using UnityEngine.Events;

public class Transformer : MonoBehaviour {

    public Transform origin;
    public Transform destination;
    public AnimationCurve changeCurve;

    public float initialDelay;

    public AudioClip soundOnStart;
    public AudioClip soundOnArrive;

    private float timeProgress;
    private Vector3 originPos;
    private Vector3 originScale;
    private Quaternion originRot;
    private Vector3 destinationPos;
    private Vector3 destinationScale;
    private Quaternion destinationRot;
    public float changeTime = 1f;
    public bool on = true;

    private EggTimer initialDelayTimer = new EggTimer(0);

    private void Awake() {
        if (origin == null) {
            origin = transform;
        }
        if (destination == null) {
            destination = transform;
        }
        // Copied once, so later movement of origin or destination is not followed, and defaulting
        // both to this transform leaves it in place.
        originPos = origin.position;
        originScale = origin.localScale;
        originRot = origin.rotation;
        destinationPos = destination.position;
        destinationScale = destination.localScale;
        destinationRot = destination.rotation;
        Dev.Log("Transformer", "Awake", "originPos: " + originPos + " originScale: " + originScale + " originRot: " + originRot
            + " destinationPos: " + destinationPos + " destinationScale: " + destinationScale + " destinationRot: " + destinationRot);
    }

    private void Start() {
        if(initialDelay != 0) {
            initialDelayTimer.SetAndStart(initialDelay);
        }
    }


    public void SetOn(bool _on) {
        on = _on;
    }

    private void Update() {
        if(initialDelayTimer.ReadyToPing) {
            on = true;
            initialDelayTimer.Ping();
        }
        float newTimeProgress;
        if (on) {
            // Each frame adds deltaTime/changeTime. With the default changeTime of 1, 60 fps adds
            // about 0.0167 and reaches 1 after one second.
            newTimeProgress = timeProgress + Time.deltaTime / changeTime;
            
            if(timeProgress == 0 && newTimeProgress > 0 && soundOnStart != null) {
                Dev.Log("CreditsScroll", "transformer sound");
                Managers.Sound.PlaySound(soundOnStart);
            }
            // Plays only when crossing into 1 going forward, and reversing back to 0 plays
            // nothing.
            if(timeProgress < 1 && newTimeProgress >= 1 && soundOnArrive != null) {
                Dev.Log("Transformer", "Arrive", "transpos", transform.position, " destinationPos: " + destinationPos + " destinationScale: " + destinationScale + " destinationRot: " + destinationRot);
                Managers.Sound.PlaySound(soundOnArrive);
            }
        } else {
            newTimeProgress = timeProgress - Time.deltaTime / changeTime;
        }
        // Clamping keeps progress within 0..1, so the edge checks above fire again on the next
        // run.
        timeProgress = Mathf.Clamp01(newTimeProgress);

        var curveValue = changeCurve.Evaluate(timeProgress);
        transform.localScale = Vector3.Lerp(originScale, destinationScale, curveValue);
        // World position is set every frame, so parent movement does not shift the lerped path.
        transform.position = Vector3.Lerp(originPos, destinationPos, curveValue);
        transform.rotation = Quaternion.Slerp(originRot, destinationRot, curveValue);
    }
}
