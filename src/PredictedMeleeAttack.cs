/*
 * Melee ability that walks the user up to a hostile and strikes it, choosing a walkable tile next
 * to the target within moveRange. Player targeting and AI selection both rely on
 * FindBestMovePositionToAttackPositionFrom. Its tile rule and the preview prefab are virtual, so
 * subclasses can change where the attack may come from and how the path looks. TargetThisPosition
 * stores plannedTarget and movePosition; OnPredictedTurn walks there, DoSomethingOnArrival starts
 * the action, and GameplayEffect deals damage. movePosition is also written to and read back from
 * save data.
 */
using UnityEngine;
using System.Linq;
using Wizards.SaveSystem;
using Wizards.People;
using Wizards.Effects;
using System;

[CreateAssetMenu(menuName = "Abilities/Predicted Melee Attack")]
public class PredictedMeleeAttack : PredictedAbilitySO
{
    public int moveRange = 3;
    /// <summary>
    /// Adjacent tile the user walks to before striking; saved and loaded under a key built from the
    /// ability's class name.
    /// </summary>
    protected GridPosition movePosition = null;
    protected float pathPreviewHeight = 0.1f;
    public override bool usePreviewOfTargetPosition { get { return true; } }
    protected PathPreview myPathPreview;
    /// <summary>
    /// Prefab that the lazy PathPreview getter instantiates; subclasses override it to use a
    /// different preview.
    /// </summary>
    protected virtual GameObject pathPreviewPrefab { get { return Managers.Effects.meleePathPreview; } }
    /// <summary>
    /// Created on first access, parented to the user and raised by pathPreviewHeight; returns null
    /// while there is no user.
    /// </summary>
    public virtual PathPreview PathPreview
    {
        get
        {
            if (myPathPreview == null && user != null)
            {
                myPathPreview = Dev.InstantiateOrPool (pathPreviewPrefab, user.transform).GetComponent<PathPreview>();
                myPathPreview.transform.MoveY(pathPreviewHeight);
            }
            return myPathPreview;
        }
    }

    /// <summary>
    /// Moves ownership of the preview to the new instance and nulls it on the old one, so the old
    /// instance's OnDestroy does not pool it.
    /// </summary>
    public override void CopySceneReferences(AbilitySO _oldAbility)
    {
        base.CopySceneReferences(_oldAbility);
        PredictedMeleeAttack _oldPredictedAbility = _oldAbility as PredictedMeleeAttack;
        if (_oldPredictedAbility != null)
        {
            myPathPreview = _oldPredictedAbility.myPathPreview;
            _oldPredictedAbility.myPathPreview = null;
        }
        else
        {
            Dev.LogError("AbilitySO", "Tried to copy PredictedMeleeAttack ability, but old ability was NOT PredictedMeleeAttack");
        }
    }

