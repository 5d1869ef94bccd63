/*
 * Keeps a single hostile or friendly person marked by a beam. While the target stays valid and the
 * user can act, each Update applies targetingCondition to it, and ShowPrediction draws a
 * LineRenderer from the user's muzzle to it. The ability never executes on the predicted turn,
 * which simply cancels the plan. A knockback on the user hides the beam until no unit is acting.
 * The target is saved as an instance ID and resolved back to a person once loading finishes.
 */
using Wizards;
using UnityEngine;
using System.Linq;

[CreateAssetMenu(menuName = "Abilities/ConditionBeam")]
public class ConditionBeam : PredictedAbilitySO
{
    [Header("Condition Beam")]
    public string targetingCondition;
    public bool ignoresCover;
    public bool targetFriendlies;
    /// <summary>
    /// Animator bool that ShowPrediction sets to whether a target is held.
    /// </summary>
    public string activeAnimBool = "protect";
    /// <summary>
    /// Target ID held between LoadData and FinishLoadingData; it is -1 when no target was saved.
    /// </summary>
    protected int loadedTargetID;

    /// <summary>
    /// Set when the user is knocked back; suppresses the beam until Update sees that no unit is
    /// acting.
    /// </summary>
    private bool knockbackWait = false;

    public override bool ExecutesInPredictedTurn {get {return false;}}

