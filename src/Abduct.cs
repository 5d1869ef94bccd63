/*
 * Runs an adjacent grab ability that only accepts the person whose class character is
 * CharacterNames.Liv. FindBestTargetPosition picks the plan through UpdatePlan or OnPredictedTurn,
 * or TargetThisPosition sets it when no unit is acting, and it is held in plannedTarget. While the
 * plan holds, FixedUpdate and ShowPrediction turn user and target toward each other, set the snare
 * animator flags and spawn one pooled snare effect. PlanIsValid cancels the plan as a side effect,
 * so any failed check clears the flags and pools the effect. GameplayEffect then removes both
 * people.
 */
using System.Linq;
using UnityEngine;
using Wizards.Dialog.Speech;
using Wizards.Effects;
using Wizards.People;

[CreateAssetMenu(menuName = "Abilities/Abduct")]
public class Abduct : PredictedAbilitySO {

    /// <summary>
    /// Pooled snare effect for the current plan. Null means none is spawned, and CancelPlan or
    /// OnDestroy pools it and clears the field.
    /// </summary>
    public ContinuousParticleEffect mySnareEffect;

    public override void FixedUpdate() {
        base.FixedUpdate();

        // PlanIsValid runs every physics step and cancels on failure, so the snare state is torn
        // down as soon as the plan breaks.
        if (PlanIsValid()) {
            user.InstantFacePosition(plannedTarget.gridPosition);
            plannedTarget.InstantFacePosition(user.gridPosition);
            user.myAnimator.SetBool("snare", true);
            plannedTarget.myAnimator.SetBool("snared", true);
            // Spawned once per plan, and later steps reuse that instance until it is pooled.
            if (mySnareEffect == null) {
                GameObject fxInstance = projectilePrefab.InstantiateOrPool(user.transform.position, user.transform.rotation);
                mySnareEffect = fxInstance.GetComponent<ContinuousParticleEffect>();
            }
        }
    }


    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition) {
        if (!Dev.PositionsAreAdjacent(_targetPosition, _fromPosition)) return false;
        // note: usePreview should be false if we want clicking liv after an ability preview to immediately select a plan of action

        TargetableObject targetable = Dev.SolidTargetAtPosition(_targetPosition, usePreviewOfTargetPosition);

        // The cell must be adjacent and hold a member of the user's hostile target list.
        // TargetIsTargetable later narrows this to Liv.
        if(user.GetHostileTargetsList(true).Contains(targetable)) {
            return true;
        }

        return false;
    }

    public override void UpdatePlan() {
        if (!PlanIsValid()) {
            TargetBestPosition();
        }
    }

    public override void TargetThisPosition(GridPosition _targetPosition) {
        // only allow targeting if we're not already making our plan
        base.TargetThisPosition(_targetPosition);
        Dev.Log("SnareRotate", "TargetThisPosition");
        // Targeting is ignored while any unit is acting, and a target that is not a Person casts
        // to null and sends no message.
        if (!Managers.Turn.GetUnitIsActing()) {
            Dev.Log("SnareRotate", "no unit is acting, targeting");

            plannedTarget = Dev.SolidTargetAtPosition(_targetPosition, usePreviewOfTargetPosition) as Person;
            if (plannedTarget != null) {
                Dev.Log("SnareRotate", "target found, sending message");
                Managers.Speech.HandleMessage(GameSpeechManager.livSnaredMessage);
            } else {
                Dev.Log("SnareRotate", "no target found");
            }
        } else {
            Dev.Log("SnareRotate", "unit is acting, can't target");
        }
    }

    public override GridPosition FindBestTargetPosition(GridPosition _fromPosition) {
        // Only the first person with the Liv character is considered. NullGridPosition comes back
        // when there is none, or when that person is not adjacent or not hostile.
        Person liv = Lists.People.FirstOrDefault(p => p.classSO.character == CharacterNames.Liv);
        if(liv != null && CanTargetPositionFrom(liv.gridPosition, _fromPosition)) {
            return liv.gridPosition;
        }
        return GridPosition.NullGridPosition;
    }

    public override void OnPredictedTurn() {
        base.OnPredictedTurn();

        // Retargets before checking, so a target that moved since planning is picked up again if
        // it is still adjacent.
        TargetBestPosition();
        if (PlanIsValid()) {

            //we are going to start using the ability on the planned target!
            StartAction(plannedTarget.gridPosition);
        }
    }

    protected override void StartAction(GridPosition _position) {
        base.StartAction(_position);
        user.InstantFacePosition(plannedTarget.transform.position);
        PlayUseSound();
        TriggerAnimation();
    }

    protected override void GameplayEffect(GridPosition _position) {
        base.GameplayEffect(_position);
        if (plannedTarget != null) {
            Managers.Speech.HandleMessage(GameSpeechManager.livTakenMessage);
            Managers.Sound.PlaySound(impactSound, user.transform.position);
            // Object.Destroy is deferred to the end of the frame, so user.allegiance can still be
            // read below.
            Destroy(plannedTarget.gameObject);
            Destroy(user.gameObject);
            if(user.allegiance == Allegiance.Enemies) {
                Managers.Message.SendMessage("EnemyFired", user);
            }
        }
    }

    public override void ShowPrediction(bool _isWizardTurn) {
        base.ShowPrediction(_isWizardTurn);
        if (PlanIsValid()) {
            user.InstantFacePosition(plannedTarget.gridPosition);
            plannedTarget.InstantFacePosition(user.gridPosition);
            if (mySnareEffect == null) {
                GameObject fxInstance = projectilePrefab.InstantiateOrPool(user.transform.position, user.transform.rotation);
                mySnareEffect = fxInstance.GetComponent<ContinuousParticleEffect>();
            }
            user.transform.CopyTransformFromAndTo(mySnareEffect.transform, true);
        }
    }

    public override bool PlanIsValid() {
        bool valid = false;
        // The plannedTarget member checks run only after TargetIsTargetable passes, and the plan
        // fails while either person is moving.
        if (TargetIsTargetable() && !user.IsMoving && !plannedTarget.IsMoving && CanTargetPosition(plannedTarget.gridPosition)) {
            valid = base.PlanIsValid();
        }
        // A false result has already cleared plannedTarget, so callers cannot use the target
        // afterwards.
        if(!valid) {
            Dev.Log("SnareRotate", "planisvalid found it wasn't, cancelling");
            CancelPlan();
        }
        return valid;
    }

    protected override bool TargetIsTargetable() {
        // A target that is not Liv is rejected here, and a null target falls through to the base
        // check.
        if (plannedTarget != null && plannedTarget.classSO.character != CharacterNames.Liv) return false;
        return base.TargetIsTargetable();
    }

    public override void CancelPlan() {
        base.CancelPlan();
        Dev.Log("SnareRotate", "plan cancelled");
        // The target's flag is cleared before plannedTarget is nulled, because afterwards it can
        // no longer be reached.
        if(plannedTarget != null) {
            plannedTarget.myAnimator.SetBool("snared", false);
        }
        plannedTarget = null;
        user.myAnimator.SetBool("snare", false);

        if(mySnareEffect != null) {
            Dev.Log("CancelFX", "cancelplan");
            mySnareEffect.PoolIfPossible();
            mySnareEffect = null;
        }
    }

    /// <summary>
    /// Pools an effect that is still out when this object is destroyed, even if CancelPlan was
    /// never called.
    /// </summary>
    protected void OnDestroy() {
        if (mySnareEffect != null) {
            Dev.Log("CancelFX", "destroy");
            mySnareEffect.PoolIfPossible();
            mySnareEffect = null;
        }
    }
}
