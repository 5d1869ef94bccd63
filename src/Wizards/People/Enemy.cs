/*
 * Drives an AI-controlled person through its turns: each turn it picks an ability and a move,
 * commits them, and reports whether it still has work that needs animating. Turn-queue entries
 * wrap the enemy so that unpredicted turns call TakeTurn and predicted turns call
 * TakePredictedTurn, and CompareTo fixes the order in which enemies act. ChooseAbility writes
 * SelectedAbility and a target cell. OnMoveActionFinished then commits that ability once the move
 * is done. Art choice, appearance, awareness flags and the selected ability survive save and load,
 * and the selected ability is matched back to an ability instance by class name only in
 * FinishLoadingData.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wizards.AI;
using Wizards.Animation;
using Wizards.SaveSystem;

namespace Wizards.People
{
    /// <summary>
    /// Instances are sortable so the turn system can order enemies by class priority, allegiance,
    /// class and instance id.
    /// </summary>
    public class Enemy : Person, System.IComparable
    {
        #region Data Members
        /// <summary>
        /// A cell to move on to as soon as the current move ends. OnArrive consumes it once and
        /// resets it to NullGridPosition whether or not the move could be made.
        /// </summary>
        public GridPosition moveToPositionOnArrive = GridPosition.NullGridPosition;
        private PersonArtPrefab[] allArtPrefabs;
        private PersonAppearanceRandomiser appearance;
        /// <summary>
        /// Holds the saved ability class name between LoadData and FinishLoadingData, where it is
        /// matched against abilityInstanceList.
        /// </summary>
        private string selectedAbilityName;
        /// <summary>
        /// True while TakeCoverRoutine is waiting to use cover. It stops a second routine from
        /// starting and blocks plan recalculation in CanRecalculatePlan.
        /// </summary>
        private bool takeCoverPending;
        /// <summary>
        /// Lets the enemy act inside a sealed room even if its class cannot normally take turns
        /// there. It is saved and loaded.
        /// </summary>
        public bool hasSeenWizard;
        public bool hasBeenAttacked;
        /// <summary>
        /// When assigned, replaces the whole hostile target list with this one person (see
        /// GetHostileTargetsList).
        /// </summary>
        public Person reactionTargetOverride;

        /// <summary>
        /// Queue entry for a normal enemy turn; returning true from PerformAction means the enemy
        /// has nothing left to animate.
        /// </summary>
        private struct UnpredictedActionQueueEntry : IActionQueueEntry
        {
            private readonly Enemy enemy;

            public UnpredictedActionQueueEntry(Enemy _enemy)
            {
                this.enemy = _enemy;
            }

            public bool PerformAction()
            {
                return enemy.TakeTurn();
            }
        }

        /// <summary>
        /// Queue entry for the predicted-turn phase. It may repair an invalid plan first, then runs
        /// the predicted ability only if it will actually execute.
        /// </summary>
        private struct PredictedActionQueueEntry : IActionQueueEntry
        {
            private readonly Enemy enemy;

            public PredictedActionQueueEntry(Enemy _enemy)
            {
                enemy = _enemy;
            }

            public bool PerformAction()
            {
                // The null checks use Unity's overloaded comparison, so an enemy whose object has
                // been destroyed simply counts as done.
                if (enemy != null && enemy.gameObject != null)
                {
                    // Replanning happens before WillDoSomethingOnPredictedTurn, because that check
                    // needs PlanIsValid to be true.
                    if (enemy.predictedAbility != null && enemy.predictedAbility.canReplanOnPredictedTurn && !enemy.predictedAbility.PlanIsValid())
                    {
                        enemy.predictedAbility.UpdatePlan();
                    }
                    if (enemy.gameObject.activeInHierarchy && enemy.WillDoSomethingOnPredictedTurn())
                    {
                        return enemy.TakePredictedTurn();
                    }
                }
                // A missing, inactive or idle enemy reports completion so the queue moves on.
                return true;
            }
        }
        #endregion
        #region MonoBehaviour
        protected override void Start()
        {
            Dev.Log("EnemyDrop", new object[]
            {
                name,
                "start of start, position is",
                transform.position
            });
            base.Start();
            Dev.Log("EnemyDrop", new object[]
            {
                name,
                "end of start, position is",
                transform.position
            });
        }
        protected override void Awake()
        {
            Dev.Log("EnemyDrop", new object[]
            {
                name,
                "beginning of Awake, position is",
                transform.position
            });
            // Passing true includes inactive children, so every art variant is found even if some
            // start disabled.
            allArtPrefabs = GetComponentsInChildren<PersonArtPrefab>(true);
            // One variant is picked at random and the others are switched off before base.Awake
            // runs. LoadData may later replace the pick with the saved one.
            myArtPrefab = Dev.GetRandomElementFromArray<PersonArtPrefab>(allArtPrefabs);
            HideOtherArtPrefabs();
            appearance = GetComponentInChildren<PersonAppearanceRandomiser>();
            base.Awake();
            // The destination starts at the spawn position, so the enemy is not treated as heading
            // anywhere.
            myDestination = base.transform.position;
            Dev.Log("EnemyDrop", new object[]
            {
                name,
                "end of Awake, position is",
                transform.position
            });
        }
        /// <summary>
        /// Swaps to a different art variant. The animator wrapper is rebuilt only when the new art
        /// has an Animator, otherwise the previous wrapper stays. Appearance is re-read from the
        /// new art and may become null.
        /// </summary>
        private void ChangeArtPrefab(PersonArtPrefab _art)
        {
            if (_art != myArtPrefab)
            {
                myArtPrefab = _art;
                HideOtherArtPrefabs();
                Animator animatorComponent = myArtPrefab.GetComponentInChildren<Animator>();
                if (animatorComponent != null)
                {
                    humanAnimator = new Wizards.Animation.PersonAnimator(animatorComponent);
                }
                appearance = myArtPrefab.GetComponentInChildren<PersonAppearanceRandomiser>();
            }
        }
        private void HideOtherArtPrefabs()
        {
            foreach (PersonArtPrefab artPrefab in this.allArtPrefabs)
            {
                artPrefab.gameObject.SetActive(artPrefab == this.myArtPrefab);
            }
        }
        public override void StartOfTurn()
        {
            base.StartOfTurn();
            // Any plan left from the previous round is cancelled at every turn start.
            this.CancelAttack();
            // Clearing this lets TakeTurn call StandUp again on the first action of the new turn.
            this.turnCompleted = false;
            Dev.Log("WarlockMove", new object[]
            {
                "StartOfTurn actionPointsRemaining",
                this.actionPointsRemaining
            });
        }
        protected override string GetNewName()
        {
            return classSO.GetUnitName();
        }
        public override void StartOfLevelActions()
        {
            base.StartOfLevelActions();
            StartCoroutine(WaitForStartOfGamplay());
            UseTakeCoverIfWeHaveIt();
        }

        /// <summary>
        /// Counts down one second of unscaled time, but only while in game mode and no unit is
        /// acting, and then shows the Big annotation for six seconds. Example: if a unit acts for 3
        /// s in the middle, the annotation appears about 4 s after start.
        /// </summary>
        private System.Collections.IEnumerator WaitForStartOfGamplay()
        {
            float _annotationDuration = 6f;
            float _annotationDelay = 1f;
            while (_annotationDelay > 0)
            {
                if (Mode.Game() && !Managers.Turn.GetUnitIsActing())
                {
                    _annotationDelay -= Time.unscaledDeltaTime;
                }
                yield return null;
            }

            if (conditions.HasCondition("Big"))
            {
                Managers.UI.ShowAnnotationFor(this, "Big: Cannot Defenestrate", Managers.StatusItems["Big"], _annotationDuration, Sentiment.negative, false);
            }
        }

        public void UseTakeCoverIfWeHaveIt()
        {
            Dev.Log("MedicCover", "UseTakeCoverIfWeHaveIt");

            // The pending flag is set inside the routine, so calls made while one routine is
            // waiting do nothing.
            if (!takeCoverPending)
            {
                Dev.Log("MedicCover", "takeCoverPending false");
                StartCoroutine(TakeCoverRoutine());
            }
        }

        protected System.Collections.IEnumerator TakeCoverRoutine()
        {
            // Enemies without a TakeCover ability never set the pending flag, and the routine ends
            // at once.
            var takeCover = abilityInstanceList.Find(ab => ab is TakeCover);
            if (takeCover != null)
            {
                Dev.Log("MedicCover", "coroutine found cover ability");
                // Set before the first yield so CanRecalculatePlan and repeat calls see it
                // immediately.
                takeCoverPending = true;
                yield return null;
                while (Managers.Turn.GetUnitIsActing())
                {
                    yield return null;
                }
                // Cover is only used when the current cell ranks above zero; the flag is cleared
                // either way.
                if (takeCover.RankSourcePosition(gridPosition) > 0)
                {
                    Dev.Log("MedicCover", "takecover can be used");
                    takeCover.CommitAbilityAtBestPosition();
                    Dev.Log("LivAct", "takecover");
                }
                takeCoverPending = false;
            }
        }

        public IActionQueueEntry GetUnpredictedAction()
        {
            return new UnpredictedActionQueueEntry(this);
        }

        public override void GetKilled()
        {
            Dev.Log("LockedDoors", new object[]
            {
                "enemy getkilled"
            });
            // Only boss deaths have side effects here. A boss channelling Mildfire removes
            // Mildfire from every person and destroys every Mildfire tile before the base death
            // logic runs.
            if (this.classSO.isBoss)
            {
                Dev.Log("LockedDoors", new object[]
                {
                    "is boss"
                });
                Managers.Speech.HandleMessage(Wizards.Dialog.Speech.GameSpeechManager.bossKilled);
                if (this.conditions.HasCondition("ChannelingMildfire"))
                {
                    Dev.Log("LockedDoors", new object[]
                    {
                        "ispyro"
                    });
                    foreach (Person person in Lists.People)
                    {
                        person.conditions.ClearCondition("Mildfire");
                    }
                    // The tiles are copied first so the destroy loop does not run over
                    // Lists.MildfireTiles itself.
                    List<MildfireTile> list = new List<MildfireTile>();
                    foreach (MildfireTile mildfireTile in Lists.MildfireTiles)
                    {
                        list.Add(mildfireTile);
                    }
                    foreach (MildfireTile mildfireTile2 in list)
                    {
                        UnityEngine.Object.Destroy(mildfireTile2.gameObject);
                    }
                }
                else
                {
                    Dev.Log("LockedDoors", new object[]
                    {
                        "doesn't have condition"
                    });
                }
            }
            base.GetKilled();
        }

        /// <summary>
        /// Returns true when the enemy has nothing to animate, marking the turn complete. Returns
        /// false after committing an ability or a move. A move goes through moveAbility, and the
        /// chosen ability is then committed in OnMoveActionFinished. When no move is needed,
        /// OnMoveActionFinished is called directly, so the ability still gets committed.
        /// </summary>
        public bool TakeTurn()
        {
            myDestination = transform.position;
            GridPosition _mapPositionToMoveTo;
            bool unitNeedsToAnimate = false;
            if (this.CanTakeTurn())
            {
                if (!turnCompleted)
                {
                    StandUp();
                }
                bool _canMove = moveAbility.IsAvailable();
                // ChooseAbility sets SelectedAbility and the cell to use it from. If nothing
                // qualifies, a plain best move is looked up instead.
                ChooseAbility(_canMove, out _mapPositionToMoveTo);
                if (SelectedAbility == null && _canMove)
                {
                    _mapPositionToMoveTo = classSO.moveSelector.FindBestMoveOption(this, null);
                }
                // Staying put, being unable to move, or having no target all skip the move and go
                // straight to using the selected ability.
                if (_mapPositionToMoveTo == GridPosition.NullGridPosition || !_canMove || _mapPositionToMoveTo == this.gridPosition)
                {
                    this.OnMoveActionFinished();
                }
                else
                {
                    this.moveAbility.CommitAbility(_mapPositionToMoveTo);
                }
                // Recomputed from the same conditions as the branch above: an ability was
                // selected, or a real move to another cell was committed.
                unitNeedsToAnimate = (this.SelectedAbility != null || (_canMove && _mapPositionToMoveTo != GridPosition.NullGridPosition && _mapPositionToMoveTo != this.gridPosition));
            }
            if (!unitNeedsToAnimate)
            {
                this.turnCompleted = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Previews the cell TakeTurn would move to, without committing anything. It still
        /// overwrites SelectedAbility through ChooseAbility. The current cell is reported as
        /// NullGridPosition, meaning no move.
        /// </summary>
        public GridPosition GetDesiredMovePosition()
        {
            GridPosition result = GridPosition.NullGridPosition;
            if (moveAbility.IsAvailable())
            {
                ChooseAbility(true, out result);
                if (SelectedAbility == null)
                {
                    result = classSO.moveSelector.FindBestMoveOption(this, null);
                }
                if (result != GridPosition.NullGridPosition && result == this.gridPosition)
                {
                    result = GridPosition.NullGridPosition;
                }
            }
            return result;
        }
        public override void OnArrive()
        {
            base.OnArrive();
            if (moveToPositionOnArrive != GridPosition.NullGridPosition)
            {
                if (moveAbility.IsAvailable())
                {
                    moveAbility.CommitAbility(moveToPositionOnArrive);
                }
                moveToPositionOnArrive = GridPosition.NullGridPosition;
            }
        }

        /// <summary>
        /// Runs after a move, or in its place, to commit the selected ability from where the enemy
        /// now stands.
        /// </summary>
        public override void OnMoveActionFinished()
        {
            base.OnMoveActionFinished();
            Dev.Log("FirstStrike", "onmoveaction finished, selected ability", this.SelectedAbility);
            if (this.SelectedAbility != null && this.SelectedAbility.IsAvailable())
            {
                Dev.Log("FirstStrike", "onmoveaction finished, selected ability isavail?", this.SelectedAbility.IsAvailable());
                Dev.Log("Adaptive", "onmoveaction finished checks passed");
                // If the commit reports false, limited-use abilities have their uses zeroed. Other
                // abilities have their action point cost taken, so the enemy cannot keep choosing
                // the same unusable ability on every pass.
                if (!this.SelectedAbility.CommitAbilityAtBestPosition())
                {
                    Dev.Log("FirstStrike", "committed");
                    if (this.SelectedAbility.maxUses > 0)
                    {
                        this.SelectedAbility.UsesRemaining = 0;
                        return;
                    }
                    Dev.LogWarning(new object[]
                    {
                        "UnpredictedEnemyTurn",
                        base.name,
                        "selected ability",
                        this.SelectedAbility.AbilityClassName,
                        "but could not use it, reducing actionPointsRemaining to prevent infinite loop."
                    });
                    this.actionPointsRemaining -= this.SelectedAbility.actionPointCost;
                }
            }
        }

        public IActionQueueEntry GetPredictedAction()
        {
            return new PredictedActionQueueEntry(this);
        }
        
        /// <summary>
        /// Returns false only when a repeatable predicted ability says it can activate again, so
        /// the queue will run it once more.
        /// </summary>
        public bool TakePredictedTurn()
        {
            bool _turnComplete = true;
            if (CanTakeTurn() && predictedAbility != null)
            {
                predictedAbility.OnPredictedTurn();
                IRepeatablePredictedAbility repeatablePredictedAbility = predictedAbility as IRepeatablePredictedAbility;
                if (repeatablePredictedAbility != null && repeatablePredictedAbility.CanActivateAgain())
                {
                    _turnComplete = false;
                }
            }
            return _turnComplete;
        }
        protected override void Update()
        {
            Dev.Log("EnemyDrop", new object[]
            {
                name,
                "start of update, position is",
                transform.position
            });
            // The sight is switched off before base.Update, so it only shows if something
            // re-enables it during this frame.
            if (this.myLaserSight != null)
            {
                this.myLaserSight.enabled = false;
            }
            base.Update();
            if (this.myLaserSight != null)
            {
                // It stays on only when the enemy is not moving and is either idling, or is in
                // cover and its class acts from cover.
                if (IsMoving || (!this.myAnimator.isIdling && (!this.myAnimator.InInCover || !this.classSO.actFromCover)))
                {
                    this.myLaserSight.enabled = false;
                }
                // Fidget animations play only while no laser sight is shown.
                this.myAnimator.FidgetsEnabled = !this.myLaserSight.enabled;
            }
            Dev.Log("EnemyDrop", new object[]
            {
                name,
                "end of update, position is",
                transform.position
            });
        }

        #endregion
        #region Turns, actions and abilities
        /// <summary>
        /// Uses the first PredictedAbilitySO in list order only. If there is none, predictedAbility
        /// keeps its previous value.
        /// </summary>
        public void PlanPredictedAbilityIfPossible()
        {
            foreach (AbilitySO ability in this.abilityInstanceList)
            {
                if (ability is PredictedAbilitySO)
                {
                    this.predictedAbility = (PredictedAbilitySO)ability;
                    this.predictedAbility.OnLevelStart();
                    return;
                }
            }
        }

        protected override bool CanRecalculatePlan()
        {
            // Like CanTakeTurn, with one more rule: no recalculation while a take-cover attempt is
            // pending.
            return base.CanRecalculatePlan() && !takeCoverPending && (classSO.takeTurnInSealedRoom || !Managers.Rooms.PositionIsInSealedRoom(this.transform.position) || this.hasSeenWizard);
        }

        public override bool CanTakeTurn()
        {
            // In a sealed room the enemy acts only if its class allows it or it has already seen a
            // wizard.
            return base.CanTakeTurn() && (classSO.takeTurnInSealedRoom || !Managers.Rooms.PositionIsInSealedRoom(this.transform.position) || this.hasSeenWizard);
        }

        public bool WillDoSomethingOnPredictedTurn()
        {
            if (CanTakeTurn() && predictedAbility != null && predictedAbility.PlanIsValid() && predictedAbility.ExecutesInPredictedTurn)
            {
                return true;
            }
            return false;
        }

        public override void EnterGameplayMidTurn()
        {
            base.EnterGameplayMidTurn();
            this.PlanPredictedAbilityIfPossible();
        }
        /// <summary>
        /// Picks the first ability in list order whose autoselectPriority is zero or more and that
        /// is available. When movement is allowed, it must be usable from its best move cell,
        /// otherwise from the current cell. Negative priorities are never auto-selected, and list
        /// order, not the priority value, decides among the others.
        /// </summary>
        private void ChooseAbility(bool _canMove, out GridPosition _positionToMoveTo)
        {
            this.SelectedAbility = null;
            _positionToMoveTo = GridPosition.NullGridPosition;
            foreach (AbilitySO ability in this.abilityInstanceList)
            {
                if (ability.autoselectPriority >= 0)
                {
                    if (_canMove)
                    {
                        Dev.Log("Unmoving", new object[]
                        {
                            "ChooseAbility calling FindBestMoveOption"
                        });
                        GridPosition gridPosition = classSO.moveSelector.FindBestMoveOption(this, ability);
                        if (!ability.IsAvailable() || !ability.CanBeUsedFrom(gridPosition))
                        {
                            continue;
                        }
                        this.SelectedAbility = ability;
                        _positionToMoveTo = gridPosition;
                        break;
                    }
                    else
                    {
                        if (ability.IsAvailable() && ability.CanBeUsedFrom(this.gridPosition))
                        {
                            this.SelectedAbility = ability;
                            break;
                        }
                    }
                }
            }
        }
        #endregion
        #region Line of sight
        public void SetLaserSightTarget(Person _target, int _laserSightIndex = -1)
        {
            SetLaserSightTarget(_target.transform.position, true, _laserSightIndex);
        }
        public void SetLaserSightTarget(Vector3 _targetPosition)
        {
            SetLaserSightTarget(_targetPosition, false);
        }
        /// <summary>
        /// Points the laser sight at a position and trims it at the first unit in that direction.
        /// With overshoot, used for person targets, the first unit hit always sets the length.
        /// Without it, trimming happens only when that unit is nearer than the target. Example: a
        /// target 10 away with a unit 4 away gives a line about 4 long in the target's direction.
        /// </summary>
        private void SetLaserSightTarget(Vector3 _targetPosition, bool _canOvershoot, int _laserSightIndex = -1)
        {
            bool lineOfSightFound = false;
            if (IsAliveAndStanding())
            {
                if(!IsMoving)
                {
                    InstantFacePosition(_targetPosition);
                }
                this.laserSightIndex = _laserSightIndex;
                if (this.myLaserSight != null)
                {
                    this.myLaserSight.MatchColoursToAllegiance(allegiance);
                    Vector3 _endPosition = _targetPosition + Dev.bulletOffset;
                    float _desiredRange = Dev.GroundDistance(this.transform.position, _targetPosition);
                    TargetableObject firstUnitHitInDirection = Dev.GetFirstUnitHitInDirection(this.gridPosition, _targetPosition.AsGridPosition(), this, false);
                    if (firstUnitHitInDirection != null && (_canOvershoot || _desiredRange > Dev.GroundDistance(this.transform.position, firstUnitHitInDirection.transform.position)))
                    {
                        Vector3 vector = _endPosition - myLaserSight.transform.position;
                        Vector3 vector2 = firstUnitHitInDirection.transform.position + Dev.bulletOffset - myLaserSight.transform.position;
                        // The end point keeps its direction toward the target but takes the
                        // distance to the blocking unit.
                        vector = vector.normalized * vector2.magnitude;
                        _endPosition = myLaserSight.transform.position + vector;
                    }
                    this.myLaserSight.enabled = true;
                    lineOfSightFound = true;
                    this.myLaserSight.line.SetPosition(0, this.myLaserSight.transform.position);
                    this.myLaserSight.line.SetPosition(1, _endPosition);
                }
            }
            // A dead or downed enemy, or one with no sight, always ends with the sight disabled.
            if (!lineOfSightFound && this.myLaserSight != null)
            {
                this.myLaserSight.enabled = false;
            }
        }
        #endregion
        #region Personal Space
        public override IEnumerable<Person> GetHostileTargetsList(bool _excludeNonAITargets)
        {
            // The cast to object tests whether an override was assigned at all. The plain
            // comparison uses Unity's null test, so an override whose object was destroyed yields
            // no targets rather than the normal list.
            if ((object)reactionTargetOverride != null)
            {
                if (reactionTargetOverride == null)
                {
                    return Enumerable.Empty<Person>();
                }
                return reactionTargetOverride.AsEnumerable();
            }

            List<Person> list = new List<Person>();
            IEnumerable<Person> livingPeopleHostileToAllegiance = Lists.LivingPeopleHostileToAllegiance(allegiance);
            // Confused or Rabid enemies treat every living targetable person as hostile, whatever
            // their allegiance.
            if(conditions.HasCondition("Confused") || conditions.HasCondition("Rabid"))
            {
                livingPeopleHostileToAllegiance = Lists.People.Where(p => p.Alive() && p.AICanTarget);
            }    
            foreach (Person person in livingPeopleHostileToAllegiance)
            {
                // Only people seen by the AI count, never the enemy itself. Non-targetable people
                // are included only when _excludeNonAITargets is false.
                if (person.SeenByAI && person != this && (person.AICanTarget || !_excludeNonAITargets))
                {
                    list.Add(person);
                }
            }
            return list;
        }
        public override IEnumerable<Person> GetFriendlyTargetsList(bool _includeSelf = true)
        {
            // Confused or Rabid enemies have no allies at all.
            if(conditions.HasCondition("Confused") || conditions.HasCondition("Rabid"))
            {
                return Enumerable.Empty<Person>();
            }
            var result = Lists.People.Where(p => p.Alive() && p.allegiance == this.allegiance);
            if(_includeSelf)
            {
                return result;
            }
            return result.Except(this);
        }
        #endregion
        #region IComparable interface
        /// <summary>
        /// Orders enemies for turns. During the unpredicted enemy turn, a Warlock on the Wizards
        /// side always goes last. Otherwise higher enemyTurnPriority comes first, then allegiance
        /// order, then class name. Within one class and the same prioritizable main ability, the
        /// lower ability priority comes first, and InstanceID breaks any remaining ties. Example:
        /// priorities 3 and 1 give -(3.CompareTo(1)) = -1, so the 3 sorts first.
        /// </summary>
        public int CompareTo(object obj)
        {
            Enemy enemy = obj as Enemy;
            if (enemy == null)
            {
                return Dev.comesBefore;
            }
            // Ids are assigned on demand, so a comparison may change both objects' InstanceID from
            // -1.
            if (this.InstanceID == -1)
            {
                this.AssignInstanceID();
            }
            if (enemy.InstanceID == -1)
            {
                enemy.AssignInstanceID();
            }
            if (Managers.Turn.state == TurnManager.States.unpredictedEnemyTurn)
            {
                if (this.classSO.character == CharacterNames.Warlock && this.allegiance == Allegiance.Wizards)
                {
                    return Dev.comesAfter;
                }
                if (enemy.classSO.character == CharacterNames.Warlock && enemy.allegiance == Allegiance.Wizards)
                {
                    return Dev.comesBefore;
                }
            }
            if (this.classSO.enemyTurnPriority == enemy.classSO.enemyTurnPriority)
            {
                if (this.allegiance == enemy.allegiance)
                {
                    if (this.classSO == enemy.classSO)
                    {
                        PrioritizableAbility prioritizableAbility = this.GetMainAbility() as PrioritizableAbility;
                        PrioritizableAbility prioritizableAbility2 = enemy.GetMainAbility() as PrioritizableAbility;
                        if (prioritizableAbility != null && prioritizableAbility2 != null && prioritizableAbility.AbilityClassName == prioritizableAbility2.AbilityClassName)
                        {
                            float priority = prioritizableAbility.GetPriority();
                            float priority2 = prioritizableAbility2.GetPriority();
                            if (priority != priority2)
                            {
                                return prioritizableAbility.GetPriority().CompareTo(prioritizableAbility2.GetPriority());
                            }
                        }
                        return this.InstanceID.CompareTo(enemy.InstanceID);
                    }
                    return this.classSO.className.CompareTo(enemy.classSO.className);
                }
                else
                {
                    return this.allegiance.IsBefore(enemy.allegiance);
                }
            }
            else
            {
                return -this.classSO.enemyTurnPriority.CompareTo(enemy.classSO.enemyTurnPriority);
            }
        }
        #endregion
        #region Public functions
        public override void ReactToBeingMoved()
        {
            base.ReactToBeingMoved();
            if (predictedAbility != null)
            {
                predictedAbility.ReactToUserBeingMoved();
            }
        }
        public override void CancelAttack()
        {
            Dev.Log("NoSwapRetarget", new object[]
            {
                "CancelAttack"
            });
            if (this.predictedAbility != null)
            {
                this.predictedAbility.CancelPlan();
            }
        }
        /// <summary>
        /// An enemy counts as handled once it is dead or has joined the Wizards.
        /// </summary>
        public virtual bool DealtWith()
        {
            return !this.Alive() || this.allegiance == Allegiance.Wizards;
        }
        public override void TakeDamage(int _damage, Vector3 _sourcePosition, Person _damageDealer, bool _ignoreArmour = false)
        {
            // The flag is set only for damage that has a dealer. From then on, each hit with a
            // dealer also recalculates sealed rooms once the enemy has seen a wizard.
            if (!this.hasBeenAttacked && _damageDealer != null)
            {
                this.hasBeenAttacked = true;
            }
            if (this.hasBeenAttacked && this.hasSeenWizard && _damageDealer != null)
            {
                Managers.Rooms.RecalculateSealedRooms();
            }
            base.TakeDamage(_damage, _sourcePosition, _damageDealer, _ignoreArmour);
        }

        public override void SaveData(IDataBlockRecorder writer)
        {
            base.SaveData(writer);
            // In the level editor only the base Person data is written.
            if (!Managers.Save.inLevelEditor)
            {
                writer.WriteComment("Enemy");
                writer.WriteData("displayName", this.displayName);
                writer.WriteData("hasSeenWizard", this.hasSeenWizard);
                writer.WriteData("hasBeenAttacked", this.hasBeenAttacked);
                if (SelectedAbility != null)
                {
                    writer.WriteData("selectedAbilityName", SelectedAbility.AbilityClassName);
                }
                // The art name is stored only when there is more than one variant to choose from.
                if (this.allArtPrefabs.Length > 1)
                {
                    writer.WriteData("artPrefabName", this.myArtPrefab.name);
                }
                if (this.appearance != null)
                {
                    this.appearance.SaveData(writer);
                }
            }
        }
        public override void LoadData(DataBlock data)
        {
            base.LoadData(data);
            this.displayName = data.GetValueOrDefault("displayName", this.GetNewName());
            this.hasSeenWizard = data.GetBoolValueOrDefault("hasSeenWizard", false);
            this.hasBeenAttacked = data.GetBoolValueOrDefault("hasBeenAttacked", false);
            this.selectedAbilityName = data.GetValueOrDefault("selectedAbilityName", "");
            // If no variant matches the saved name, or none was saved, the random pick from Awake
            // stays.
            string _artPrefabName = data.GetValueOrDefault("artPrefabName", null);
            PersonArtPrefab personArtPrefab = this.allArtPrefabs.FirstOrDefault((PersonArtPrefab a) => a.name == _artPrefabName);
            if (personArtPrefab != null)
            {
                ChangeArtPrefab(personArtPrefab);
            }
            // Appearance is loaded after any art change, so the data goes to the appearance of the
            // chosen variant.
            if (this.appearance != null)
            {
                this.appearance.LoadData(data);
            }
        }
        
        public override void FinishLoadingData()
        {
            base.FinishLoadingData();
            if (this.appearance != null)
            {
                this.appearance.ApplyLoadedData();
            }
            // The saved name is matched against ability class names here. With no match,
            // SelectedAbility stays null.
            this.SelectedAbility = null;
            foreach (AbilitySO ability in this.abilityInstanceList)
            {
                if (ability.AbilityClassName == this.selectedAbilityName)
                {
                    this.SelectedAbility = ability;
                    break;
                }
            }
            this.myHealthUI.UpdateName();
        }
        #endregion
    }
}
