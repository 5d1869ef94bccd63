 /*
  * A ScriptableObject ability that plans one aimed shot at a hostile person, draws aim previews,
  * and fires on the predicted turn. It also works as a reaction ability: damage messages queue
  * attackers in pendingRetaliationTargets, and the caller driving IReactionAbility checks
  * NeedToReact, then calls PerformReaction or CancelReaction. TargetThisPosition sets
  * plannedTarget, Update marks it and shows cover hints, and OnPredictedTurn checks PlanIsValid
  * before StartAction leads to GameplayEffect. FireAsReaction reuses the same StartAction path,
  * flagged by firingAsReaction and timed by reactionTimer. Saving stores only the target's
  * InstanceID, which FinishLoadingData turns back into a Person after LoadData.
  */
 using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Wizards.SaveSystem;
using System;
using Wizards.People;
using Wizards.UI;

[CreateAssetMenu(menuName = "Abilities/Tracking Shot")]
public class PredictedShootWizard : PredictedAbilitySO, ITargetVariableDamage, IReactionAbility
{
    /// <summary>
    /// Holds the saved target ID between LoadData and FinishLoadingData; it is -1 when no target
    /// was written.
    /// </summary>
    protected int loadedTargetID;
    [Header("Predicted Shoot Wizard")]
    public string targetingCondition;
    public bool ignoresCover;
    public GameObject beamObject;

    /// <summary>
    /// Set by the PreviewPersonDamaged handler and cleared again by the next ShowPrediction call,
    /// so each preview message affects one draw.
    /// </summary>
    protected Person previewRetaliationTarget;
    protected Person previewCantSeeVictim;

    /// <summary>
    /// Attackers queued in arrival order with no duplicate check; BestRetaliationTarget takes the
    /// first usable one.
    /// </summary>
    List<Person> pendingRetaliationTargets = new List<Person>();

    protected bool firingAsReaction = false;
    /// <summary>
    /// Started by FireAsReaction; while it runs, ShowPrediction draws nothing.
    /// </summary>
    ManualTimer reactionTimer = new ManualTimer(0.5f);



    public override void OnInstantiateForPerson()
    {
        // These subscriptions must be removed with the same handlers in OnDestroy, or a destroyed
        // asset would keep receiving messages.
        Managers.Message.StartListening<DamageInfo>("PersonDamaged", TriggerRetaliation);
        Managers.Message.StartListening<DamageInfo>("PreviewPersonDamaged", PreviewRetaliation);
        Dev.Log("Selfish","OnInstantiateForPerson");
        Dev.Log("Sympathy","listening for message");
    }

