/*
 * Plans and fires a two-hit chain beam: the first hit goes from the user to a target, the second
 * from that target to another. Planning scores every first target plus its best follow-up, and
 * keeps both as planned targets. An enemy's reaction override takes over the chain through the
 * target getters, and the old first target becomes the second hit when it is reachable. Preview
 * beams follow the plan each time the prediction is shown. Firing damages both targets, breaks
 * windows on the first leg and then clears the plan.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Wizards;
using Wizards.People;
using System.Linq;

[CreateAssetMenu(menuName = "Abilities/Liv Chain Shock")]
public class LivChainShock: PredictedAbilitySO
{
    //since this is a ScriptableObject, these values are shared between all instances of an enemy of this type.
    //The getter and setter privately refrences a backing field that is specific to each instance
    TargetableObject _firstPlannedTarget;
    TargetableObject _secondPlannedTarget;
    /// <summary>
    /// Only Enemy users can have an override; any other user gets null.
    /// </summary>
    TargetableObject GetReactionOverride()
    {
        Enemy e = user as Enemy;
        if(e != null)
        {
            return e.reactionTargetOverride;
        }
        return null;
    }
    public TargetableObject firstPlannedTarget
    { 
        get 
        {
            TargetableObject overr = GetReactionOverride();
            if(overr != null)
            {
                return overr;
            }
            return _firstPlannedTarget;
        }
        // Only the backing field changes; while an override exists the getter still returns the
        // override.
        set
        {
            _firstPlannedTarget = value;
        }
    }
    public TargetableObject secondPlannedTarget
    {
        get 
        {
            TargetableObject overr = GetReactionOverride();
            // Example: the plan is A then B, and B becomes the override. The chain then starts at
            // B, and A is the second hit only if A ranks above zero from B's tile, so A must be
            // hostile and hittable. Otherwise there is no second hit.
            if(overr != null && overr == _secondPlannedTarget)//second target should always be taken over by reaction target
            {
                // The old first target is ranked from the override's tile, where the chain now starts.
                if(RankTargetFrom(_firstPlannedTarget, overr.gridPosition) > 0) //Unless that would break the no consecutive targets rule
                {
                    return _firstPlannedTarget;
                }
                else
                {
                    return null;
                }
            }
            return _secondPlannedTarget;
        }
        set
        {
            _secondPlannedTarget = value;
        }
    }

    public override bool IsTargetting(TargetableObject _target)
    {
        // Uses the getters, so a reaction override also counts as targeted.
        return(_target == firstPlannedTarget || _target == secondPlannedTarget);
    }

    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        //Needs to target something living or droneObject and visible
        TargetableObject target = Dev.SolidTargetAtPosition(_targetPosition); //ensures starting beam has no issues with think left over cover.
        // The user can never target itself; any other solid target counts if the shooter can hit
        // it from the given tile.
        if(target != null && target!=user)
        {
            Dev.Log("LivChainShock", "unitthere");
            return(Dev.ShooterCanHitVictimFrom(user, target, _fromPosition));
        }
        
        Dev.Log("LivChainShock", "not unitthere");

        return false;

    }

    //Valuing a target as if you were standing on a specific tile
    float RankTargetFrom(TargetableObject _target, GridPosition _fromPosition)
    {
        // Scores: null input is -1000, not hittable is -100, hostile is 100, friendly is -1, and
        // anything else is 0. Only a hittable hostile target scores above zero.
        if(_target == null || _fromPosition == GridPosition.NullGridPosition)
        {
            return -1000;
        }

        if(!Dev.ShooterCanHitVictimFrom(user, _target, _fromPosition))
        {
            return -100;
        }

        if(user.GetHostileTargetsList().Contains(_target))
        {
            return 100;
        }

        if(user.GetFriendlyTargetsList().Contains(_target))
        {
            return -1;
        }

        return 0;
    }


    //Called when being asked to place a tracker
    public override GridPosition FindBestTargetPosition(GridPosition _fromPosition)//Called on PlanIsValid if planned position is null
    {
        Dev.Log("LivChainShock", "findbest");
        Dev.Log("LivAct", "findbest");

        // Only the first target's tile is returned; the second position is thrown away.
        GridPosition dummy;
        return FindBothBestTargetPositions(_fromPosition, out dummy);
    }



    public override void TargetThisPosition(GridPosition _targetPosition)
    {
        // The first target is looked up again only when none is planned or the planned one is on
        // another tile.
        if(firstPlannedTarget == null || firstPlannedTarget.gridPosition != _targetPosition)
        {
            firstPlannedTarget = Dev.SolidTargetAtPosition(_targetPosition);
        }

        if(firstPlannedTarget != null)
        {
            // Cover is checked from the user's current tile and only picks which instruction
            // message is shown.
            if(!Dev.PositionIsInCoverFrom(_targetPosition,user.gridPosition))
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

        //Target second target automatically.
        float dummy;
        // The second hit is searched from the object on the clicked tile, not from the getter,
        // which an override can replace.
        TargetableObject possible = FindBestSecondTarget(Dev.SolidTargetAtPosition(_targetPosition), out dummy);

        // A null result clears the old second target.
        secondPlannedTarget = possible;

        Dev.Log("LivChainShock", "targeting", _targetPosition, "firstPlannedTarget", firstPlannedTarget, "second", secondPlannedTarget);
    }

    /// <summary>
    /// Example: a hostile first target (100) and a friendly second (-1) total 99, so the plan
    /// holds. A first target that can't be hit (-100) plus a hostile second (100) totals 0, so it
    /// is rejected.
    /// </summary>
    public override bool PlanIsValid()
    {
        if(!user.IsAbleToAct())
        {
            return false;
        }

        if(!base.PlanIsValid())
        {
            return false;
        }
        
        if(firstPlannedTarget == null)
        {
            return false;
        }

        float score = RankTargetFrom(firstPlannedTarget, user.gridPosition);

        if(secondPlannedTarget != null)
        {
            // The second hit is ranked from the first target's tile, because that is where the
            // beam jumps from.
            score += RankTargetFrom(secondPlannedTarget, firstPlannedTarget.gridPosition);
        }

        return(score > 0);
    }

    public override void CancelPlan()
    {
        Dev.Log("LivChainShock", "CancelPlan");
        firstPlannedTarget = null;
        secondPlannedTarget = null;
    }


    /// <summary>
    /// Every target is tried as the first hit, adding its best second-hit score. The total starts
    /// at 0 and must beat the best so far, so only totals above zero count, and on a tie the
    /// earlier target in the list wins. Example: a friendly first (-1) with a hostile second (100)
    /// gives 99, which still wins over no plan.
    /// </summary>
    public GridPosition FindBothBestTargetPositions(GridPosition _fromPosition, out GridPosition _bestSecondTargetPosition)//Called on FindBestTargetPosition if no trackers on field
    {

        float bestFirstCombinedScore = 0;
        _bestSecondTargetPosition =    GridPosition.NullGridPosition;

        TargetableObject bestFirstTarget = null;
        TargetableObject bestSecondTarget = null;

        foreach (TargetableObject t in Lists.Targets)
        {
            float thisTotalScore = RankTargetFrom(t, _fromPosition);
            TargetableObject bestSecondTargetPossibility = FindBestSecondTarget(t, out float bestScore);
            thisTotalScore += bestScore;

            if(thisTotalScore > bestFirstCombinedScore)
            {
                bestFirstTarget = t;
                bestFirstCombinedScore = thisTotalScore;
                bestSecondTarget = bestSecondTargetPossibility;
            }

        }

        if(bestFirstTarget != null)
        {
            if(bestSecondTarget != null)
            {
                _bestSecondTargetPosition = bestSecondTarget.gridPosition;
            }

            return bestFirstTarget.gridPosition;
        }
        else
        {
            return GridPosition.NullGridPosition;
        }
    }

    //Returns the target, outputs its score
    TargetableObject FindBestSecondTarget(TargetableObject t, out float bestScore)
    {
        // The best score starts at 0, so a second target is kept only if it scores 100. It is
        // therefore either a hittable hostile or null.
        bestScore = 0;

        if(t == null)
        {
            return null;
        }

        TargetableObject bestSecondTarget = null;

        TargetableObject reactionOverride = GetReactionOverride();
        foreach (TargetableObject secondTarget in Lists.Targets)
        {
            // The override target is skipped here, so it is never chosen as the second hit.
            if(secondTarget == reactionOverride)
            {
                continue;//This target is taken over by the incoming reaction, and cannot be tha initial target
            }

            // The same target can't be hit twice in a row.
            if(t != secondTarget) //no back to back hits
            {
                float secondScore = RankTargetFrom(secondTarget, t.gridPosition);
                if(secondScore > bestScore)
                {
                    bestSecondTarget = secondTarget;
                    bestScore = secondScore;
                }
            }
        }
        return bestSecondTarget;
    }

    protected override void StartAction(GridPosition _position)
    {
        base.StartAction(_position);
        user.InstantFacePosition(_position);
        TriggerAnimation();
        // Marks the unit as acting for half a second, which the prediction preview checks before
        // drawing beams.
        Managers.Turn.UnitIsActingFor(0.5f);
    }


    protected override void GameplayEffect(GridPosition _position)
    {
        base.GameplayEffect(_position);
        // Preview beams are removed before the real beams are spawned.
        DestroyPreviewBeams();


 
        Dev.Log("LivChainShock", "GameplayEffect firstTargetPos", firstPlannedTarget, "second", secondPlannedTarget);


        PlayUseSound();
        CreateMuzzleFlash();

        // With no first target, windows are still broken along the line to the chosen tile.
        if(firstPlannedTarget != null)
        {
            AffectTarget(firstPlannedTarget, user.gridPosition);
            Dev.BreakWindowsBetweenGroundPositions(user.gridPosition, firstPlannedTarget.gridPosition);

            if(secondPlannedTarget != null)
            {
                AffectTarget(secondPlannedTarget, firstPlannedTarget.gridPosition);
            }
        }
        else
        {
            Dev.BreakWindowsBetweenGroundPositions(user.gridPosition, _position);
        }
        
        if(user.allegiance == Wizards.People.Allegiance.Enemies)
        {
            Managers.Message.SendMessage("EnemyFired", user);//Needed to for realtime attacks wideners to prevent call recursion
        }

        // Clears the backing fields after firing, so the next turn has to plan again.
        CancelPlan();
    }

    /// <summary>
    /// The target turns toward where the beam came from, then takes damage and knockback from that
    /// tile.
    /// </summary>
    void AffectTarget(TargetableObject _target, GridPosition _fromPosition)
    {
        _target.InstantFacePosition(_fromPosition);
        _target.TakeDamageAndKnockback(damage, knockback, _fromPosition, user);
        CreateBeamBetween(_fromPosition.AsVector3(), _target.transform.position, beamObject);
    }

    public GameObject beamObject;
    public GameObject beamPreview;
    /// <summary>
    /// Index 0 is the user-to-first beam, index 1 the first-to-second beam.
    /// </summary>
    protected List<LineRenderer> previewLines = new List<LineRenderer>();//Needed to cycle a reactive shot between two targets.
    /// <summary>
    /// Beams are drawn only on the wizard turn, while the plan has a first target and no unit is
    /// acting; in every other case they are destroyed. They are reused and moved on each call, not
    /// spawned again.
    /// </summary>
    public override void ShowPrediction(bool _isWizardTurn)
    {
        base.ShowPrediction(_isWizardTurn);

        if(firstPlannedTarget != null && !Managers.Turn.GetUnitIsActing())
        {
            user.TurnToFacePosition(firstPlannedTarget.gridPosition);
        }

        if((firstPlannedTarget != null && !Managers.Turn.GetUnitIsActing()) && _isWizardTurn)
        {

            // The offset is taken away here and added back when positions are set, so the beam
            // starts at the muzzle itself.
            Vector3 direction = user.myMuzzle.transform.position - Dev.bulletOffset;
            if(previewLines.Count == 0)
            {
                previewLines.Add(CreateBeamBetween(direction, firstPlannedTarget.transform.position, beamPreview));
            }
            previewLines[0].SetPosition(0, direction + Dev.bulletOffset);
            previewLines[0].SetPosition(1, firstPlannedTarget.transform.position + Dev.bulletOffset);
            if(secondPlannedTarget != null)
            {
                if(previewLines.Count < 2)
                {
                    // The start point is only there to spawn the line; both ends are set again
                    // just below.
                    previewLines.Add(CreateBeamBetween(direction, firstPlannedTarget.transform.position, beamPreview));
                }
                previewLines[1].SetPosition(0, firstPlannedTarget.transform.position + Dev.bulletOffset);
                previewLines[1].SetPosition(1, secondPlannedTarget.transform.position + Dev.bulletOffset);
                    
            }
            else
            {
                if(previewLines.Count > 1)
                {
                    // This removes both lines; the first is made again on the next call.
                    DestroyPreviewBeams();
                }
            }

        }
        else
        {
            DestroyPreviewBeams();
        }
    }

    public override void OnPredictedTurn()
    {
        //Execute this because it's an actual computer shot.
        base.OnPredictedTurn();
        // The action runs only when the plan is still valid at this point of the turn.
        if(PlanIsValid())
        {
            StartAction(firstPlannedTarget.gridPosition);
        }
    }

    protected LineRenderer CreateBeamBetween(Vector3 _from, Vector3 _to, GameObject _prefab)
    {
        // The prefab may come from a pool, so the renderer is switched back on each time.
        LineRenderer beamInstance = Dev.InstantiateOrPool(_prefab, _from, Quaternion.identity).GetComponent<LineRenderer>();
        beamInstance.enabled = true;
        beamInstance.SetPosition(0, _from + Dev.bulletOffset);
        beamInstance.SetPosition(1, _to + Dev.bulletOffset);
        Dev.Log("ChainBeams","beam created");
        return beamInstance;
    }

    protected void DestroyPreviewBeams()
    {
        // Goes backwards and skips lines already destroyed elsewhere, then empties the list.
        for (int i = previewLines.Count - 1; i >= 0; i--)
        {
            if(previewLines[i] != null)
            {
                Destroy(previewLines[i].gameObject);
            }
        }
        previewLines.Clear();
    }

    protected void OnDestroy()
    {
        DestroyPreviewBeams();
    }

}
