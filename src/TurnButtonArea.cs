/*
 * Drives the panel around the Next Turn button. Each frame it picks which warning notice shows
 * above the button, using one-frame signal flags set by other code. It also animates the panel
 * sliding in from the left or out to the right. Positions come from the current screen width and
 * are recomputed before every slide; the slide's motion follows curve over the timer's progress.
 */
using System.Linq;
using UnityEngine.UI;
using TMPro;
using UnityEngine;
using Wizards.People;

public class TurnButtonArea : MonoBehaviour
{
    /// <summary>
    /// Horizontal screen centre using integer halving: a width of 1921 gives x = 960.
    /// </summary>
    private Vector3 normalPosition {get{
        return new Vector3((float)(Screen.width/2), 0f, 0f);
    }}
    private Vector3 leftPosition;
    private Vector3 rightPosition;

    private Vector3 destinationPosition;
    private Vector3 originPosition;

    private ManualTimer timer = new ManualTimer(1f);
    public AnimationCurve curve;

    /// <summary>
    /// Set when SlideOn arrives during a slide; Update replays SlideOn once the running slide
    /// completes.
    /// </summary>
    private bool slideOnPending;

    public GameObject actionsWarning;
    public TextMeshProUGUI actionsWarningText;
    public GameObject objectivesWarning;
    public GameObject mustForesee;
    public GameObject foreseeDisabledNotice;
    public GameObject wizardsOutsideRoomNotice;
    public TextMeshProUGUI wizardsOutsideRoomNoticeText;

    public bool Transitioning {
        get {
            return timer.started;
        }
    }
    /// <summary>
    /// These signals last one frame: Update reads and then clears them. Callers must set them every
    /// frame a notice should show, and a signal set after this Update in a frame appears the next
    /// frame.
    /// </summary>
    public bool showActionsWarningSignal;
    public bool showForeseeDisabledExplanationSignal;
    public bool showObjectivesWarningSignal;
    public bool mustForeseeSignal;
    public bool showWizardsOutsideWarningSignal;







    void Start()
    {
        SetPositions();
        this.originPosition = this.normalPosition;
        this.destinationPosition = this.normalPosition;
    }

    private void SetPositions(){
        // One screen width either side of the centre: at width 1920 the panel moves between x =
        // -960, 960 and 2880.
        this.leftPosition = normalPosition - new Vector3((float)(Screen.width), 0f, 0f);
        this.rightPosition = normalPosition + new Vector3((float)(Screen.width), 0f, 0f);
    }

    /// <summary>
    /// Sums remaining action points over living wizards only: alive wizards with 2 and 1 points
    /// plus a dead one with 3 give 3.
    /// </summary>
    int WizardActionsLeft() {
        int i = 0;
        foreach(Wizard w in Lists.RealWizards) {
            if (w.Alive()) {
                i += w.actionPointsRemaining;
            }
        }
        return i;
    }




    public void SlideOn(){
        Dev.Log("SlideOff", "SlideOn");
        if(this.timer.started){
            this.slideOnPending = true;
            return;
        }

        SetPositions();
        this.InitiateSlide(this.leftPosition, normalPosition);
    }

    /// <summary>
    /// Unlike SlideOn, this does not wait for a running slide; it restarts from the centre at once.
    /// </summary>
    public void SlideOff(){
        Dev.Log("SlideOff", "SlideOff");
        SetPositions();
        this.InitiateSlide(this.normalPosition, this.rightPosition);
    }

    private void InitiateSlide(Vector3 from, Vector3 to){
        this.originPosition = from;

        this.destinationPosition = to;
        Dev.Log("SlideOff", "originPosition", originPosition, "destinationPosition", destinationPosition);

        // Jumps to the start point straight away, so the animation never begins from wherever the
        // panel was.
        this.transform.position = this.originPosition;
        this.timer.Start();
    }


    void SnapToDestination(){
        this.transform.position = this.destinationPosition;
    }












    void Update()
    {
        //Conditions for different notices to appear above the Next Turn button
        bool w = false;
        bool x = false;
        bool y = false;

        // Notices have a fixed priority: the objectives warning hides the others, then
        // wizards-outside, then foresee-disabled, then the actions warning; mustForesee is
        // independent.
        if (!showObjectivesWarningSignal) {
            x = showWizardsOutsideWarningSignal;
            if (!x) {
                y = showForeseeDisabledExplanationSignal;
                if (!y) {
                    // The actions warning also needs an incomplete level and at least one unused
                    // action point.
                    w = showActionsWarningSignal && !Managers.Turn.LevelIsComplete() && WizardActionsLeft() > 0;
                }
            }
        }

        this.objectivesWarning.SetActive(showObjectivesWarningSignal);
        this.foreseeDisabledNotice.SetActive(y);
        this.actionsWarning.SetActive(w);
        this.mustForesee.SetActive(mustForeseeSignal);
        this.wizardsOutsideRoomNotice.SetActive(x);



        if (w) {
            actionsWarningText.text = $"Your team has\n<color=#00E37D>{Dev.CountStringPluralised(WizardActionsLeft(), "action", null)}</color> unused";
        }

        if (x) {
            if (Managers.Level != null && Managers.Level.requireWizardsToEnterRoom) {
                wizardsOutsideRoomNoticeText.text = "let's at least have <color=#FF4B00>everyone</color> go into the room";
            }
            else {
                wizardsOutsideRoomNoticeText.text = "let's at least have <color=#FF4B00>one</color> wizard go into the room";
            }
        }



        //Reset notice signals
        showActionsWarningSignal            = false;
        showForeseeDisabledExplanationSignal = false;
        showObjectivesWarningSignal         = false;
        mustForeseeSignal                   = false;
        showWizardsOutsideWarningSignal     = false;













        // The curve maps the timer's fraction to the blend between origin and destination.
        if (this.timer.started){
            float f = this.curve.Evaluate(this.timer.FractionProgressed());
            Dev.Log("panelposition", "timer running");
            this.transform.position = Vector3.Lerp(this.originPosition, this.destinationPosition, f);

            if(this.timer.Complete){
                SnapToDestination();
                this.timer.Stop();

                if(this.slideOnPending){
                    this.slideOnPending = false;
                    SlideOn();
                }
            }
        }
        else {
            // With no slide running, the panel is set to the centre every frame, so a finished
            // slide's end point holds only for the frame it completes in.
            Dev.Log("panelposition", "normalPosition", normalPosition);
            Dev.Log("panelposition", "before", transform.position);
            transform.position = normalPosition;
            Dev.Log("panelposition", "after", transform.position);
        }
        Dev.Log("panelposition", "screen", Screen.width);



    }
}
