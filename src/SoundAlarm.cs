/*
 * Lets a predicted enemy walk toward an alarm and use it, which sounds the alarm. Each turn,
 * OnPredictedTurn picks a reachable tile closest by nav distance to an alarm and pathfinds there.
 * On arrival, DoSomethingOnArrival starts the action if an alarm stands on that tile, and
 * GameplayEffect uses it. Once the alarm has sounded, Completed makes the ability unavailable and
 * untargetable. A pooled PathPreview shows the planned route.
 */
using UnityEngine;
using System.Linq;
using Wizards.Interactive;
using Wizards.Effects;
using Wizards.People;
using Wizards.SaveSystem;

/// <summary>
/// Sound an alarm, which ends the level in a level-specific way.
/// </summary>
[CreateAssetMenu(menuName = "Abilities/Sound Alarm")]
public class SoundAlarm : PredictedAbilitySO, PrioritizableAbility
{
    public int moveRange = 3;
    /// <summary>
    /// Chosen destination tile, set by TargetThisPosition, cleared by CancelPlan and saved under
    /// AbilityClassName + "MovePosition".
    /// </summary>
    protected GridPosition movePosition = null;

    private PathPreview myPathPreview;
    /// <summary>
    /// Created on first access, parented to the user and lifted by pathPreviewHeight. Stays null
    /// while there is no user.
    /// </summary>
    public PathPreview PathPreview
    {
        get
        {
            if (myPathPreview == null && user != null) //assign the gameObject & script, unless we can get one from pool.
            {
                myPathPreview = Dev.InstantiateOrPool(Managers.Effects.enemyMovePreview, user.transform).GetComponent<PathPreview>();
                myPathPreview.transform.MoveY(pathPreviewHeight);
            }

            return myPathPreview;
        }
    }

    private float pathPreviewHeight = 0.1f;

    /// <summary>
    /// Moves the preview to the new instance and nulls the old one's reference, so the old
    /// instance's OnDestroy does not pool a preview still in use.
    /// </summary>
    public override void CopySceneReferences(AbilitySO _oldAbility)
    {
        base.CopySceneReferences(_oldAbility); 

        var oldAbility = _oldAbility as SoundAlarm;
        if (oldAbility != null)
        { 
            myPathPreview = oldAbility.myPathPreview;
            oldAbility.myPathPreview = null;
        }
        else Dev.LogError("AbilitySO", "Tried to copy SoundAlarm ability, but old ability was NOT SoundAlarm");
    }

    /// <summary>
    /// A smaller distance to an alarm gives a smaller value; a plan that is not valid gives
    /// positive infinity.
    /// </summary>
    public float GetPriority()
    {
        if (PlanIsValid())
            return DistanceToNearestDestination(user.gridPosition);
        return float.PositiveInfinity;
    }

    protected virtual bool Completed()
    {
        return Lists.AlarmSounded();
    }

    public override bool IsAvailable()
    {
        return base.IsAvailable() && !Completed();
    }

    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        if (Completed()) return false;

        // Can be used in place.
        if (_targetPosition == _fromPosition)
        {
            return true;
        }

        // Target position must correspond to a clear ground.
        if (!Dev.PositionIsClearGround(_targetPosition))
        {
            return false;
        }

        // Must not be to far.
        if (Dev.FindNavDistanceFromAndTo(_fromPosition, _targetPosition, true, true) > moveRange)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Closer to an alarm ranks higher: with maxDistanceInALevel 100 and an alarm 3 away, the rank
    /// is 97.
    /// </summary>
    public override int RankSourcePosition(GridPosition _position)
    {
        return Mathf.RoundToInt(Dev.maxDistanceInALevel - DistanceToNearestDestination(_position));
    }

    /// <summary>
    /// An alarm on the exact tile returns at once with distance 0. If none is closer than
    /// maxDistanceInALevel, it returns null with that maximum as the distance.
    /// </summary>
    private Alarm NearestAlarm (GridPosition position, out float distance)
    {   //the alarm at this position if any, otherwise the one nearest by nav distance.
        Alarm bestAlarm = null;
        float bestDistance = Dev.maxDistanceInALevel;
        foreach (var alarm in Lists.Alarms)
        {
            var pos = alarm.transform.position.AsGridPosition();
            if (pos == position)
            {
                distance = 0;
                return alarm;
            }

            var dist = Dev.FindNavDistanceFromAndTo(position, pos, true, true);
            if (dist < bestDistance)
            {
                bestDistance = dist;
                bestAlarm = alarm;
            }
        }
        distance = bestDistance;
        return bestAlarm;
    }

    protected virtual float DistanceToNearestDestination (GridPosition position)
    {
        NearestAlarm(position, out var dist);
        return dist;
    }