    public GameObject previewBeamPrefab;
    private LineRenderer previewBeam;
    /// <summary>
    /// Needs a solid target other than the user on the tile, plus a line of fire from
    /// _sourcePosition, with cover skipped when ignoresCover is set.
    /// </summary>
    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _sourcePosition)
    {
        TargetableObject target = Dev.SolidTargetAtPosition(_targetPosition);
        if (target != null && target!=user)
        {
            Dev.Log("TrackerTarget", "unitthere");
            return Dev.ShooterCanHitVictimFrom(user, target, _sourcePosition, ignoresCover, false);
        }
        Dev.Log("TrackerTarget", "not unitthere");
        return false;
    }

    /// <summary>
    /// Hostiles by default, friendlies when targetFriendlies is set; TargetThisPosition,
    /// FindBestTargetPosition and TargetIsTargetable all draw from this list.
    /// </summary>
    private System.Collections.Generic.IEnumerable<Wizards.People.Person> TargetList()
    {
        if (!targetFriendlies)
            return user.GetHostileTargetsList(true);
        else
            return user.GetFriendlyTargetsList(false);
    }
    public override void TargetThisPosition(GridPosition _targetPosition)
    {
        Dev.Log("TrackerTarget", "TargetThisPosition");
        // Keeps the current target if it still stands on that tile; otherwise looks up a living
        // person there from TargetList.
        if (plannedTarget==null || plannedTarget.gridPosition!=_targetPosition)
        {
            plannedTarget = Dev.LivingPersonAtPosition(_targetPosition, TargetList());
        }
        if (plannedTarget != null)
        {
            // Sends a different instruction message depending on whether the target is in cover
            // from the user.
            if (!Dev.PositionIsInCoverFrom(_targetPosition, user.gridPosition))
            {
                Dev.Log("TrackerTarget", "sending tracker signal", _targetPosition, "position not in cover from", user.gridPosition);
                Managers.Instructions.HandleMessage(InstructionManager.targetedWithoutCoverMessage);
            }
            else
            {
                Managers.Instructions.HandleMessage(InstructionManager.targetedOverCoverMessage);
                Dev.Log("TrackerTarget", "cover detected", _targetPosition, "is in cover from", user.gridPosition);
            }
        }
        else
        {
            Dev.Log("TrackerTarget", "planned is null");
        }
    }

    public override GridPosition FindBestTargetPosition(GridPosition _fromPosition)
    {
        Dev.Log("TrackerTarget", "FindBestTargetPosition");
        // Delegates the choice to targetSelector over TargetList; returns null when no selector is
        // set or it finds nothing.
        if (targetSelector!=null)
        {
            Wizards.People.Person result = targetSelector.FindBestTarget(user, this, TargetList());
            if (result == null)
            {
                return null;
            }
            else
            {
                return result.gridPosition;
            }
        }
        return null;
    }

    public override void Update()
    {
        base.Update();
        if (TargetIsTargetable() && user.CanTakeTurn())
        {
            if (!string.IsNullOrWhiteSpace(targetingCondition))
            {
                // AddCondition returns null when the condition can't be applied, and that case is
                // logged.
                if (plannedTarget.conditions.AddCondition(targetingCondition, 1)==null)
                {
                    Dev.LogError("PredictedShootWizard", "Unable to apply condition with name:", targetingCondition);
                }
            }
        }
        else
        {
            // A lost target or a user who can't act removes the beam.
            ClearPreview();
        }
        if (knockbackWait && !Managers.Turn.GetUnitIsActing())
        {
            knockbackWait = false;
        }
    }

    public override bool PlanIsValid()
    {
        // Rechecks line of fire against the target's actual transform position, not its previewed
        // one.
        if (TargetIsTargetable() && CanTargetPosition(plannedTarget.transform.position.AsGridPosition()))
        {
            Dev.Log("FailToPredict", "planvalid");
            return base.PlanIsValid();
        }
        else
            return false;
    }

        protected override bool TargetIsTargetable()
    {
        // A target that died or is no longer in TargetList stops being targetable.
        if (plannedTarget != null && plannedTarget.Alive() && TargetList().Contains(plannedTarget))
        {
            return true;
        }
        else
            return false;
    }

        public override void CancelPlan()
    {
        base.CancelPlan();
        plannedTarget = null;
    }

    /// <summary>
    /// The beam is destroyed rather than hidden, so the next ShowPrediction instantiates a fresh
    /// one.
    /// </summary>
    private void ClearPreview()
    {
        if (previewBeam != null)
        {
            previewBeam.gameObject.SetActive(false);
            GameObject.Destroy(previewBeam.gameObject);
            previewBeam = null;
        }
    }

    public override void ShowPrediction(bool _isWizardTurn)
    {
        base.ShowPrediction(_isWizardTurn);
        Dev.Log("FailToPredict", "ShowPrediction");
        bool predictionActive = TargetIsTargetable();

        user.myAnimator.SetBool(activeAnimBool, predictionActive);
        if (predictionActive && !knockbackWait)
        {
            // A knockback drops the beam and sets knockbackWait; later calls skip drawing until
            // Update clears the flag.
            if (user.knockedBack)
            {
                knockbackWait = true;
                ClearPreview();
                return;
            }
            if (previewBeam == null)
            {
                previewBeam = GameObject.Instantiate(previewBeamPrefab, user.transform).GetComponent<LineRenderer>();
            }
            // Both ends are reset on every call so the beam follows a moving user and target; the
            // far end is offset by Dev.bulletOffset.
            previewBeam.transform.position = user.myMuzzle.transform.position;
            previewBeam.transform.LookAt(plannedTarget.transform.position + Dev.bulletOffset);
            previewBeam.positionCount = 2;
            previewBeam.SetPosition(0, user.myMuzzle.transform.position);
            previewBeam.SetPosition(1, plannedTarget.transform.position + Dev.bulletOffset);
            // world turn toward target
            user.InstantFacePosition(plannedTarget.transform.position);
        }
        else
        {
            ClearPreview();
        }
    }

    public override void OnPredictedTurn()
    {
        base.OnPredictedTurn();
        // Nothing executes here, so the predicted turn just drops the target.
        CancelPlan();
    }

    protected override void StartAction (GridPosition _position)
    {//unused
    }

    void OnDestroy()
    {
        ClearPreview();
    }

    public override void SaveData (Wizards.SaveSystem.IDataBlockRecorder _writer)
    {
        base.SaveData (_writer);
        // Nothing is written without a target, so LoadData reads the -1 default.
        if (plannedTarget != null)
            _writer.WriteData(AbilityClassName + "plannedTarget", plannedTarget.InstanceID);
    }
    public override void LoadData(Wizards.SaveSystem.DataBlock data)
    {
        base.LoadData (data);
        CancelPlan();
        loadedTargetID = data.GetIntValueOrDefault(AbilityClassName + "plannedTarget", -1);
    }

    public override void FinishLoadingData()
    {
        // Resolves the saved ID back to a person once loading finishes.
        plannedTarget = Lists.GetPersonByInstanceID(loadedTargetID);
    }
}