    private void OnDestroy()
    {
        Managers.Message.StopListening<DamageInfo>("PersonDamaged", TriggerRetaliation);
        Managers.Message.StopListening<DamageInfo>("PreviewPersonDamaged", PreviewRetaliation);
    }

    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        // The tile must hold a solid target other than the user; the line-of-fire check then uses
        // ignoresCover.
        TargetableObject target = Dev.SolidTargetAtPosition(_targetPosition);
        if(target != null && target != user)
        {
            Dev.Log("TrackerTarget", "unitthere");
            return Dev.ShooterCanHitVictimFrom(user, target, _fromPosition, ignoresCover);
        }
        else
        {
            Dev.Log("TrackerTarget", "not unitthere");
        }
        return false;
    }

    /// <summary>
    /// Virtual so subclasses can change who counts as a valid target; TargetThisPosition and
    /// TargetIsTargetable both read it.
    /// </summary>
    protected virtual IEnumerable<Person> TargetList()
    {
        return user.GetHostileTargetsList();
    }

    public override void TargetThisPosition(GridPosition _targetPosition)
    {
        Dev.Log("TrackerTarget", "TargetThisPosition");
        // Looks up the person again only when there is no target or the target is no longer on the
        // clicked tile.
        if (plannedTarget == null || plannedTarget.gridPosition != _targetPosition)
        {
            plannedTarget = Dev.LivingPersonAtPosition(_targetPosition, TargetList());
        }
    }

    public override GridPosition FindBestTargetPosition(GridPosition _fromPosition)
    {
        Dev.Log("TrackerTarget", "FindBestTargetPosition");
        // A user with the Retaliation condition picks no proactive target and gets
        // NullGridPosition, the same result as having no targetSelector.
        if(targetSelector != null && 
            !user.conditions.HasCondition("Retaliation"))
        {
            Person bestTarget = targetSelector.FindBestTarget(user, this);
            if (bestTarget == null)
            {
                return GridPosition.NullGridPosition;
            }
            else
            {
                return bestTarget.gridPosition;
            }
        }
        return GridPosition.NullGridPosition;
    }

    public override void Update()
    {
        base.Update();

        if (!string.IsNullOrWhiteSpace(targetingCondition))
        {
            // This runs every frame while the target lives, so AddCondition and the Neutralised
            // check repeat each Update.
            if (plannedTarget != null && plannedTarget.Alive())
            {
                Condition condition = plannedTarget.conditions.AddCondition(targetingCondition);
                if(condition != null)
                {
                    if (condition.displayName == "Neutralised")
                    {
                        if (plannedTarget is Wizard)
                        {
                            Managers.Message.SendMessage("NeutralisedWizard", user);
                        }
                    }
                }
                else
                {
                    Dev.LogError("PredictedShootWizard", "Unable to apply condition with name:", targetingCondition);
                }
            }
        }

        if (plannedTarget != null)
        {
            // Picks the instruction hint depending on whether the target stands in cover from the
            // user's tile.
            if (!Dev.PositionIsInCoverFrom(plannedTarget.gridPosition, user.gridPosition))
            {
                Managers.Instructions.HandleMessage(InstructionManager.targetedWithoutCoverMessage);
            }
            else
            {
                Managers.Instructions.HandleMessage(InstructionManager.targetedOverCoverMessage);
            }
        }
    }

    public override bool PlanIsValid()
    {
        if (TargetIsTargetable() &&
            CanTargetPosition(plannedTarget.transform.position.AsGridPosition()))
        {
            Dev.Log("FailToPredict", "planvalid");
            return base.PlanIsValid();
        }
        return false;
    }

    protected override bool TargetIsTargetable()
    {
        return plannedTarget != null && plannedTarget.Alive() && TargetList().Contains(plannedTarget);
    }

    public override void CancelPlan()
    {
        base.CancelPlan();
        plannedTarget = null;
    }

    public override void ShowPrediction(bool _isWizardTurn)
    {
        if(reactionTimer.IsRunning()) { return; }

        base.ShowPrediction(_isWizardTurn);

        // A preview message takes priority; without one, the first usable queued attacker is shown
        // instead.
        if(previewRetaliationTarget == null)
        {
            previewRetaliationTarget = BestRetaliationTarget();
        }

        if(previewRetaliationTarget != null)
        {
            // If the attacker can be hit, an enemy user gets a laser sight (called with -1);
            // otherwise a sight beam is drawn to the attacker.
            if(Dev.ShooterCanHitVictimFrom(user, previewRetaliationTarget, user.gridPosition))
            {
                Enemy shootingEnemy = user as Enemy;
                if(shootingEnemy != null)
                {
                    shootingEnemy.SetLaserSightTarget(previewRetaliationTarget, -1);
                }
            }
            else
            {
                user.SightBeam.SetFromAndTo(user.gridPosition, previewRetaliationTarget.gridPosition, true, true);
            }
            previewRetaliationTarget = null;
            previewCantSeeVictim = null;
            return;
        }

        // The victim set here was one the user could not see when previewing Retaliation, so a
        // beam is drawn toward it.
        if( previewCantSeeVictim != null)
        {
            user.SightBeam.SetFromAndTo(user.gridPosition, previewCantSeeVictim.gridPosition, true, true);
            previewCantSeeVictim = null;
            return;
        }

        Dev.Log("FailToPredict", "ShowPrediction");
        Enemy enemy = user as Enemy;
        // Normal plan preview: only Enemy users show a laser, and only while the target's tile is
        // still reachable.
        if(enemy != null && plannedTarget != null && CanTargetPosition(plannedTarget.gridPosition))
        {
            enemy.SetLaserSightTarget(plannedTarget);
        }
    }
    public override void OnPredictedTurn()
    {
        base.OnPredictedTurn();
        if (PlanIsValid())
        {
            StartAction(plannedTarget.transform.position.AsGridPosition());
        }
    }

    protected override void StartAction(GridPosition _position)
    {
        base.StartAction(_position);
        // Start Animate
        user.InstantFacePosition(_position);
        TriggerAnimation();
        // Keeps the turn busy for half a second so the animation can play before the turn moves
        // on.
        Managers.Turn.UnitIsActingFor(0.5f);
    }

    /// <summary>
    /// Virtual hook for per-target damage; AffectTarget calls it twice, once for damage and once
    /// for the impact effect.
    /// </summary>
    public virtual int GetDamageForTarget(TargetableObject target)
    {
        return damage;
    }

    protected override void GameplayEffect(GridPosition _position)
    {
        base.GameplayEffect(_position);
        PlayUseSound();
        CreateMuzzleFlash();

        if (beamObject != null)
        {
            Managers.Effects.CreateBeamFromGameObjectToPosition(beamObject, user.myMuzzle, _position.AsVector3() + Dev.bulletOffset);
        }

        // The shot hits the first unit along the line, which may differ from the planned target;
        // windows break only up to whatever was hit.
        TargetableObject target = Dev.GetFirstUnitHitInDirection(user.gridPosition, _position, user);
        if (target != null)
        {
            AffectTarget(target);
            Dev.BreakWindowsBetweenGroundPositions(user.gridPosition, target.gridPosition);
        }
        else
        {
            Dev.BreakWindowsBetweenGroundPositions(user.gridPosition, _position);
        }

        if (user.allegiance == Allegiance.Enemies)
        {
            Managers.Message.SendMessage("EnemyFired", user);
        }

        // After a reaction shot, usedThisTurn is reset so the reaction does not use up the
        // ability's normal use this turn.
        if(firingAsReaction)
        {
            Dev.Log("ZanBossReact", "firingasreaction");
            if(user.classSO.character == CharacterNames.DreamZan)
            {
                Dev.Log("ZanBossReact", "is dreamzan, sending msg BossZanReactionFire for", target);
                Managers.Message.SendMessage("BossZanReactionFire", target);
            }
            usedThisTurn = false;
            firingAsReaction = false;
        }
    }

    void AffectTarget(TargetableObject _target)
    {
        _target.InstantFacePosition(user.transform.position);
        _target.TakeDamageAndKnockback(GetDamageForTarget(_target), knockback, user.transform.position, user, false);
        Managers.Effects.CreateBulletImpactOnPersonFromSource(_target, user.transform.position, GetDamageForTarget(_target));
    }

    /// <summary>
    /// Needs a living attacker that is not a dog, a living user, and a victim on the user's side.
    /// Example: the user is hit while holding SelfishRetaliation, so the attacker is queued and the
    /// method returns. If an ally is hit instead, Retaliation needs no Confused or Rabid condition
    /// and a line to the victim that ignores cover.
    /// </summary>
    protected virtual void TriggerRetaliation(DamageInfo _info)
    {
        Dev.Log("Selfish", "TriggerRetaliation");
        if (_info.attacker != null && _info.attacker.Alive() && !_info.attacker.IsDog()
            && user.Alive() && user.allegiance == _info.victim.allegiance)
        {
            Dev.Log("Selfish", "checks passed", user == _info.victim, user.conditions.HasCondition("SelfishRetaliation"));
            if (user == _info.victim && user.conditions.HasCondition("SelfishRetaliation"))
            {
                Dev.Log("Selfish", "pendingRetaliationTarget set");
                pendingRetaliationTargets.Add(_info.attacker);
                return;
            }
            else if (user.conditions.HasCondition("Retaliation")
                && !user.conditions.HasAnyCondition("Confused", "Rabid")
                && Dev.ShooterCanHitVictimFrom(user, _info.victim, user.gridPosition, true))
            {
                Dev.Log("Selfish", "pendingRetaliationTarget set");
                pendingRetaliationTargets.Add(_info.attacker);
            }
        }
    }

    /// <summary>
    /// Uses the same checks as TriggerRetaliation but stores a single preview target, so a later
    /// message overwrites an earlier one.
    /// </summary>
    protected virtual void PreviewRetaliation(DamageInfo _info)
    {
        Dev.Log("Selfish", "PreviewRetaliation");
        if (_info.attacker != null && _info.attacker.Alive() && !_info.attacker.IsDog()
            && user.Alive() && user.allegiance == _info.victim.allegiance)
        {
            Dev.Log("Selfish", "checks passed", user == _info.victim, user.conditions.HasCondition("SelfishRetaliation"));
            if (user == _info.victim && user.conditions.HasCondition("SelfishRetaliation"))
            {
                Dev.Log("Selfish", "previewing retaliation against", _info.attacker);
                previewRetaliationTarget = _info.attacker;
                return;
            }
            else if (user.conditions.HasCondition("Retaliation")
                && !user.conditions.HasAnyCondition("Confused", "Rabid"))
            {
                if (Dev.ShooterCanHitVictimFrom(user, _info.victim, user.gridPosition, true))
                {
                    Dev.Log("Selfish", "previewing retaliation against", _info.attacker);
                    previewRetaliationTarget = _info.attacker;
                    return;
                }
                else
                {
                    // Records the victim the user cannot see so ShowPrediction can draw a beam
                    // toward it instead of a laser.
                    previewCantSeeVictim = _info.victim;
                }
            }
        }
    }

    public virtual bool NeedToReact()
    {
        return pendingRetaliationTargets.Any(t => t != null);
    }

    public virtual void CancelReaction()
    {
        pendingRetaliationTargets.Clear();
    }

    /// <summary>
    /// Fires at most one shot per call, and clears the queue whether or not a shot was fired.
    /// </summary>
    public virtual void PerformReaction()
    {
        if (user.Alive() && user.IsAbleToAct())
        {
            Person firstValid = BestRetaliationTarget();

            if (firstValid != null)
            {
                FireAsReaction(firstValid.gridPosition);
            }
        }
        pendingRetaliationTargets.Clear();
    }

    /// <summary>
    /// Returns the first queued attacker that is alive and passes PositionIsValidForReactiveShot,
    /// or null when none does.
    /// </summary>
    Person BestRetaliationTarget()
    {
        foreach (Person p in pendingRetaliationTargets)
        {
            if (p != null && p.Alive() && PositionIsValidForReactiveShot(p.gridPosition))
            {
                return p;
            }
        }
        return null;
    }

    /// <summary>
    /// Also accepts a tile that cannot be targeted directly when the first unit hit on the line
    /// shares the victim's allegiance. Example: an attacker behind its ally still counts, because
    /// the shot would hit that ally.
    /// </summary>
    public bool PositionIsValidForReactiveShot(GridPosition _position)
    {
        if (CanTargetPosition(_position))
        {
            return true;
        }

        Person victim = Dev.SolidTargetAtPosition(_position) as Person;
        Person target = Dev.GetFirstUnitHitInDirection(user.gridPosition, _position, user) as Person;
        if (target != null && victim != null && target.allegiance == victim.allegiance)
        {
            return true;
        }

        return false;
    }

    public void FireAsReaction(GridPosition _gridPosition)
    {
        // The flag is set before StartAction so GameplayEffect knows this shot is a reaction.
        firingAsReaction = true;
        reactionTimer.Start();
        StartAction(_gridPosition);
    }


    // Save & Load

    public override void SaveData(IDataBlockRecorder _writer)
    {
        base.SaveData(_writer);

        // The key is written only when a target exists; LoadData falls back to -1 when it is
        // missing.
        if (plannedTarget != null)
        {
            _writer.WriteData(AbilityClassName + "plannedTarget", plannedTarget.InstanceID);
        }
    }

    public override void LoadData(DataBlock data)
    {
        base.LoadData(data);

        // Clears plannedTarget because the people it refers to may not be loaded yet;
        // FinishLoadingData resolves the ID afterwards.
        CancelPlan();
        loadedTargetID = data.GetIntValueOrDefault(AbilityClassName + "plannedTarget", -1);
    }

    public override void FinishLoadingData()
    {
        plannedTarget = Lists.GetPersonByInstanceID(loadedTargetID);
    }

}