    /// <summary>
    /// Among tiles that pass CanTargetPositionFrom, prefers the one nearest an alarm. On an exact
    /// tie it keeps the tile with the shorter walk from _fromPosition. It returns null if no tile
    /// beats maxDistanceInALevel.
    /// </summary>
    public override GridPosition FindBestTargetPosition(GridPosition _fromPosition)
    {
        GridPosition _result = null;
        float closestDistance = Dev.maxDistanceInALevel;
        float closestDistanceTravelled = Dev.maxDistanceInALevel;
        Dev.ForEachTileInRadius(_fromPosition, moveRange, _tileInRange =>
        {
            if (CanTargetPositionFrom(_tileInRange, _fromPosition))
            {
                float distance = DistanceToNearestDestination(_tileInRange);
                if (distance < closestDistance) //have we found a new 'shortest distance'?
                {
                    closestDistance = distance;
                    closestDistanceTravelled = Dev.FindNavDistanceFromAndTo(_fromPosition, _tileInRange, true, true);
                    _result = _tileInRange;
                }
                else if(distance == closestDistance) //if we've found an equal shortest distance, is it more path efficient from our original place?
                {
                    var distOfference = Dev.FindNavDistanceFromAndTo(_fromPosition, _tileInRange, true, true);
                    if(distOfference < closestDistanceTravelled)
                    {
                        closestDistance = distance;
                        closestDistanceTravelled = distOfference;
                        _result = _tileInRange;
                    }
                }
            }
        });
        return _result;
    }

    public override void TargetThisPosition(GridPosition _targetPosition)
    {
        base.TargetThisPosition(_targetPosition);

        movePosition = _targetPosition;
        user.SetPreviewPosition(_targetPosition.AsVector3());
    }

    public override void OnPredictedTurn()
    {
        base.OnPredictedTurn();

        TargetBestPosition();
        if (PlanIsValid())
        {
            user.PathfindToPositionIfPossible(movePosition.AsVector3(), this, true, true);
        }
    }

    /// <summary>
    /// The check here guards StartAction and GameplayEffect, which use the alarm at movePosition
    /// without testing it for null.
    /// </summary>
    public override void DoSomethingOnArrival()
    {
        if (UsableAtPosition(movePosition) != null)
        {
            StartAction(movePosition);
        }
    }

    protected override void StartAction(GridPosition _position)
    {
        base.StartAction(_position);

        // Rotate to face the alarm.

        user.InstantFacePosition(UsableAtPosition(movePosition).LookAtPosition);

        //trigger animation
        TriggerAnimation();
    }

    protected virtual IEnemyUsable UsableAtPosition(GridPosition position) => Lists.Alarms.FirstOrDefault(alarm => position == alarm.transform.position.AsGridPosition());

    protected override void GameplayEffect(GridPosition _position)
    {
        base.GameplayEffect(_position);

        UsableAtPosition(movePosition).Use();

        PlayUseSound();
    }

    public override void ShowPrediction(bool _isWizardTurn)
    {
        base.ShowPrediction(_isWizardTurn);

        // The preview shows only on the wizards' turn while no unit is acting, and it also sends
        // "TargettingAlarm" if an alarm is reachable.
        if (PlanIsValid() && !Managers.Turn.GetUnitIsActing() && _isWizardTurn)
        {
            PathPreview.Show(user.gridPosition, movePosition, movePosition);
            TagNearestAlarm();
        }
    }

    protected virtual void TagNearestAlarm()
    {
        if (NearestAlarm(movePosition, out _) != null) Managers.Message.SendMessage("TargettingAlarm", user);
    }

    public override void ClearPrediction()
    {
        base.ClearPrediction();

        // Tests the field rather than the property so that clearing never creates a new preview.
        if (myPathPreview != null)
        {
            PathPreview.Hide();
        }
    }

    protected override bool CanFormNewPlan()
    {
        return base.CanFormNewPlan() && !Managers.Turn.GetUnitIsActing();
    }

    /// <summary>
    /// The user must stand on walkable ground, and the stored destination must still be targetable
    /// from the user's current tile.
    /// </summary>
    public override bool PlanIsValid()
    {
        return Dev.PositionIsWalkableGround(user.gridPosition) &&
               movePosition != null &&
               CanTargetPositionFrom(movePosition, user.gridPosition);
    }

    public override void CancelPlan()
    {
        base.CancelPlan();

        // Remove pos
        user.SetPreviewPosition(user.transform.position);
        movePosition = null;

        // Reaching the preview through the property creates one here if none exists yet.
        PathPreview.Hide();
    }

    private void OnDestroy()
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
        movePosition = _data.GetGridPositionValueOrDefault(AbilityClassName + "MovePosition");
    }
}
