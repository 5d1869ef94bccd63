/*
 * Moves a marker arrow toward the position for the current turn phase and shows only that phase's
 * border; when no phase matches, it heads for Dev.nullVector with all borders hidden.
 */
using UnityEngine;
using TMPro;

public class TurnPhaseHereArrow : MonoBehaviour
{
    public float maxSpeed = 1500.0f;
    public float minSpeed = 1f;
    public float distanceForMaxSpeed = 100f;
    public Transform positionForActionPhase;
    public Transform positionForForeseePhase;
    public Transform positionForEnemyTurn;
    public GameObject borderForAction;
    public GameObject borderForForesee;
    public GameObject borderForEnemy;
    Vector3 destination;
    void Awake(){
        // Starts at the action phase position, so the arrow does not slide in on the first frame.
        this.destination = this.positionForActionPhase.position;
        this.transform.position = this.destination;
    }

    void Update(){
        if(Managers.Turn.IsWizardTurn()){
            this.destination = this.positionForActionPhase.position;
            borderForAction.SetActive(true);
            borderForForesee.SetActive(false);
            borderForEnemy.SetActive(false);
        }
        else if(Managers.Turn.IsPredictedTurn()){
            this.destination = this.positionForForeseePhase.position;
            borderForAction.SetActive(false);
            borderForForesee.SetActive(true);
            borderForEnemy.SetActive(false);
        }
        else if (Managers.Turn.IsEnemyTurn()) {
            this.destination = this.positionForEnemyTurn.position;
            borderForAction.SetActive(false);
            borderForForesee.SetActive(false);
            borderForEnemy.SetActive(true);
        }
        else {
            this.destination = Dev.nullVector;
            borderForAction.SetActive(false);
            borderForForesee.SetActive(false);
            borderForEnemy.SetActive(false);
        }

        float dist = Vector3.Distance(this.transform.position, this.destination);
        // Speed depends on the distance still to cover, passed with the range 0 to
        // distanceForMaxSpeed and the speeds minSpeed to maxSpeed, so the arrow slows as it nears
        // its target.
        float speed = Dev.RemapClamped(dist, 0f, this.distanceForMaxSpeed, this.minSpeed, this.maxSpeed);


        if(dist > Mathf.Epsilon){
            // Unscaled time keeps the arrow moving when the time scale is changed or zero;
            // MoveTowards does not overshoot, and within Mathf.Epsilon the arrow snaps to the
            // destination.
            this.transform.position = Vector3.MoveTowards(this.transform.position, this.destination, speed * Time.unscaledDeltaTime);
        }
        else {
            this.transform.position = this.destination;
        }
    }
}
