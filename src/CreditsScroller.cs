/*
 * Scrolls the credits upward by moving this transform, slowing near active slowNearItems and
 * stopping once stopWhenCentered reaches the screen middle. Start centers and resolves an optional
 * startAtAndResolve item, hides outcomes from saved connection counts and wires the two exit
 * buttons. Update toggles play and pause, starts scrolling when the start delay ends, and every
 * move goes through ScrollUpBy's clamp. Rewind and FastForward are driven from outside, one step
 * per call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Serialization;
using UnityEngine;
using UnityEngine.Events;
using Wizards.UI;
using UnityEngine.SceneManagement;

public class CreditsScroller : MonoBehaviour {

    public float speed;
    public float minSpeed;
    [Tooltip("Normal speed with this far or farther from the center of an Outcome")]
    public float maxSlowDistance;
    [Tooltip("Min speed when this far or closer to the center of an Outcome")]
    public float minSlowDistance;
    [FormerlySerializedAs("on")]
    public bool scrolling;

    public float startDelay;
    public GameObject startingCenter;

    public GameObject lastItem;
    public CreditsResolveButton startAtAndResolve;

    public GameObject stopWhenCentered;

    public AudioClip resolveSound;

    public GameObject pausePrompt;
    public GameObject resumePrompt;

    public MainMenuButton mainMenuButton;
    public MainMenuButton moveOnButton;

    /// <summary>
    /// Set once a fade-out starts, so repeated clicks do not queue a second exit.
    /// </summary>
    private bool leaving;

    private EggTimer startDelayTimer = new EggTimer(0);

    public List<Transform> slowNearItems;
    private float centerY;

    private void Start() {
        startDelayTimer.SetAndStart(startDelay);
        // Cached once, this y is the height that Center brings items to.
        centerY = startingCenter.transform.position.y;
        if (startAtAndResolve != null) {
            Dev.Log("CreditsScroll", "screen height /2", Screen.height/2);
            Dev.Log("CreditsScroll", "start t", transform.position.y, "c", startingCenter.transform.position.y, "r", startAtAndResolve.transform.position.y);
            Center(startAtAndResolve.transform);
            Dev.Log("CreditsScroll", "after t", transform.position.y, "c", startingCenter.transform.position.y, "r", startAtAndResolve.transform.position.y);
            startAtAndResolve.Resolve();
        }
        Dictionary<string, int> conn = Managers.Save.LoadCreditConnectionCounts();
        foreach (var item in FindObjectsOfType<CreditsOutcome>()) {
            item.HideIfNeeded(conn);
        }

        mainMenuButton.AssignAction(OnMainMenuClick);
        moveOnButton.AssignAction(OnMoveOnClick);
        leaving = false;
    }

    private void OnMoveOnClick() {
        if (!leaving) {
            StartCoroutine(FadeOutThen(delegate { Managers.Stage.CompleteStage(); }));
        }
    }

    private void OnMainMenuClick() {
        if(!leaving) {
            StartCoroutine(FadeOutThen(delegate { Managers.InGameMenu.mainPanel.OnMenuClick(); }));
        }
    }

    private IEnumerator FadeOutThen(System.Action _action) {
        leaving = true;
        yield return Managers.Fade.FadeOut();
        _action();
    }

    public void TurnOn() {
        scrolling = true;
    }

    private void ScrollUpBy(float _value) {
        // ToCenter gives the scroll needed to bring a y to half the screen height. With height
        // 1080 and the focus at 600, minY is -60. With stopWhenCentered at -1400, maxY is 1940.
        // When these items move with this transform, a step leaves the focus no lower than the
        // middle and stopWhenCentered no higher.
        Transform focus = startAtAndResolve == null ? startingCenter.transform : startAtAndResolve.transform;
        var minY = ToCenter(focus.position.y);
        var maxY = ToCenter(stopWhenCentered.transform.position.y);
        _value = Mathf.Clamp(_value, minY, maxY);

        transform.position = transform.position.WithChangedY(transform.position.y + _value);
    }

    private void Center(Transform _transform) {
        var distTooff = (centerY - _transform.position.y);
        ScrollUpBy(distTooff);
    }

    public void Rewind() {
        scrolling = false;
        // Each call moves down by ten frames' worth of normal speed and pauses auto-scrolling.
        // FastForward mirrors this upward and resumes scrolling.
        ScrollUpBy(speed * -10 * Time.deltaTime);
    }

    public void FastForward() {
        scrolling = true;
        ScrollUpBy(speed * 10 * Time.deltaTime);
    }

    void Update() {

        pausePrompt.SetActive(scrolling);
        resumePrompt.SetActive(!scrolling);
        if (Managers.Input.ControlDown("CreditsPlayPause") || Managers.Input.ControlDown("MenuClick")) {
            scrolling = ! scrolling;
        }

        // While the start delay is still counting, startAtAndResolve is re-centered every frame
        // until scrolling begins.
        if(startDelayTimer.ReadyToPing) {
            startDelayTimer.Ping();
            scrolling = true;
        } else if (startDelayTimer.Ticking){
            if(startAtAndResolve != null) {
                Center(startAtAndResolve.transform);
            }
        }

        Dev.Log("CredScroll", stopWhenCentered.transform.position.y);
        if (scrolling) {
            ScrollUpBy(GetSpeed() * Time.deltaTime);
        }
    }
    private float GetSpeed() {
        // Dev.RemapClamped maps the nearest distance from minSlowDistance..maxSlowDistance onto
        // minSpeed..speed. With no active slow items, the distance stays float.MaxValue.
        return Dev.RemapClamped(NearestSlowObjectDist(), minSlowDistance, maxSlowDistance, minSpeed, speed);
    }

    private float NearestSlowObjectDist() {
        float dist = float.MaxValue;
        foreach (Transform item in slowNearItems) {
            if (item.gameObject.activeInHierarchy) {
                // Inactive items are skipped, so outcomes hidden by HideIfNeeded never slow the
                // scroll.
                dist = Mathf.Min(dist, Mathf.Abs(ToCenter(item.position.y)));
            }
        }
        return dist;
    }

    private float ToCenter(float _yPos) {
        return Screen.height/2f - _yPos;
    }
}
