/*
 * Base class for wizard abilities aimed at exact world points instead of grid cells. Each
 * GridPosition entry point inherited from AbilitySO is sealed here, logs an error and forwards to
 * a Vector3 overload, so subclasses implement only the Vector3 versions. Committing notifies
 * targets, pays the cost and starts the action. The gameplay effect then runs at once, or after
 * animationDelay as counted down in FixedUpdate using preciseActivatePosition. Usage strings carry
 * the point as their third field so a recorded use can be checked and replayed.
 */
using System;
using System.Linq;
using Wizards;
using Wizards.People;
using Wizards.LevelBuilding;
using UnityEngine;
using Wizards.SaveSystem;

public abstract class WizardPreciseAbility : AbilitySO
{
    /// <summary>
    /// Holds the target point between StartCountdownToGameplayEffect and the delayed GameplayEffect
    /// call in FixedUpdate.
    /// </summary>
    protected Vector3? preciseActivatePosition;
    public sealed override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _sourcePosition)
    {
        Dev.LogError("WizardPreciseAbility","Called CanTargetPositionFrom with GridPosition instead of Vector3");
        return CanTargetPositionFrom(_targetPosition.AsVector3(), _sourcePosition);
    }
    public abstract bool CanTargetPositionFrom(Vector3 _targetPosition, GridPosition _sourcePosition);

    public sealed override void CommitAbility(GridPosition _position)
    {
        Dev.LogError("WizardPreciseAbility","Called CommitAbility with GridPosition instead of Vector3");
        CommitAbility(_position.AsVector3());
    }
    public virtual void CommitAbility(Vector3 _position)
    {
        // Targets are notified and the cost is paid before StartAction, because StartAction may
        // run the effect immediately when there is no delay.
        NotifyTargets(_position);
        PayForAbilityUse();
        StartAction(_position);
        // StandardShotFired is sent only for the main ability, only when a solid target sits at
        // the point. WizardAbilityUsed and the ability stats count every wizard use.
        if (isMainAbility && user as Wizard is Wizard asWizard) {
            TargetableObject target = Dev.SolidTargetAtPosition(_position);
            if (target != null) {
                Dev.Log("Sympathy","sending message, passing in",target);
                Managers.Message.SendMessage ("StandardShotFired", target);
            }
        }
        if (user as Wizard is Wizard) {
            Managers.Message.SendMessage("WizardAbilityUsed", this);
            Managers.Level.abilityStats.Increment(this);
        }
    }

    protected virtual void NotifyTargets(Vector3 _position)
    {
        base.NotifyTargets(_position.AsGridPosition());
    }

    public virtual string GetUsageString(Vector3 _targetPosition)
    {
        return string.Format("{0}|{1}|{2}",user.InstanceID,AbilityClassName,DataPair.ConvertValueToString(_targetPosition));
    }

    protected sealed override void StartAction(GridPosition _position)
    {
        Dev.LogError("WizardPreciseAbility","Called StartAction with GridPosition instead of Vector3");
        StartAction(_position.AsVector3());
    }
    protected virtual void StartAction(Vector3 _position)
    {
        if (user as Wizard is Wizard wizard) {
            Managers.Turn.lastWizardToAct = wizard;
        }
        Managers.Turn.lastPersonToAct = user;
        Managers.Turn.UnitIsActingFor(actionDuration);
        // Any use with damage or knockback keeps the health bar of a living person at the point
        // visible for 2 seconds.
        if (damage != 0 || knockback != 0) {
            Person received = Dev.LivingPersonAtPosition(_position);
            if (received != null) {
                received.myHealthUI.forcedOnForSeconds = 2f;
            }
        }
        LogUse(_position.AsGridPosition());
        Managers.Events.SetLastLogEntryFrom(user.gridPosition);
        Managers.Events.SetLastLogEntryTo(_position.AsGridPosition());
        StartCountdownToGameplayEffect(_position);
    }

    protected void StartCountdownToGameplayEffect(Vector3 _position)
    {
        // With a positive delay, the turn waits that long and FixedUpdate fires the effect. With
        // zero or a negative delay, the effect runs within this call.
        if (animationDelay > 0) {
            Managers.Turn.UnitIsActingFor(animationDelay);
            preciseActivatePosition = _position;
            secondsSinceOrderGiven = 0;
        } else {
            GameplayEffect(_position);
        }
    }

    protected sealed override void GameplayEffect(GridPosition _position)
    {
        Dev.LogError("WizardPreciseAbility","Called GameplayEffect with GridPosition instead of Vector3");
        GameplayEffect(_position.AsVector3());
    }
    protected virtual void GameplayEffect(Vector3 _position)
    {
        Dev.Log("BlinkFX","startaction");
        if (onUserPFX != null) {
            Dev.Log("BlinkFX","user pfx not null");
            Dev.InstantiateOrPool(onUserPFX, user.transform.position, user.transform.rotation);
        }
        if (onTargetPFX != null) {
            Dev.InstantiateOrPool(onTargetPFX, _position, user.transform.rotation);
        }
    }

    public override void FixedUpdate()
    {
        // A value of -1 means idle. For example, with animationDelay 0.5 and a fixed step of 0.02
        // s, the effect fires after about 25 steps. The timer then returns to -1, so the effect
        // fires once per use.
        if (secondsSinceOrderGiven >= 0) {
            secondsSinceOrderGiven += Time.fixedDeltaTime;
        }
        if (secondsSinceOrderGiven >= animationDelay && animationDelay > 0) {
            if (preciseActivatePosition == null) {
                Dev.Log("AbilitySO", "Null ActivatePosition:" + this.name);
            }
            GameplayEffect(preciseActivatePosition.Value);
            secondsSinceOrderGiven = -1;
        }
    }

    public sealed override void WizardPreviewUseOnPosition(GridPosition _targetPosition, GridPosition _sourcePosition)
    {
        Dev.LogError("WizardPreciseAbility","Called WizardPreviewUseOnPosition with GridPosition instead of Vector3");
        WizardPreviewUseOnPosition(_targetPosition.AsVector3(), _sourcePosition);
    }
    public virtual void WizardPreviewUseOnPosition(Vector3 _targetPosition, GridPosition _sourcePosition)
    {
        // Nothing is previewed when there is no source position or the point can't be targeted
        // from it.
        if (_sourcePosition != null
        && CanTargetPositionFrom(_targetPosition, _sourcePosition)) {
            Managers.TileSprite.PlaceTileSprite(Wizards.TileSprite.TileSpriteType.Cursor, _targetPosition.AsGridPosition());
            Managers.Cursor.Set(CursorManager.CursorType.action);
            SignalAbilityUsePreview();
            TargetableObject target = Dev.SolidTargetAtPosition(_targetPosition);
            // could be a blocking piece of furniture too!
            if (target != null)
            {
                target.PreviewDamageAndKnockback(damage,knockback,_sourcePosition);
                SignalRetaliationPreviewForAttackOn(target);
            }
        }
    }
    public override string GetUsageString(GridPosition _targetPosition)
    {
        Dev.LogError("WizardPreciseAbility","Called GetUsageString with GridPosition instead of Vector3");
        return GetUsageString(_targetPosition.AsVector3());
    }

    /// <summary>
    /// Expects exactly three '|'-separated fields, as built by GetUsageString. Any other count, or
    /// a third field that fails to parse, returns Dev.nullVector, which callers treat as invalid.
    /// </summary>
    protected Vector3 GetVectorFromUsageString(string _usageString)
    {
        try {
            string[] commands = _usageString.Split('|');
            if (commands.Length == 3) {
                return DataPair.ConvertStringToVector3(commands[2]);
            } else {
                Dev.LogError("AbilityUsageString","Usage string does not contain 3 tokens:",_usageString);
                return Dev.nullVector;
            }
        } catch (Exception) {
            Dev.LogError("AbilityUsageString","Cannot parse ability usage string:",_usageString);
            return Dev.nullVector;
        }
    }

    public override bool UsageStringIsValid(string _usageString)
    {
        Vector3 target = GetVectorFromUsageString(_usageString);
        // Validity is checked from the user's current grid position, not from where the use was
        // recorded.
        return target != Dev.nullVector && CanTargetPositionFrom(target,user.gridPosition);
    }

    public override void CommitFromUsageString(string _usageString)
    {
        Vector3 target = GetVectorFromUsageString(_usageString);
        if (target != Dev.nullVector) {
            // need to set the selected ability from an ai's POV
            user.SelectedAbility = this;
            // SelectedAbility is set before state is restored and the ability committed, so code
            // reached from here sees this ability as selected.
            SaveStateFromUsageString(_usageString);
            CommitAbility(target);
        }
    }

}
