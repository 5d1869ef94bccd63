/*
 * Enemy mortar built on the predicted-throw grenade that needs only a non-null target and no walls
 * or doors in between. UpdatePlan cancels an invalid plan and, when a new one may be formed,
 * either searches for the best position or keeps aiming at its previously planned target's current
 * tile. Whether a target was assigned is saved and loaded so this choice survives a reload.
 */
using UnityEngine;
using Wizards.People;

[CreateAssetMenu(menuName = "Abilities/ChapelMortar")]
public class ChapelMortar : PredictedThrowInstantGrenade
{
    private bool assignedTarget = false;

    /// <summary>
    /// Automatic predicted damage is turned off for this ability.
    /// </summary>
    public override bool automaticPredictedDamage { get { return false; } }

    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        if (_targetPosition == GridPosition.NullGridPosition)
        {
            return false;
        }

        if (!Dev.NoWallsOrDoorsBetween(_fromPosition, _targetPosition))
        {
            return false;
        }
        return true;
    }

    public override void TargetThisPosition(GridPosition _targetPosition)
    {
        base.TargetThisPosition(_targetPosition);
        // True only when the base targeting left a planned target.
        assignedTarget = plannedTarget != null;
    }

    private GridPosition FindBestReplanTargetPosition()
    {
        // Without an assigned target, or while the user is Confused or Rabid, a fresh search runs
        // from the user's tile.
        if (!assignedTarget || user.conditions.HasCondition("Confused") || user.conditions.HasCondition("Rabid"))
        {
            return FindBestTargetPosition(user.gridPosition);
        }
        else
        {
            // A missing planned target or one that is a dog yields no position, so no new plan is
            // made.
            if (plannedTarget == null || plannedTarget.IsDog())
            {
                return GridPosition.NullGridPosition;
            }

            if (CanTargetPositionFrom(plannedTarget.gridPosition, user.gridPosition))
            {
                return plannedTarget.gridPosition;
            }
            else
            {
                return GridPosition.NullGridPosition;
            }
        }
    }

    public override void UpdatePlan()
    {
        // These checks only log; planning proceeds whatever the turn.
        if (!Managers.Turn.IsWizardTurn())
        {
            Dev.Log("UpdatePlan", "Updateplan not in wizard turn", user.displayName,  displayName);
        }

        if (!PlanIsValid())
        {
            if (!Managers.Turn.IsWizardTurn())
            {
                Dev.Log("UpdatePlan", "CancelPlan not in wizard turn", user.displayName, displayName);
            }
            CancelPlan();
        }
        if (CanFormNewPlan())
        {
            GridPosition targetPosition = FindBestReplanTargetPosition();
            if (targetPosition != GridPosition.NullGridPosition)
            {
                TargetThisPosition(targetPosition);
            }
        }
    }

    public override void SaveData(Wizards.SaveSystem.IDataBlockRecorder _writer)
    {
        base.SaveData(_writer);
        // Keyed by class name; loading falls back to false when the key is absent.
        _writer.WriteData(AbilityClassName + "AssignedNonNullTarget", assignedTarget);
    }

    public override void LoadData(Wizards.SaveSystem.DataBlock _data)
    {
        base.LoadData(_data);
        assignedTarget = _data.GetBoolValueOrDefault(AbilityClassName + "AssignedNonNullTarget", false);
    }
}
