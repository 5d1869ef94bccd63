/*
 * Animates a UI element's anchoredPosition, localScale and rotation between origin and destination
 * snapshots taken in Awake. Progress from 0 to 1 shaped by changeCurve advances while on is true
 * and rewinds while it is false, so SetOn reverses mid-way. An optional initial delay turns it on
 * when the delay ends.
 */
using UnityEngine;
using UnityEngine.Events;

public class RectTransformer : MonoBehaviour {

    public RectTransform origin;
    public RectTransform destination;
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
    public RectTransform myRectTra;

    private EggTimer initialDelayTimer = new EggTimer(0);

    private void Awake() {
        if (myRectTra == null) {
            myRectTra = GetComponent<RectTransform>();
        }
        if (origin == null) {
            origin = myRectTra;
        }
        if (destination == null) {
            destination = myRectTra;
        }
        // Copied once here, so later moves of origin or destination are not followed. If both
        // default to myRectTra, nothing visibly moves.
        originPos = origin.anchoredPosition;
        originScale = origin.localScale;
        originRot = origin.rotation;
        destinationPos = destination.anchoredPosition;
        destinationScale = destination.localScale;
        destinationRot = destination.rotation;
        Dev.Log("Transformer", "Awake", "originPos: " + originPos + " originScale: " + originScale + " originRot: " + originRot
            + " destinationPos: " + destinationPos + " destinationScale: " + destinationScale + " destinationRot: " + destinationRot);
    }

    private void Start() {
        // The delay only forces on to true when it ends, and on defaults to true, so a delay only
        // matters when on starts false.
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
            // Progress grows by deltaTime/changeTime. With changeTime 2 the full move takes two
            // seconds, about 0.0083 per frame at 60 fps.
            newTimeProgress = timeProgress + Time.deltaTime / changeTime;
            // Fires only when leaving exactly 0, so it plays again only after a full return to the
            // origin.
            if(timeProgress == 0 && newTimeProgress > 0 && soundOnStart != null) {
                Managers.Sound.PlaySound(soundOnStart);
            }
            if(timeProgress < 1 && newTimeProgress >= 1) {
                Dev.Log("Transformer", "Arrive", "anchoredpos", myRectTra.anchoredPosition, " destinationPos: " + destinationPos + " destinationScale: " + destinationScale + " destinationRot: " + destinationRot);
                if (soundOnArrive != null) {
                    Managers.Sound.PlaySound(soundOnArrive);
                }
            }
        } else {
            newTimeProgress = timeProgress - Time.deltaTime / changeTime;
        }
        timeProgress = Mathf.Clamp01(newTimeProgress);

        var curveValue = changeCurve.Evaluate(timeProgress);
        // Lerp and Slerp clamp their factor to 0..1, so curve values outside that range hold at
        // the ends. Rotation is world rotation, not local.
        myRectTra.localScale = Vector3.Lerp(originScale, destinationScale, curveValue);
        myRectTra.anchoredPosition = Vector3.Lerp(originPos, destinationPos, curveValue);
        myRectTra.rotation = Quaternion.Slerp(originRot, destinationRot, curveValue);
    }
}
