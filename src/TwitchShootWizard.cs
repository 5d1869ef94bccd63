using Wizards.SaveSystem;
using UnityEngine;
using Wizards.People;
using Wizards.LevelBuilding;
using Wizards;

/// <summary>
/// AI "plans" this ability by targeting a position.
/// This ability will alert the enemy who saw it of its intent to fire,
/// and give them the freedom to retaliate mid-turn (instead of the end
/// of the wizard's turn)
/// </summary>
[CreateAssetMenu(menuName="Abilities/Twitch Tracking Shot")]
    public class TwitchShootWizard : PredictedAbilitySO, IReactionAbility
    {
        /// <summary>
        /// Each instance subscribes to every wizard ability use, so retaliation can be armed
        /// mid-turn whenever the planned target acts.
        /// </summary>
        public override void OnInstantiateForPerson ()
        {
            Managers.Message.StartListening<AbilitySO>("WizardAbilityUsed",TriggerRetaliation);   
        }
        private void OnDestroy()
        {
            // Unsubscribes on destroy so a destroyed ability is not called back by later
            // "WizardAbilityUsed" messages.
            Managers.Message.StopListening<AbilitySO>("WizardAbilityUsed",TriggerRetaliation);   
        }
        public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
        {
            TargetableObject unitThere = Dev.SolidTargetAtPosition(_targetPosition);
            // A target is required here, and the user can never target itself.
            return unitThere != null && unitThere != user && Dev.ShooterCanHitVictimFrom(user, unitThere, _fromPosition);
        }

        public override void TargetThisPosition (GridPosition _targetPosition)
        {
            // Re-resolves the target only when the position changes, so replanning on the same
            // cell keeps the existing person.
            if (plannedTarget == null || plannedTarget.gridPosition != _targetPosition) {
                // Only living hostiles count; a non-hostile or empty cell leaves plannedTarget
                // null.
                plannedTarget = Dev.LivingPersonAtPosition(_targetPosition, user.GetHostileTargetsList());
            }
        }

        public override GridPosition FindBestTargetPosition(GridPosition _fromPosition) 
        {
            if (targetSelector != null) {
                Person selectedTarget = targetSelector.FindBestTarget(user, this);
                // Null means no target was chosen, and the caller treats that as no plan.
                return selectedTarget == null ? null : selectedTarget.gridPosition;
            } else {
                return null;
            }
        }

        public override void AssignPredictedDamageToTarget (Person _target)
        {
            base.AssignPredictedDamageToTarget (_target);
            if (usePredictedDamageForPlanning)
                Managers.DamagePlanner.AssignPersonTargeted(_target, this);
        }

        /// <summary>
        /// The plan is checked against the target's current position, so a target that has moved or
        /// hidden since planning invalidates the shot.
        /// </summary>
        public override bool PlanIsValid()
        {
            return TargetIsTargetable() 
            && CanTargetPosition(plannedTarget.transform.position.AsGridPosition())
            && base.PlanIsValid();
        }

        public override void CancelPlan()
        {
            base.CancelPlan();
            plannedTarget = null;
        }
        public override void ShowPrediction (bool _isWizardTurn)
        {
            base.ShowPrediction(_isWizardTurn);
            if (TargetIsTargetable()) {
                if (user as Enemy is Enemy asEnemy) {
                    asEnemy.SetLaserSightTarget(plannedTarget);
                }
            }
        }
        
        public override void OnPredictedTurn ()
        {
            base.OnPredictedTurn();
            if (PlanIsValid()) {
                // Fires at where the target stands now, not at the cell it stood on when the plan
                // was made.
                StartAction(plannedTarget.transform.position.AsGridPosition());
            }
        }

        protected override void StartAction(GridPosition _position)
        {
            base.StartAction(_position);
            user.InstantFacePosition(_position);
            TriggerAnimation();
            // Holds the turn for half a second so the shot animation plays before the next unit
            // acts.
            Managers.Turn.UnitIsActingFor(.5f);
        }


        protected override void GameplayEffect(GridPosition _position)
        {
            base.GameplayEffect(_position);

            // 2. The following things happen at half a second or so after STEP B start:
            // b. Shoot FX are spawned using the animation event (around the shooting hand as a center point?)
            PlayUseSound();
            CreateMuzzleFlash();
            // c. A target hit calculation is made to detect a target
            TargetableObject target = Dev.GetFirstUnitHitInDirection(user.gridPosition, _position, user);
            if (target != null)
            {
                target.InstantFacePosition(user.transform.position);
                // The victim is turned to face the shooter first, so knockback and reaction read
                // as coming from the shooter.
                target.TakeDamageAndKnockback(damage, knockback, user.transform.position, user);
                // d. If one of the hit things is a target, impact FX are played
                Managers.Effects.CreateBulletImpactOnPersonFromSource(target, user.transform.position, damage);
                // e. Windows are broken in the shot path leading to the target
                Dev.BreakWindowsBetweenGroundPositions(user.gridPosition,target.gridPosition);
            }
            else
            {
                // e. Windows are broken in the shot path leading to the shooting path
                Dev.BreakWindowsBetweenGroundPositions(user.gridPosition,_position);
            }
        
            if (user.allegiance == Allegiance.Enemies)
            {
                Managers.Message.SendMessage("EnemyFired",user);
            }
        }

        /// <summary>
        /// Only arms the shot; it is fired later through PerformReaction. The shooter must still
        /// have line of fire from where it stands now.
        /// </summary>
        private void TriggerRetaliation(AbilitySO _ability) {
            if (_ability.user == plannedTarget
            && plannedTarget != null
            && plannedTarget.Alive()
            && Dev.ShooterCanHitVictimFrom(user, plannedTarget, user.gridPosition)) {
                pendingRetaliationTarget = plannedTarget;
            }
        }
        public bool NeedToReact()
        {
            return pendingRetaliationTarget != null;
        }

        public void CancelReaction()
        {
            pendingRetaliationTarget = null;
        }

        public void PerformReaction()
        {
            // Every condition is checked again because the user or target may have died, been
            // stunned or moved since the shot was armed.
            if (pendingRetaliationTarget != null
            && user.Alive()
            && user.IsAbleToAct()
            && pendingRetaliationTarget.Alive()
            && PositionIsValidForReactiveShot(pendingRetaliationTarget.gridPosition)) {
                StartAction(pendingRetaliationTarget.gridPosition);
            } 
            // Cleared on every path so the same shot can never fire twice.
            pendingRetaliationTarget = null;
        }


        /// <summary>
        /// sometimes the target changes between firing and retaliating
        /// but sometimes the object in the way is enough for retaliation
        /// I don't want hidden enemies to "betray" themselves by shooting
        /// another enemy, so here we check that the first thing in the line of fire
        /// is a player
        /// </summary>
        public bool PositionIsValidForReactiveShot(GridPosition _position)
        {
            // Falls back to allegiance when the planned cell can no longer be targeted directly,
            // e.g. the target moved away.
            if (CanTargetPosition(_position)) {
                return true;
            }
            // e.g. originally shooting at a player, then target node is null,
            // but shot can hit some other player
            Person currentTarget = Dev.SolidTargetAtPosition(_position) as Person;
            Person firstHitUnitInShotPath = Dev.GetFirstUnitHitInDirection(user.gridPosition, _position, user) as Person;
            // Both must be persons on the same side. For example, a player in the way of a player
            // target still allows the shot, but an enemy in the way blocks it.
            if (firstHitUnitInShotPath != null && currentTarget != null 
            && firstHitUnitInShotPath.allegiance == currentTarget.allegiance) {
                return true;
            }
            return false;
        }
        public override void SaveData(IDataBlockRecorder _writer)
        {
            base.SaveData(_writer);
            if (plannedTarget != null) {
                // Stores only the instance ID because the person is recreated on load; with no
                // target nothing is written.
                _writer.WriteData(AbilityClassName + "plannedTarget",plannedTarget.InstanceID);
            }
        }
        int loadedTargetID;
        Person pendingRetaliationTarget;
        public override void LoadData(DataBlock data)
        {
            base.LoadData(data);
            // Clears the old plan first, and -1 marks no saved target.
            CancelPlan();
            loadedTargetID = data.GetIntValueOrDefault(AbilityClassName + "plannedTarget",-1);
        }
        public override void FinishLoadingData()
        {
            // Runs after all persons are loaded so the ID can be resolved to a person; it stays
            // null if no one matches.
            plannedTarget = Lists.GetPersonByInstanceID(loadedTargetID);
        }
}
