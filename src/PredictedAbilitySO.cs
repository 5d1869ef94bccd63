/*
 * Base for abilities that are planned ahead and shown as predictions before they act.
 * CommitAbility pays the cost, aims through TargetThisPosition and registers the ability as the
 * user's predicted ability. UpdatePlan later cancels a plan that PlanIsValid rejects and, during
 * the wizard turn, re-aims adaptive abilities at FindBestTargetPosition. GameplayEffect marks the
 * ability used, which invalidates the plan for the rest of the turn. The planned target is saved
 * as an instance ID and only resolved to a Person in FinishLoadingData, so LoadData must run
 * first.
 */
using System.Linq;
using UnityEngine;
using Wizards;
using Wizards.People;

public abstract class PredictedAbilitySO : AbilitySO
{
    [Header("Predicted Ability")]
    [Tooltip("This option lets other enemies use our predicted damage when selecting a target, used to prevent enemies overkilling a single wizard when other targets are available.")]
    public bool usePredictedDamageForPlanning;

    [Tooltip("This ability can be baited by False Prophet")]
    public bool canBeBaited = true;

    private Person _plannedTarget;
    /// <summary>
    /// An enemy's reactionTargetOverride, when set, takes precedence over the stored target; the
    /// setter only changes the stored one.
    /// </summary>
    public Person plannedTarget
    {
        get
        {
            if (user != null)
            {
                var enemy = user as Enemy;
                if (enemy != null && enemy.reactionTargetOverride != null)
                    return enemy.reactionTargetOverride;
            }

            return _plannedTarget;
        }

        set { _plannedTarget = value; }
    }

    /// <summary>
    /// Set by GameplayEffect and reset by CommitAbility; while it is set, PlanIsValid and
    /// CanFormNewPlan fail.
    /// </summary>
    protected bool usedThisTurn;
    private int _loadedTargetID;

    public virtual bool ExecutesInPredictedTurn => true;

    public virtual bool canReplanOnPredictedTurn => false;

    public virtual bool automaticPredictedDamage => true;

    /// <summary>
    /// Pays first, then aims through TargetThisPosition, which cancels any old plan in the base. It
    /// then registers on the user and clears usedThisTurn so the new plan counts as unused.
    /// </summary>
    public override void CommitAbility(GridPosition _position)
    {
        Dev.Log("Adaptive", "CommitAbility called");
        Dev.Log("ConeWatchTarget", "CommitAbility called");
        PayForAbilityUse();
        TargetThisPosition(_position);
        Dev.Log("ReplanBreach", user.displayName, "setting predicted ability", displayName, Managers.Turn.state);
        user.predictedAbility = this;
        usedThisTurn = false;

        // Only commits by wizards are counted in the level's ability stats.
        if (user is Wizard)
            Managers.Level.abilityStats.Increment(this);
    }

    public virtual void ShowPrediction(bool _isWizardTurn) { }

    public virtual void ClearPrediction() { }

    public virtual bool IsTargetting(TargetableObject _target)
    {
        // Compares against the property, so an enemy's reaction override counts as the target.
        return _target == plannedTarget;
    }

    /// <summary>
    /// An invalid plan is cancelled first. A new one is formed only when CanFormNewPlan allows it,
    /// and is still skipped if CanTargetPosition rejects the best position.
    /// </summary>
    public virtual void UpdatePlan()
    {
        if (!Managers.Turn.IsWizardTurn()) Dev.Log("UpdatePlan", "Updateplan not in wizard turn", user.displayName, displayName);

        if (!PlanIsValid())
        {
            if (!Managers.Turn.IsWizardTurn()) Dev.Log("UpdatePlan", "CancelPlan not in wizard turn", user.displayName, displayName);
            CancelPlan();
        }

        if (CanFormNewPlan())
        {
            Dev.Log("ChainPlan", "CanFormNewPlan");
            if (!Managers.Turn.IsWizardTurn()) Dev.Log("UpdatePlan", "CanFormNewPlan passed not in wizard turn", user.displayName, displayName);
            TargetBestPosition();
        }
    }