    /// <summary>
    /// True when the solid target at the position is one of the user's hostiles and some adjacent
    /// tile is reachable from _fromPosition within moveRange.
    /// </summary>
    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        TargetableObject _targetAtPosition = Dev.SolidTargetAtPosition(_targetPosition, usePreviewOfTargetPosition);
        float _unused;
        if (user.GetHostileTargetsList(true).Contains(_targetAtPosition) &&
            FindBestMovePositionToAttackPositionFrom(_targetPosition, _fromPosition, out _unused) != null)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Returns null with _distance set to float.MaxValue when no solid target stands on
    /// _targetPosition. Otherwise it picks the neighbouring tile that is clear and allows an attack
    /// on the victim, with the shortest nav distance from _fromPosition, at most moveRange.
    /// _distance is that distance, or moveRange when no tile qualifies. Ties go to the later tile.
    /// </summary>
    protected virtual GridPosition FindBestMovePositionToAttackPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition, out float _distance)
    {
        TargetableObject _victim = Dev.SolidTargetAtPosition(_targetPosition, usePreviewOfTargetPosition);
        if (_victim == null)
        {
            _distance = float.MaxValue;
            return null;
        }
        else
        {
            float _closestDistanceSoFar = moveRange;
            GridPosition _result = null;
            Dev.ForEachAdjacentTile(_targetPosition, (GridPosition _targetAdjacent) =>
            {
                // Ground distance is a cheap pre-check, so nav distance is computed only for tiles
                // that could still beat the current best.
                if (MovePositionIsClear(_targetAdjacent) && CanAttackFromMovePosition(_victim, _targetAdjacent) && Dev.GroundDistance(_fromPosition, _targetAdjacent) <= _closestDistanceSoFar)
                {
                    float _moveDistance = Dev.FindNavDistanceFromAndTo(_fromPosition, _targetAdjacent, true, true, false);
                    Dev.Log("NoZeroPath", "_moveDistance", _moveDistance);
                    if (_moveDistance <= _closestDistanceSoFar)
                    {
                        Dev.Log("NoZeroPath", "is a candidate");
                        Dev.Log("MeleePaths", "adjacent spot", _targetAdjacent.x, _targetAdjacent.z, "distance", _moveDistance);
                        _closestDistanceSoFar = _moveDistance;
                        _result = _targetAdjacent;
                    }
                }
            });
            Dev.Log("MeleePaths", "done");
            _distance = _closestDistanceSoFar;
            return _result;
        }
    }

    /// <summary>
    /// A tile counts as clear when it is walkable ground and holds no solid target other than the
    /// user, so the user's own tile is allowed.
    /// </summary>
    protected bool MovePositionIsClear(GridPosition _movePosition)
    {
        if (Dev.PositionIsWalkableGround(_movePosition))
        {
            TargetableObject _target = Dev.SolidTargetAtPosition(_movePosition, usePreviewOfTargetPosition);
            return _target == null || _target == user;
        }
        return false;
    }

    /// <summary>
    /// Virtual so that subclasses can change the rule for striking from a tile; the base rule is a
    /// melee check from the tile to the target's position.
    /// </summary>
    protected virtual bool CanAttackFromMovePosition(TargetableObject _target, GridPosition _movePosition)
    {
        return Dev.CanMeleeFromAndTo(_movePosition, this.GetHostilePos(_target));
    }

    /// <summary>
    /// Returns 0 when no hostile is reachable, otherwise 1 plus a hundred times the spare distance
    /// within moveRange. Example: moveRange 3 and a distance of 2.25 give 1 + 75 = 76.
    /// </summary>
    public override int RankSourcePosition(GridPosition _position)
    {
        float _distance;
        GridPosition _bestTargetPosition = FindBestTargetPosition(_position, out _distance);
        bool _cantHit = _bestTargetPosition == null;
        if (_cantHit)
        {
            return 0;
        }
        else
        {
            return 1 + Mathf.RoundToInt((moveRange - _distance) * 100);
        }
    }

    public override GridPosition FindBestTargetPosition (GridPosition _fromPosition)
    {
        float _distance;
        return FindBestTargetPosition(_fromPosition, out _distance);
    }
    /// <summary>
    /// Picks the live, AI-seen hostile with the shortest approach distance and returns its
    /// previewed grid position, or null. _distance is that distance, or moveRange when no hostile
    /// is reachable.
    /// </summary>
    protected GridPosition FindBestTargetPosition (GridPosition _fromPosition, out float _distance)
    {
        float _currentDistance = moveRange;
        GridPosition _currentTarget = null;
        
        Dev.Log("MeleePaths", "looking for people to hit");
        // Sorting by InstanceID makes the choice deterministic: with the strict less-than below,
        // ties keep the hostile with the lowest id.
        foreach (Person _hostilePerson in user.GetHostileTargetsList(true).OrderBy(p => p.InstanceID))
        {
            if (_hostilePerson.Alive() && _hostilePerson.SeenByAI)
            {
                float _thisDistance;

                #region Find Target
                if (FindBestMovePositionToAttackPositionFrom(_hostilePerson.PreviewedGridPosition, _fromPosition, out _thisDistance) != null)
                {
                    Dev.Log("MeleePaths", "Found a route to spot", _hostilePerson.displayName, "distance", _thisDistance);
                    // The null check accepts the first reachable hostile even when its distance
                    // equals moveRange.
                    if (_currentTarget == null || _thisDistance < _currentDistance)
                    {
                        _currentDistance = _thisDistance;
                        _currentTarget = _hostilePerson.PreviewedGridPosition;
                        Dev.Log("MeleePaths", "Found a spot to hit", _hostilePerson.displayName, "distance", _thisDistance);
                    }
                }
                #endregion
            }
        }
        Dev.Log("MeleePaths", "finished looking for people to hit");
        _distance = _currentDistance;
        return _currentTarget;
    }

    public override void TargetThisPosition(GridPosition _targetPosition)
    {
        base.TargetThisPosition(_targetPosition);
        // Only a Person on the tile becomes the planned target. The move tile is searched from the
        // user's actual grid position, and the user's preview is moved onto it.
        plannedTarget = Dev.SolidTargetAtPosition(_targetPosition, usePreviewOfTargetPosition) as Person;
        if(plannedTarget != null)
        {
            Dev.Log("MeleePaths", "TargetThisPosition found a valid one");
            float unused;
            movePosition = FindBestMovePositionToAttackPositionFrom(_targetPosition, user.gridPosition, out unused);
            user.SetPreviewPosition(movePosition.AsVector3());
        }
    }

    public override void OnPredictedTurn()
    {
        base.OnPredictedTurn();
        if (PlanIsValid())
        {
            user.PathfindToPositionIfPossible(movePosition.AsVector3(), this, true, true);
        }
    }

    public override void DoSomethingOnArrival()
    {
        // The action is aimed at the target's actual transform position rather than its previewed
        // one.
        StartAction(plannedTarget.transform.position.AsGridPosition());
    }

    protected override void StartAction(GridPosition _position)
    {
        base.StartAction(_position);
        // Sound and animation are skipped if either the target or the user is missing by now.
        if(plannedTarget != null && user != null)
        {
            user.InstantFacePosition(plannedTarget.transform.position);
            PlayUseSound();
            TriggerAnimation();
        }
    }

    protected override void GameplayEffect(GridPosition _position)
    {
        base.GameplayEffect(_position);
        if (plannedTarget != null && user != null)
        {
            Dev.Log("UnitIsActing", "ActivateOnPositionNow");

            // Windows on the line between the user's tile and the struck position are broken
            // before damage is applied.
            Dev.BreakWindowsBetweenGroundPositions(user.gridPosition, _position);
            user.PlaySound(impactSound);
            plannedTarget.TakeDamageAndKnockback (damage, knockback, user.transform.position, user, false);
            ScreenshakeOnUse();
            Managers.Time.ChangeTimeScale(0, 0, 1, 0.05f);

            // Enemy-side attackers broadcast EnemyFired after the hit.
            if (user.allegiance == Allegiance.Enemies)
            {
                Managers.Message.SendMessage ("EnemyFired", user);
            }
        }
    }

    public override void ShowPrediction(bool _isWizardTurn)
    {
        base.ShowPrediction(_isWizardTurn);
        if (TargetIsTargetable() && !Managers.Turn.GetUnitIsActing() && _isWizardTurn)
        {
            PathPreview.Show(user.gridPosition, movePosition, plannedTarget.PreviewedPosition.AsGridPosition(), true, false, true);
            // The user's preview is put back onto movePosition each time the prediction is drawn.
            user.SetPreviewPosition(movePosition.AsVector3());
        }
    }

    public override void ClearPrediction()
    {
        base.ClearPrediction();
        // Checking the backing field keeps clearing from creating a preview through the lazy
        // getter.
        if (myPathPreview != null)
        {
            PathPreview.Hide();
        }
    }

    /// <summary>
    /// No new plan can be formed while any unit is acting.
    /// </summary>
    protected override bool CanFormNewPlan()
    {
        return base.CanFormNewPlan() && !Managers.Turn.GetUnitIsActing();
    }

    public override bool PlanIsValid()
    {
        // Besides the target staying valid, the stored move tile must still be clear and must
        // still allow the attack, so a unit stepping onto that tile invalidates the plan.
        return TargetIsTargetable() && MovePositionIsClear(movePosition) && CanAttackFromMovePosition(plannedTarget, this.movePosition) && base.PlanIsValid();
    }

    /// <summary>
    /// Resets the user's preview to its real position and forgets the target and the move tile.
    /// </summary>
    public override void CancelPlan()
    {
        base.CancelPlan();
        user.SetPreviewPosition(user.transform.position);
        plannedTarget = null;
        movePosition = null;
        PathPreview.Hide();
    }

    /// <summary>
    /// Returns the preview to the pool when this instance is destroyed, unless CopySceneReferences
    /// already handed it on.
    /// </summary>
    protected void OnDestroy()
    {
        if (myPathPreview != null)
        {
            Dev.PoolIfPossible(myPathPreview);
            myPathPreview = null;
        }
    }

    public override void SaveData(IDataBlockRecorder _writer)
    {
        base.SaveData(_writer);
        _writer.WriteData(AbilityClassName + "MovePosition", movePosition);
    }

    public override void LoadData(DataBlock _data)
    {
        base.LoadData(_data);
        // A missing key loads as null, meaning no move tile.
        movePosition = _data.GetGridPositionValueOrDefault(AbilityClassName + "MovePosition", null);
    }
}