    protected virtual bool CanFormNewPlan()
    {
        // Replanning happens only in the wizard turn, and only for adaptive abilities not yet used
        // this turn.
        return Managers.Turn.IsWizardTurn() && !usedThisTurn && adaptive;
    }

    public override void AssignPredictedDamageToTarget(Person _target)
    {
        if (usePredictedDamageForPlanning)
        {
            // Predicted damage is damage minus the target's armour, never below 0: damage 3
            // against armour 1 assigns 2, and against armour 5 assigns 0.
            int predictedDamage = Mathf.Max(0, damage - _target.currentArmour);
            Managers.DamagePlanner.AssignDamageToPerson(_target, predictedDamage);
        }
    }

    protected void TargetBestPosition()
    {
        if (!Managers.Turn.IsWizardTurn()) Dev.Log("UpdatePlan", "TargetBestPosition called not in wizard turn", user.displayName, displayName);

        GridPosition _targetThisPosition = FindBestTargetPosition(user.gridPosition);
        if (CanTargetPosition(_targetThisPosition))
        {
            TargetThisPosition(_targetThisPosition);
        }
    }

    public virtual void OnPredictedTurn() { }

    public virtual void CancelPlan() { }

    protected virtual bool TargetIsTargetable()
    {
        // The target must exist, be alive, be targetable by AI and be among the user's hostile
        // targets.
        if (plannedTarget != null && plannedTarget.Alive() && plannedTarget.AICanTarget && user.GetHostileTargetsList(true).Contains(plannedTarget))
        {
            return true;
        }
        return false;
    }

    public virtual bool PlanIsValid()
    {
        // Neutralised only blocks abilities that NeutralisedCondition.BlocksAbility reports, while
        // Stunned blocks every ability.
        if (user.conditions.HasCondition("Neutralised") && NeutralisedCondition.BlocksAbility(this))
            return false;

        if (user.conditions.HasCondition("Stunned"))
            return false;

        return !usedThisTurn;
    }

    public virtual void TargetThisPosition(GridPosition _targetPosition)
    {
        CancelPlan();
    }

    protected override void GameplayEffect(GridPosition _position)
    {
        base.GameplayEffect(_position);
        // Marks the plan as spent after the effect, so it stays invalid until the next commit.
        usedThisTurn = true;
    }

    public virtual void OnLevelStart()
    {
        if (user.Alive())
        {
            // A dead user forms no opening plan.
            CommitAbilityAtBestPosition();
        }
    }

    public virtual void ReactToUserBeingMoved()
    {
        CancelPlan();
    }

    public override void LoadData(Wizards.SaveSystem.DataBlock _data)
    {
        base.LoadData(_data);
        usedThisTurn = _data.GetBoolValueOrDefault(AbilityClassName + "UsedThisTurn", usedThisTurn);
        // A missing key gives -1, which FinishLoadingData treats as no target.
        _loadedTargetID = _data.GetIntValueOrDefault(AbilityClassName + "PlannedTarget", -1);
    }

    public override void FinishLoadingData()
    {
        base.FinishLoadingData();

        plannedTarget = null;
        // Only positive IDs are looked up; any other value leaves the target null.
        if (_loadedTargetID > 0)
        {
            plannedTarget = Lists.GetPersonByInstanceID(_loadedTargetID);
        }
    }

    public override void SaveData(Wizards.SaveSystem.IDataBlockRecorder _writer)
    {
        base.SaveData(_writer);
        _writer.WriteData(AbilityClassName + "UsedThisTurn", usedThisTurn);
        // Nothing is written without a target, so loading falls back to -1.
        if (plannedTarget != null)
        {
            _writer.WriteData(AbilityClassName + "PlannedTarget", plannedTarget.InstanceID);
        }
    }
}
