/*
 * Gives grid-based world objects health, armour and stability, and lets them take damage, heal and
 * be knocked back tile by tile. TakeKnockback turns a push into a destination tile. While
 * knockedBack is set and the object is over ground, FixedUpdate calls TravelDueToKnockback each
 * physics step. That method moves toward nextKnockbackSquare and, on reaching it, asks the static
 * CalculateNextKnockbackTile whether the push goes on, what blocked it, or whether the object
 * falls. PredictKnockback runs the same tile loop without moving anything, for previews.
 * StopKnockbackAndTakeDamage turns the squares still left into damage and clears the state through
 * KnockbackEnds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Wizards.Controls;
using Wizards.People;
using Wizards.UI;
using Wizards.LevelBuilding;
using Object = UnityEngine.Object;

namespace Wizards.Interactive
{
    /// <summary>
    /// The base class for any World object that can be actived by the material field / plant and the wizards.
    /// </summary>
    public abstract class ActiveObject : SaveableGameplayObject, SaveSystem.ISaveableComponent
    {
        /// <summary>
        /// Outcome of one tile step as worked out by CalculateNextKnockbackTile.
        /// TravelDueToKnockback acts on it for the real movement, and PredictKnockback chains it
        /// for previews.
        /// </summary>
        public struct KnockbackResult
        {
            /// <summary>
            /// True when the object may move into nextKnockbackSquare. False when the push stops at
            /// the current tile, either because something blocked it or because the object falls
            /// off the level.
            /// </summary>
            public bool continueKnockback;
            /// <summary>
            /// The destination we want to reach.
            /// </summary>
            public GridPosition destination;
            /// <summary>
            /// The next tile to move to.
            /// </summary>
            public GridPosition nextKnockbackSquare;
            /// <summary>
            /// Larger of the x and z gaps from the current tile to the destination, measured before
            /// this step. From (0,0) to (3,-1) it is 3.
            /// </summary>
            public int knockbackLeftToGo;
            /// <summary>
            /// The blocker, if any: a Window, DangerWall, DeathsDoorObject, ActiveObject, a
            /// RiotBlock collider, or the fallOffLevel marker. It stays null when nothing blocked
            /// the step.
            /// </summary>
            public Object objectHit;
            /// <summary>
            /// Doors and windows lying between the two tiles that the object passes through;
            /// TravelDueToKnockback breaks them once the move continues. CalculateNextKnockbackTile
            /// always fills in a list here, but a result built directly with new leaves it null.
            /// </summary>
            public List<Object> otherObjectsHit;

            /// <summary>
            /// Compares by identity, so the check depends only on whether objectHit is the shared
            /// marker instance and not on Unity's overloaded equality.
            /// </summary>
            public bool FallOffLevel => object.ReferenceEquals(objectHit, fallOffLevel);

            public override string ToString()
            {
                // The null guard keeps logging from failing when the step hit nothing.
                return string.Format("continue: {0} dest: {1} next: {2} leftToGo: {3} hit: {4}", continueKnockback, destination, nextKnockbackSquare, knockbackLeftToGo, objectHit == null ? "<null>" : objectHit.name);
            }
        }

        /// <summary>
        /// A single marker instance stored in objectHit to mean "nothing to land on beyond this
        /// tile". It is never placed in the scene and is only ever compared by reference.
        /// </summary>
        private static Object fallOffLevel = new Object();

        /// <summary>
        /// Only exists so that it can be set to zero.
        /// </summary>
        [NonSerialized]
        public string objectString = "";
        /// <summary>
        /// Not serialized. SetStartingData fills it from prefabHealth and LoadData restores it, so
        /// its initial value of 1 only lasts until one of those runs.
        /// </summary>
        [NonSerialized]
        public int maxHealth = 1;
        /// <summary>
        /// Alive reads any value above zero as alive. ChangeHealth can push it above maxHealth,
        /// while Heal never does.
        /// </summary>
        public int currentHealth = 1;
        /// <summary>
        /// Copied into maxHealth at the start of each level.
        /// </summary>
        public int prefabHealth;
        /// <summary>
        /// The value currentArmour is reset to in Awake and SetStartingData.
        /// </summary>
        public abstract int InitialArmour { get; }
        /// <summary>
        /// Subtracted from every hit that does not ignore armour. It is not used up by blocking.
        /// </summary>
        public int currentArmour = 0;
        public string displayName = "Unset";
        /// <summary>
        /// Squares of knockback the object resists. A negative value adds squares instead, in
        /// TakeKnockback, and is subtracted directly in PredictKnockback.
        /// </summary>
        public abstract int stability { get; }
        /// <summary>
        /// Added to the remaining knockback damage of anything knocked into this object, in
        /// StopKnockbackAndTakeDamage.
        /// </summary>
        public virtual int extraImpactDamage => 0;
        /// <summary>
        /// Downward speed built up by gravity while not over ground; it resets to zero as soon as
        /// ground is under the object again.
        /// </summary>
        protected float fallSpeed = 0;
        /// <summary>
        /// Peak travel speed in units per second. TravelDueToKnockback eases it down to a fifth of
        /// this near the destination.
        /// </summary>
        protected float knockbackSpeed = 30;
        protected float currentKnockbackSpeed;
        /// <summary>
        /// Last horizontal knockback velocity. It keeps carrying the object sideways while it
        /// falls, and it is reversed on landing to give a bounce.
        /// </summary>
        protected Vector3 currentKnockbackVelocity = Vector3.zero;
        /// <summary>
        /// Set by TakeKnockback and cleared only by KnockbackEnds.
        /// </summary>
        public bool knockedBack { get; protected set;  }
        /// <summary>
        /// Final target tile of the current push. CalculateNextKnockbackTile can shorten it to a
        /// corner tile when a diagonal move is blocked.
        /// </summary>
        protected GridPosition knockbackDestination;
        /// <summary>
        /// Adjacent tile the object is currently moving toward. TakeKnockback sets it to the
        /// current tile, so the first travel step reaches it at once and computes a real next tile.
        /// </summary>
        protected GridPosition nextKnockbackSquare;
        /// <summary>
        /// Position at the start of a fresh knockback. A push merged into an ongoing one keeps the
        /// earlier value, so KnockbackMovedUs measures the whole displacement.
        /// </summary>
        protected Vector3 knockedBackFrom;
        protected int pendingKnockbackX = 0;
        protected int pendingKnockbackZ = 0;
        /// <summary>
        /// Outside switch for turning during knockback. TravelDueToKnockback copies it into the
        /// state flag at the end of each step, and KnockbackEnds sets it back to true.
        /// </summary>
        public bool canBeTurnedByKnockbackSignal = true;
        /// <summary>
        /// When false, the movement of the current step does not rotate the object. It is dropped
        /// for a single step when the object collides with someone diagonally.
        /// </summary>
        private bool canBeTurnedByKnockbackState = true;
        /// <summary>
        /// Null while not knocked back. Otherwise it is the single eight-way grid step from the
        /// current position toward knockbackDestination; the head-on test in TravelDueToKnockback
        /// compares this for two objects.
        /// </summary>
        protected GridPosition knockbackDirection
        {
            get
            {
                if (!knockedBack) { return null; }
                return Dev.RoundToEightDirections(knockbackDestination.AsVector3() - transform.position).AsGridPosition();
            }
        }
        protected AudioSource myAudioSource;
        public ClickPriorityManager clickable;
        public virtual ClickPriority clickPriority => ClickPriority.generalSelectPriority;
        public AnnotationPanel myAnnotations { get; private set; }
        public virtual Vector3 ActionButtonPosition => transform.position;
        /// <summary>
        /// Start and end of the eased rotation that AnimateRotation plays over the 0.15-second
        /// rotationTimer.
        /// </summary>
        protected Quaternion fromRotation;
        protected Quaternion desiredRotation;
        protected ManualTimer rotationTimer = new ManualTimer(0.15f);

        //Set this number to not zero if you want to move after we finish knocking back.
        public int justMovedCountdown = 0;
        /// <summary>
        /// Reports movement either while a knockback has carried the object more than 0.2 units
        /// from its start, or while the post-move countdown is running.
        /// </summary>
        public virtual bool IsMoving
        {
            get { return (knockedBack && KnockbackMovedUs()) || justMovedCountdown > 0; }
        }

        /// <summary>
        /// Cached once in Awake so the per-step knockback code can skip repeated type tests before
        /// casting this to Person.
        /// </summary>
        private bool isPerson;

        #region Setup
        /// <summary>
        /// base.Awake runs first. maxHealth still holds its initial 1 here, so currentHealth
        /// becomes 1 until SetStartingData copies in prefabHealth.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            knockedBack = false;
            SetHealthToMax();
            SetArmourToInitialValue();
            myAudioSource = GetComponent<AudioSource>();
            myAnnotations = Managers.UI.CreateAnnotationPanel(this);
            isPerson = this is Person;
        }

        protected void SetHealthToMax()
        {
            Dev.Log("PlantHealth", gameObject.name, "about to set current to max", "currentHealth", currentHealth, "maxHealth", maxHealth);
            currentHealth = maxHealth;
        }

        protected void RaiseHealthToHalf()
        {
            // Only raises health, never lowers it. With maxHealth 5 the floor is 2, so a health of
            // 1 becomes 2 and a health of 4 stays 4.
            currentHealth = Mathf.Max(currentHealth, Mathf.FloorToInt(maxHealth / 2f));
        }

        protected void SetArmourToInitialValue()
        {
            currentArmour = InitialArmour;
        }
        #endregion

        #region Knockback
        /// <summary>
        /// Returns 0 when not knocked back, so StopKnockbackAndTakeDamage then deals no damage and
        /// only recovers.
        /// </summary>
        protected int GetKnockbackLeftToGo()
        {
            if (knockedBack)
            {
                return GetKnockbackLeftToGo(gridPosition, knockbackDestination);
            }
            return 0;
        }

        /// <summary>
        /// A diagonal step counts as one square, matching eight-way movement. From (2,5) to (6,3)
        /// this gives max(4,2) = 4.
        /// </summary>
        static int GetKnockbackLeftToGo(GridPosition _start, GridPosition _destination)
        {
            int horizontalDistance = Mathf.Abs(_start.x - _destination.x);
            int verticalDistance = Mathf.Abs(_start.z - _destination.z);
            return Mathf.Max(horizontalDistance, verticalDistance);
        }

        #endregion

        #region Gameplay
        /// <summary>
        /// Negative means no removal countdown is running. FellIntoDeathsDoor starts it, and it is
        /// saved so a load resumes the shrink.
        /// </summary>
        float secondsTilDestroy = -1f;
        /// <summary>
        /// Length of the shrink-to-nothing animation that Update plays before destroying the
        /// object.
        /// </summary>
        float secondsToVanishIntoDeathsDoor = 0.4f;

        public virtual void StartOfLevel()
        {
            SetStartingData();
        }

        /// <summary>
        /// maxHealth is assigned before SetHealthToMax, so health ends equal to prefabHealth rather
        /// than the old maximum.
        /// </summary>
        protected virtual void SetStartingData()
        {
            maxHealth = prefabHealth;
            SetArmourToInitialValue();
            SetHealthToMax();
        }

        /// <summary>
        /// Joining mid-turn resets stats exactly as a level start does.
        /// </summary>
        public virtual void EnterGameplayMidTurn()
        {
            StartOfLevel();
        }

        #endregion

        #region Updates and Lists
        /// <summary>
        /// Registers in the shared object list whenever enabled, so turning an object on and off
        /// keeps that list accurate.
        /// </summary>
        protected virtual void OnEnable()
        {
            Lists.AddActiveObject(this);
        }

        protected virtual void OnDisable()
        {
            Lists.RemoveActiveObject(this);
        }

        protected virtual void Update()
        {
            AnimateRotation();

            // The scale shrinks in a straight line with time left: 0.2 s remaining out of 0.4
            // gives half scale.
            if (secondsTilDestroy > 0)
            {
                secondsTilDestroy -= Time.deltaTime;
                if (secondsTilDestroy <= 0)
                {
                    // Deactivating first runs OnDisable at once, which removes the object from
                    // Lists before Destroy completes.
                    gameObject.SetActive(false);
                    Destroy(gameObject);
                }

                transform.localScale = Vector3.one * (secondsTilDestroy / secondsToVanishIntoDeathsDoor);
            }
        }


        protected virtual void AnimateRotation()
        {
            // Interpolates by the fraction of the timer elapsed, so the turn always takes the
            // timer's 0.15 seconds unless cut short.
            if (rotationTimer.started)
            {
                transform.rotation = Quaternion.Slerp(fromRotation, desiredRotation, rotationTimer.FractionProgressed());

                // Snaps to the final rotation as soon as any unit is acting, so facing never
                // trails behind an action.
                if (rotationTimer.Complete || Managers.Turn.GetUnitIsActing())
                {
                    FinishRotationNow();
                }
            }
        }

        protected virtual void FinishRotationNow()
        {
            transform.rotation = desiredRotation;
            rotationTimer.Stop();
        }

        /// <summary>
        /// Order per step: knockback travel while over ground, then gravity and drift while in the
        /// air, then the cull-floor check.
        /// </summary>
        protected virtual void FixedUpdate()
        {
            // Fall off the level last so we don't fall through something we were knocked back into.
            if (knockedBack && IAmOverGround())
            {
                Dev.Log("EnemyDrop", this.name, "knockedBack");
                TravelDueToKnockback();
            }

            // In the air.
            if (!IAmOverGround())
            {
                // Each airborne step tells the turn manager a unit is acting, so play does not
                // advance while something is still falling.
                Managers.Turn.UnitIsActingSignal();
                // Speed grows by gravity times the step, then height drops by the new speed times
                // the step.
                float fallSpeedDelta = Dev.gravity * Time.fixedDeltaTime;
                fallSpeed += fallSpeedDelta;
                float newHeight = (transform.position.y) - (fallSpeed * Time.fixedDeltaTime);
                transform.position = new Vector3(transform.position.x, newHeight, transform.position.z);

                // Horizontal drift uses the last knockback velocity. If that drift would land on
                // ground, the object stays put and the velocity flips.
                Vector3 destination = transform.position + (currentKnockbackVelocity * Time.fixedDeltaTime);
                bool hittingGround = Dev.PositionIsOnGround(destination);
                if (hittingGround)
                {
                    //Bounce the model around a little if we land on the ground while being knocked back.
                    currentKnockbackVelocity *= -0.3f;
                }
                else
                {
                    transform.position = destination;
                }
            }
            else
            {
                fallSpeed = 0;
            }

            // Just in case.
            if (transform.position.y < Dev.cullFloor)
            {
                // Deals its entire current health while ignoring armour. TakeDamage still offers
                // the hit to TransferenceObject first if the object is alive.
                TakeDamage(currentHealth, transform.position, null, true);
                gameObject.SetActive(false);
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// One physics step of knockback. The object moves at most one step toward
        /// nextKnockbackSquare. On arrival it gets the next tile's result and reacts to doors,
        /// windows, Death's Door, walls, targets and riot blocks. Between tiles it checks for a
        /// living target or person standing on the next tile.
        /// </summary>
        protected virtual void TravelDueToKnockback()
        {
            Dev.Log("EnemyDrop", this.name, "TravelDueToKnockback");

            // People with the Big condition are not grabbed by Death's Door and do not fall
            // through exterior windows.
            bool bigPerson = false;

            float bigPersonExtraTime = 0.8f;
            if (isPerson)
            {
                // People hold the turn for an extra 0.8 s so that reactions after the push can
                // finish; other objects only signal for the current step.
                Managers.Turn.UnitIsActingFor(bigPersonExtraTime);

                if ((this as Person).conditions.HasCondition("Big"))
                {
                    bigPerson = true;
                }
            }
            else
            {
                Managers.Turn.UnitIsActingSignal();
            }

            Vector3 previousPosition = transform.position;
            float currentDistance = Vector3.Distance(transform.position, knockbackDestination.AsVector3());
            float minDistanceToBeFast = 0.0f;
            float maxDistanceToBeFast = 4.0f;
            // Speed eases with distance to the destination. With knockbackSpeed 30: 4 or more
            // units away gives 30, 2 units gives lerp(6,30,0.5) = 18, and 0 gives 6.
            currentKnockbackSpeed = Mathf.Lerp(knockbackSpeed * 0.2f, knockbackSpeed, Mathf.InverseLerp(minDistanceToBeFast, maxDistanceToBeFast, currentDistance));
            float actualDistanceToTravel = currentKnockbackSpeed * Time.fixedDeltaTime;
            // Flattened to the horizontal plane so the stored velocity only drives sideways drift
            // if the object later falls.
            currentKnockbackVelocity = currentKnockbackSpeed * Dev.Flatten(knockbackDestination.AsVector3() - transform.position).normalized;

            // Within one step of the next tile: snap exactly onto it instead of overshooting, then
            // work out the step after it.
            if (Vector3.Distance(transform.position, nextKnockbackSquare.AsVector3()) <= actualDistanceToTravel)
            {
                // Reached square.
                transform.position = nextKnockbackSquare.AsVector3();
                Dev.Log("EnemyDrop", gameObject.name, "TravelDueToKnockback setting y to 0");
                // Uses the tile just snapped onto as the start. The returned destination may
                // differ from the old one when a diagonal was redirected to a corner.
                KnockbackResult nextKnock = CalculateNextKnockbackTile(gridPosition, knockbackDestination);
                knockbackDestination = nextKnock.destination;
                nextKnockbackSquare = nextKnock.nextKnockbackSquare;

                // Calculate whether we can go to the next grid square.
                if (nextKnock.continueKnockback)
                {
                    // We can travel.
                    nextKnock.otherObjectsHit.OfType<Door>().ForEach(_door => _door.BreakFromPosition(gridPosition));
                    if (nextKnock.otherObjectsHit.OfType<Window>().Any())
                    { 
                        //Whenever knocked through a window, break it.
                        Dev.BreakWindowsBetweenGroundPositions(gridPosition, nextKnockbackSquare);
                    }

                    if (isPerson)
                    {
                        SeerOverwatch.ChargeOverwatchIfPositionIntersects(nextKnockbackSquare, this as Person);

                        DeathsDoorObject deathsDoorObject = null;
                        // A Death's Door cell on the next tile consumes itself and shortens the
                        // destination to that tile. FellIntoDeathsDoor then deals lethal damage
                        // and starts the shrink timer.
                        if (!bigPerson && DeathsDoor.PositionGrabbedByDeathsDoor(nextKnockbackSquare, out deathsDoorObject))
                        {
                            deathsDoorObject.Consume();
                            knockbackDestination = nextKnockbackSquare;
                            FellIntoDeathsDoor();
                        }
                    }
                }
                else if (nextKnock.objectHit is Window)
                {
                    Window _window = (Window)nextKnock.objectHit;
                    // Exterior windows let non-Big objects break through. knockedBack is not
                    // cleared here, so later steps keep moving toward nextKnockbackSquare while
                    // over ground.
                    if (!_window.interior && !bigPerson)
                    {
                        // Fall out of the window.
                        _window.BreakFrom(gridPosition.AsVector3());
                        FellOutOfWindow();
                    }
                    else
                    {
                        // Hit interior window.
                        StopKnockbackAndTakeDamage(nextKnock);
                    }
                }
                else if (nextKnock.FallOffLevel)
                {
                    // Reached a grid square that has nothing on the ground layer, or raycast hit nothing.
                    // Keep going!
                    FellOutOfWindow();
                }
                else
                {
                    // Hit something that's not a window. 
                    // Damage the thing we hit!
                    if (nextKnock.objectHit is DangerWall)
                    {
                        //This is the old DangerWall style, where you ram an enemy into it.
                        DangerWall wall = (DangerWall) nextKnock.objectHit;
                        wall.ApplyDamage(this);
                        wall.PlayImpact();
                    }

                    // Only enemy people are flagged, so only they produce the per-point
                    // RiotBlockDamage messages.
                    bool hitRiotBlock = false;

                    // Every branch in this block, including Death's Door, still goes on to
                    // StopKnockbackAndTakeDamage at the end.
                    if (nextKnock.objectHit is DeathsDoorObject && !bigPerson)
                    {
                        ((DeathsDoorObject)nextKnock.objectHit).Consume();
                        FellIntoDeathsDoor();
                    }
                    else if (nextKnock.objectHit is TargetableObject)
                    {
                        TargetableObject _targetable = (TargetableObject)nextKnock.objectHit;
                        // A dot product below -0.01 means the two pushes point roughly against
                        // each other. The other object is then stopped and damaged by its own
                        // remaining squares, and this one stops below.
                        if (_targetable.knockedBack && Vector3.Dot(knockbackDirection.AsVector3(), _targetable.knockbackDirection.AsVector3()) < -0.01f)
                        {
                            // Both were knocked back and now mutually stop each other.
                            _targetable.StopKnockbackAndTakeDamage(nextKnock);
                        }
                        else
                        {
                            // They burn through our knockback!
                            _targetable.TakeKnockback(transform.position, 1);
                        }
                    }
                    else if (isPerson && nextKnock.objectHit is Collider && ((Collider)nextKnock.objectHit).CompareTag("RiotBlock"))
                    {
                        Managers.Message.SendMessage("HitRiotBlock", this as Person);

                        if (isPerson && ((Person) this).allegiance == Allegiance.Enemies)
                        {
                            hitRiotBlock = true;
                        }
                    }

                    // Health before the impact, kept so the loss can be counted afterwards.
                    int oldHealth = currentHealth;

                    StopKnockbackAndTakeDamage(nextKnock);

                    if (hitRiotBlock)
                    {
                        //For each damage point, activate an effect.
                        int healthLost = oldHealth - currentHealth;
                        for (int i = 0; i < healthLost; i++)
                        {
                            Managers.Message.SendMessage("RiotBlockDamage", null);
                        }
                    }
                }
            }
            else
            {
                // Haven't reached the next square.

                //Now check if we hit someone diagonally.

                Object hitPersonOrPet = null;

                // Mid-step check, done only when the next tile has ground. A living target is
                // chosen over a living person, and the object itself is ignored.
                if (Dev.PositionIsOnGround(nextKnockbackSquare))
                {
                    TargetableObject someHitTarget = Dev.ListMemberAtPosition(nextKnockbackSquare, Lists.Targets.Where(t => t.Alive()));
                    Person somePerson = Dev.ListMemberAtPosition(nextKnockbackSquare, Lists.People.Where(p => p.Alive()));

                    if (someHitTarget != null && someHitTarget != this)
                    {
                        hitPersonOrPet = someHitTarget;
                    }
                    else if (somePerson != null && somePerson != this)
                    {
                        hitPersonOrPet = somePerson;
                    }
                }

                if (hitPersonOrPet != null)
                {
                    KnockbackResult result = new KnockbackResult();
                    result.objectHit = hitPersonOrPet;
                    result.nextKnockbackSquare = nextKnockbackSquare;
                    //Place us on the tile so that our effects look right
                    transform.position = gridPosition.AsVector3();
                    // Stops this collision step from rotating the object.
                    canBeTurnedByKnockbackState = false;
                    StopKnockbackAndTakeDamage(result);
                }
                else
                {
                    // Keep going.
                    transform.position += actualDistanceToTravel * (nextKnockbackSquare.AsVector3() - transform.position).normalized;
                }
            }

            // When the object moved and turning is allowed, it faces the position it just left, so
            // it looks back along the push.
            if (transform.position != previousPosition && canBeTurnedByKnockbackState)
            {
                Dev.Log("OWPlanCancel", displayName, "being turned by kb");
                InstantFacePosition(previousPosition);
            }
            // Re-reads the outside switch every step, undoing the one-step block set above.
            canBeTurnedByKnockbackState = canBeTurnedByKnockbackSignal;
        }

        /// <summary>
        /// Works only from grid positions and scene queries and moves nothing, so PredictKnockback
        /// can loop over it safely. Checks run in this order: arrival; on diagonals, corner casts
        /// along each axis; a wall cast along the whole step; a sorted cast for doors and windows;
        /// a solid target on the next tile; and finally ground on the next tile.
        /// </summary>
        static KnockbackResult CalculateNextKnockbackTile(GridPosition _currentPosition, GridPosition _destination)
        {
            KnockbackResult _result = new KnockbackResult();

            _result.continueKnockback = true;
            _result.destination = _destination;
            _result.objectHit = null;
            _result.otherObjectsHit = new List<Object>();

            // Reached the final destination.
            if (_currentPosition == _destination)
            {
                _result.continueKnockback = false;
                _result.nextKnockbackSquare = null;
                _result.knockbackLeftToGo = 0;

                return _result;
            }

            // If the destination was diagonal, we need to go around the corner first. If it's not around the corner either, we have to end knockback.

            GridPosition directionToPush = Dev.RoundToEightDirections(_destination.AsVector3() - _currentPosition.AsVector3()).AsGridPosition();

            _result.nextKnockbackSquare = _currentPosition + directionToPush;

            // Measured from the tile being left. From (0,0) toward (3,0) this is 3, with the next
            // tile at (1,0).
            _result.knockbackLeftToGo = GetKnockbackLeftToGo(_currentPosition, _destination);

            Vector3 startPosition = _currentPosition.AsVector3();
            Vector3 toNextTile = _result.nextKnockbackSquare.AsVector3() - _currentPosition.AsVector3();

            //Only push through doorways if there are more squares to travel.
            if (_result.knockbackLeftToGo > 0)
            {
                // Doors lying between the two tiles are recorded as passed through, not as
                // blockers.
                _result.otherObjectsHit.AddRange(Lists.Doors.Where(_door => _door.IsBetweenPositions(_currentPosition, _result.nextKnockbackSquare)));
            }

            bool hitDangerWall = false;
            bool fellDiagonally = false;
            bool fellSideways = false;
            GridPosition cornerOffDirection = null;
            // Diagonal step: probe the x and z halves separately so a hazard or a drop at a corner
            // can redirect the push onto that axis. x is checked before z.
            if (Mathf.Abs(directionToPush.x) > 0 && Mathf.Abs(directionToPush.z) > 0)
            {
                //See if moving the single angle direction would hit anything.
                GridPosition xOnly = new GridPosition(directionToPush.x, 0);
                GridPosition zOnly = new GridPosition(0, directionToPush.z);

                RaycastHit wallHit;
                if (KnockbackRaycast(_currentPosition.AsVector3(), xOnly.AsVector3(), out wallHit, Layers.WallHazard))
                {
                    cornerOffDirection = xOnly;
                    hitDangerWall = true;
                }
                else if (KnockbackRaycast(_currentPosition.AsVector3(), zOnly.AsVector3(), out wallHit, Layers.WallHazard))
                {
                    cornerOffDirection = zOnly;
                    hitDangerWall = true;
                }
                else
                {
                    RaycastHit levelHit;
                    // Falling sideways needs both no unwalkable geometry or door along that axis
                    // and no ground on the axis tile.
                    if (!KnockbackRaycast(_currentPosition.AsVector3(), xOnly.AsVector3(), out levelHit, Layers.UnwalkablePlusDoorLayer) && !Dev.PositionIsOnGround(_currentPosition + xOnly))
                    {
                        cornerOffDirection = xOnly;
                        fellSideways = true;
                    }
                    else if (!KnockbackRaycast(_currentPosition.AsVector3(), zOnly.AsVector3(), out levelHit, Layers.UnwalkablePlusDoorLayer) && !Dev.PositionIsOnGround(_currentPosition + zOnly))
                    {
                        cornerOffDirection = zOnly;
                        fellSideways = true;
                    }
                }

                // Sorts out what the axis cast hit. hitDangerWall stays true only for an exterior
                // window.
                if(hitDangerWall)
                {
                    DeathsDoorObject deathsDoorObject = wallHit.collider.GetComponentInParent<DeathsDoorObject>();
                    if (deathsDoorObject != null)
                    {
                        // A Death's Door object is recorded as the blocker rather than as a wall.
                        hitDangerWall = false;
                        _result.objectHit = deathsDoorObject;
                    }
                    else
                    {
                        //Didn't hit Deaths Door
                        Window _window = wallHit.collider.GetComponent<Window>();
                        if (_window != null && !_window.interior)
                        {
                            _result.objectHit = _window;
                        }
                        else
                        {
                            //Hack - Don't damage the other dang wall for this enemy direction
                            hitDangerWall = false;
                            DangerWall _danger = wallHit.collider.GetComponent<DangerWall>();
                            if (_danger != null)
                            {
                                _result.objectHit = _danger;
                                fellDiagonally = true;
                            }
                        }
                    }
                }
            }

            if (_result.continueKnockback)
            {
                // Raycast for WALLS ONLY (there can't be windows in the way).

                RaycastHit hit;
                // Walls are swept along the whole step, diagonal or straight.
                if (KnockbackRaycast(startPosition, toNextTile, out hit, Layers.UnwalkableLayer))
                {
                    // With an exterior window on an axis, the push ends at the corner tile along
                    // that axis, with that window as objectHit.
                    if (hitDangerWall)
                    {
                        // Hit a diagonal wall.
                        _result.continueKnockback = false;
                        _result.destination = _currentPosition + cornerOffDirection;
                        _result.nextKnockbackSquare = _result.destination;

                        return _result;
                    }

                    // With a drop on an axis, the push ends at the corner tile there with the fall
                    // marker set.
                    if (fellSideways)
                    {
                        // Hit a diagonal chasm.
                        _result.continueKnockback = false;
                        _result.destination = _currentPosition + cornerOffDirection;
                        _result.nextKnockbackSquare = _result.destination;
                        _result.objectHit = fallOffLevel;

                        return _result;
                    }

                    // Hit a door wall.
                    Door _door = hit.collider.GetComponentInParent<Door>();
                    if (_door != null)
                    {
                        Dev.LogError("Knockback", "Doors should not be on unwalkable layer, hit:", _door.name);
                        _result.otherObjectsHit.Add(_door);
                        return _result;
                    }

                    //Hit a grid member!
                    DeathsDoorObject deathsDoorObject = hit.collider.GetComponentInParent<DeathsDoorObject>();
                    if (deathsDoorObject != null && _currentPosition == deathsDoorObject.gridPosition)
                    {
                        _result.objectHit = deathsDoorObject;
                    }

                    DangerWall wall = hit.collider.GetComponent<DangerWall>();
                    if (wall != null && !fellDiagonally && _currentPosition == wall.gridPosition)
                    {
                        _result.objectHit = wall;
                    }

                    ActiveObject _target = hit.collider.GetComponentInParent<ActiveObject>();
                    if (_target != null)
                    {
                        _result.objectHit = _target;
                    }
                    if (hit.collider.CompareTag("RiotBlock"))
                    {
                        _result.objectHit = hit.collider;
                    }
                    // Any wall hit ends the push at the current tile, even when no blocker was
                    // identified.
                    _result.continueKnockback = false;
                }
                else
                {
                    // Raycast for WINDOWS ONLY, and all at the same time.

                    RaycastHit[] windowHits;
                    // Every door and window hit, nearest first, so a blocking one stops the loop
                    // before farther ones are considered.
                    if (KnockbackRaycastAll(startPosition, toNextTile, out windowHits, Layers.DoorsAndWindows))
                    {
                        foreach (RaycastHit _eachWindowHit in windowHits)
                        {
                            if (!_result.continueKnockback)
                            { break; }

                            // A collider on the door layer that has no Door component blocks the
                            // push.
                            if (Layers.Contains(Layers.DoorLayer, _eachWindowHit.collider.gameObject.layer))
                            {
                                // We've hit a doorway. Can we pass through it?
                                Door _backDoor = _eachWindowHit.collider.GetComponent<Door>();
                                if (_backDoor != null)
                                {
                                    _result.otherObjectsHit.Add(_backDoor);
                                }
                                else
                                {
                                    _result.continueKnockback = false;
                                }
                            }

                            if (Layers.Contains(Layers.WindowLayer, _eachWindowHit.collider.gameObject.layer))
                            {
                                // We've hit a window. Can we pass through it?
                                Window _frontWindow = _eachWindowHit.collider.GetComponent<Window>();
                                if (_frontWindow != null)
                                {
                                    // An interior window, or an exterior one with no ground beyond
                                    // it, stops the push and becomes objectHit; otherwise the
                                    // window is passed through and broken later.
                                    if (_frontWindow.interior || !Dev.PositionIsOnGround(_result.nextKnockbackSquare))
                                    {
                                        _result.objectHit = _frontWindow;
                                        _result.continueKnockback = false;
                                    }
                                    else
                                    {
                                        _result.otherObjectsHit.Add(_frontWindow);
                                    }
                                }
                            }
                        }
                    }

                    if (_result.continueKnockback)
                    {
                        // Nothing hit yet! Think about the next position.
                        // Not on a wall! we should check for floor, anybody in the way or fall.
                        TargetableObject _solidTarget = Dev.SolidTargetAtPosition(_result.nextKnockbackSquare, false);
                        if (_solidTarget != null)
                        {
                            _result.objectHit = _solidTarget;
                            _result.continueKnockback = false;
                        }
                    }

                    if (_result.continueKnockback)
                    {
                        // Still nothing hit. Is the next position unwalkable?
                        if (!Dev.PositionIsOnGround(_result.nextKnockbackSquare))
                        {
                            _result.continueKnockback = false;
                            _result.objectHit = fallOffLevel;
                        }
                    }
                }
            }

            return _result;
        }

        /// <summary>
        /// Called only from StopKnockbackAndTakeDamage. Clears the state, starts the moved
        /// countdown if the object really shifted, and restores permission to turn.
        /// </summary>
        protected void KnockbackEnds()
        {
            knockedBack = false;

            if (KnockbackMovedUs())
            {
                Dev.Log("LogMoving", "justmoved because KnockbackMovedUs");
                ReactToBeingMoved();
            }

            Dev.Log("OWPlanCancel", "signal reset to true");
            canBeTurnedByKnockbackSignal = true;
        }

        public virtual void ReactToBeingMoved()
        {
            justMovedCountdown = 2;
            Dev.Log("LogMoving", "justmoved because ReactToBeingMoved");
        }

        /// <summary>
        /// Shifts of 0.2 units or less count as not moved, so a push that was stopped at once does
        /// not trigger move reactions.
        /// </summary>
        protected bool KnockbackMovedUs()
        {
            return Vector3.Distance(knockedBackFrom, transform.position) > 0.2f;
        }

        static bool KnockbackRaycast(Vector3 _startPosition, Vector3 _toNextTile, out RaycastHit _hit, LayerMask _layerMask)
        {
            // Sweeps a sphere of unit radius along the step vector, for exactly its length, and
            // reports the first hit.
            return Physics.SphereCast(_startPosition, Dev.unitRadius, _toNextTile, out _hit, _toNextTile.magnitude, _layerMask);
        }

        public static bool KnockbackRaycastAll(Vector3 _startPosition, Vector3 _toNextTile, out RaycastHit[] _hits, LayerMask _layerMask)
        {
            // Returns every hit along the sweep, sorted nearest first, and returns false when
            // there are none.
            _hits = Physics.SphereCastAll(_startPosition, Dev.unitRadius, _toNextTile, _toNextTile.magnitude, _layerMask);
            if (_hits != null && _hits.Length > 0)
            {
                Array.Sort(_hits, (RaycastHit a, RaycastHit b) => { return a.distance.CompareTo(b.distance); });
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Hook with no behaviour here; travel calls it after an exterior window or when the fall
        /// marker is hit.
        /// </summary>
        protected virtual void FellOutOfWindow()
        {
        }

        protected virtual void FellIntoDeathsDoor()
        {
            Managers.Events.Log(displayName, "fell into Death's Door");
            // Deals its entire current health while ignoring armour, then starts the shrink that
            // Update ends with Destroy.
            TakeDamage(currentHealth, gridPosition, null, true);
            secondsTilDestroy = secondsToVanishIntoDeathsDoor;
        }

        public virtual void OnCursorHover()
        {
        }

        protected virtual void KnockedIntoWall(KnockbackResult _result)
        {
        }

        protected virtual void KnockedBack()
        {
        }

        protected virtual void KnockBackRecover()
        {
        }
        #endregion

        #region Damage
        public virtual void Flinch()
        {
        }

        /// <summary>
        /// Health at or below zero counts as dead; nothing here clamps health at zero.
        /// </summary>
        public bool Alive()
        {
            return currentHealth > 0;
        }

        public virtual bool AliveAndReal()
        {
            return Alive();
        }

        public void PlaySound(AudioClip _sound)
        {
            Managers.Sound.PlaySound(_sound, transform.position, SoundType.Gameplay);
        }

        public virtual void Heal(int _amount, bool _flinch = false)
        {
            // Capped at the missing health. With max 5 and current 3, healing 4 adds 2. Zero or
            // negative amounts do nothing, and no flinch happens.
            _amount = Mathf.Min(_amount, maxHealth - currentHealth);
            if (_amount > 0)
            {
                Managers.Events.SetUnimportantColour();
                Managers.Events.Log(displayName, "healed", _amount, "health");
                Sentiment _sentiment = (this is Wizard) ? Sentiment.positive : Sentiment.negative;
                Managers.UI.ShowAnnotation(this, string.Format("Healed: +{0} health", _amount), Managers.StatusItems["Health"], _sentiment);
                currentHealth += _amount;
                if (_flinch)
                {
                    Flinch();
                }
            }
        }

        /// <summary>
        /// Dead objects skip transference and take the damage directly. Armour lowers each hit
        /// without being used up: with armour 2, a hit of 5 deals 3 and a hit of 1 deals 0, logging
        /// 2 and 1 blocked.
        /// </summary>
        public virtual void TakeDamage(int _damage, Vector3 _sourcePosition, Person _damageDealer, bool _ignoreArmour = false)
        {
            if (Alive())
            {
                // Try to pass the damage on to a transference object instead.
                if (TransferenceObject.TryTransferDamage(this, _damage, _sourcePosition, _damageDealer, _ignoreArmour))
                {
                    return;
                }
            }

            if (!_ignoreArmour && currentArmour != 0 && _damage > 0)
            {
                float armourBlock = Mathf.Min(currentArmour, _damage);
                _damage = Mathf.Max(0, _damage - currentArmour);
                Managers.Events.SetUnimportantColour();
                Managers.Events.Log(displayName, "armour blocked", armourBlock, "damage");
                Sentiment _sentiment = (this is Wizard) ? Sentiment.positive : Sentiment.negative;

                // If the armour was the difference between taking some damage, and taking no damage (killing us in either circumstance).
                if (_damage < currentHealth)
                {
                    Managers.UI.ShowAnnotation(this, string.Format("Armour: blocked {0} damage", armourBlock), Managers.StatusItems["Armour"], _sentiment);
                }
            }
            // Reduce this people's health!
            if (_damage != 0)
            {
                Managers.Events.SetUnimportantColour();
                Managers.Events.Log(displayName, "took", _damage, "damage");
                ChangeHealth(-_damage);
                Dev.Log("ResDamage", "health reduced", currentHealth);
            }
            Dev.LogFormat("DamageTaken", "{0} took damage: {1}, health: {2}", name, _damage, currentHealth);
        }

        /// <summary>
        /// Change this objects health by this amount, even if that amount is greater than their maxHealth.
        /// </summary>
        public virtual void ChangeHealth(int amount)
        {
            // Ignore Armour.
            currentHealth += amount;
        }

        public void TakeDamage(int _damage, GridPosition _sourcePosition, Person _damageDealer, bool _ignoreArmour = false)
        {
            TakeDamage(_damage, _sourcePosition.AsVector3(), _damageDealer, _ignoreArmour);
        }
        #endregion

        #region Knocback
        /// <summary>
        /// Knockback damage always ignores armour. When the last ability used was the RiotPriest's
        /// Charge, the amount is reported, and 15 or more unlocks an achievement.
        /// </summary>
        protected virtual void TakeKnockbackDamage(int _remainingKnockback)
        {
            if (isPerson)
            {
                var lastAbility = Managers.Turn.GetLastUsedAbility();

                if (lastAbility != null 
                    && lastAbility.owner.classSO.character == CharacterNames.RiotPriest
                    && lastAbility.abilityName == "Charge")
                {
                    //Send a message saying Charge did damage.
                    Managers.Message.SendMessage("ChargeDamage", _remainingKnockback.ToString());

                    //And get the achievement that pairs with the highest Charge damage I'm tracking.
                    if (_remainingKnockback >= 15)
                    {
                        Managers.Steam.SetAchievement("ACH_CHARGE");
                    }
                }
            }

            TakeDamage(_remainingKnockback, transform.position, null, true);
        }

        public void PreviewDamageAndKnockback(int _damage, int _knockback, GridPosition _sourcePosition)
        {
            // Preview with armour counted and no forsee phase.
            PreviewDamageAndKnockback(_damage, _knockback, _sourcePosition, false, false);
        }

        /// <summary>
        /// Draws the predicted path and any impact marker, then passes both the direct damage and
        /// the predicted knockback damage to the damage UI hook.
        /// </summary>
        public virtual void PreviewDamageAndKnockback(int _damage, int _knockback, GridPosition _sourcePosition, bool _ignoreArmour, bool _forseePhase)
        {
            int knockbackDamage = 0;
            List<Vector3> knockbackLine;
            GridPosition knockbackDestination;

            // The local knockbackDestination hides the field, so the preview never changes the
            // real knockback state. No preview is drawn for zero knockback or a source on this
            // tile.
            if (_knockback > 0 && _sourcePosition != gridPosition && PredictKnockback(_sourcePosition.AsVector3(), _knockback, out knockbackDestination, out knockbackDamage, out knockbackLine))
            {
                Managers.TileSprite.PlaceLineSprite(knockbackLine);
                if(knockbackDamage > 0)
                {
                    Managers.TileSprite.PlaceKnockbackHit(knockbackLine, knockbackDamage);
                }
            }

            PreviewDamageUI(_damage, knockbackDamage, _forseePhase);
        }

        public void PreviewForseePhaseDamage(int _damage)
        {
            // A null source is safe here because the zero knockback short-circuits the check
            // before the source is compared.
            PreviewDamageAndKnockback(_damage, 0, null, false, true);
        }

        protected virtual void PreviewDamageUI(int _damage, int _knockbackDamage, bool _forseePhase)
        {
        }

        /// <summary>
        /// Dry run of a push. Stability is taken off first, and the result is false when no squares
        /// remain. Otherwise it chains CalculateNextKnockbackTile to build the path. A fall or an
        /// exterior window gives damage equal to current health; a block with squares left gives
        /// those squares as damage.
        /// </summary>
        public bool PredictKnockback(Vector3 _pushAwayFromPosition, int _squaresToTravel, out GridPosition _knockbackDestination, out int _damage, out List<Vector3> _knockbackLine)
        {
            // Take into account this people will resist some of the knockback.
            _squaresToTravel -= stability;
            _knockbackDestination = null;
            _damage = 0;
            _knockbackLine = new List<Vector3>();
            if (_squaresToTravel > 0)
            {
                // Both positions are rounded before taking the direction, so off-grid positions
                // still give a clean eight-way push.
                Vector3 pushDirection = Dev.RoundToEightDirections(Dev.RoundVector(transform.position) - Dev.RoundVector(_pushAwayFromPosition));

                GridPosition _currentPosition = gridPosition;
                // At (2,2), pushed along +x for 3 squares, the destination is (5,2).
                _knockbackDestination = _currentPosition + (pushDirection.AsGridPosition() * _squaresToTravel);
                _knockbackLine.Add(_currentPosition.AsVector3());

                KnockbackResult nextKnock = CalculateNextKnockbackTile(_currentPosition, _knockbackDestination);
                while(nextKnock.continueKnockback)
                {
                    _currentPosition = nextKnock.nextKnockbackSquare;
                    _knockbackDestination = nextKnock.destination;
                    _knockbackLine.Add(_currentPosition.AsVector3());
                    nextKnock = CalculateNextKnockbackTile(_currentPosition, _knockbackDestination);
                }

                bool bigPerson = false;
                if(isPerson)
                {
                    bigPerson = (this as Person).conditions.HasCondition("Big");
                }

                Window window = nextKnock.objectHit as Window;
                if (nextKnock.FallOffLevel || (window != null && !window.interior && !bigPerson))
                {
                    _damage = currentHealth;
                    _knockbackLine.Add(nextKnock.nextKnockbackSquare.AsVector3());
                }
                else if(nextKnock.knockbackLeftToGo > 0)
                {
                    // The path line ends half a unit toward the blocking tile, so it visibly
                    // touches the obstacle.
                    Vector3 lineEnd = Vector3.MoveTowards(_knockbackLine.LastItem(), nextKnock.nextKnockbackSquare.AsVector3(), 0.5f);
                    _knockbackLine.Add(lineEnd);
                    _damage = nextKnock.knockbackLeftToGo;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Turns a push into knockback state. Stability is applied first. A push that ends up at
        /// zero or fewer squares only turns the object to face the source and makes it flinch. A
        /// push on an object already in motion is combined with the remaining movement by vector
        /// sum.
        /// </summary>
        protected virtual void TakeKnockback(Vector3 _pushAwayFromPosition, int _squaresToTravel)
        {
            if (_pushAwayFromPosition.AsGridPosition() == gridPosition)
            {
                // A push from the object's own tile has no direction, so it is reduced to zero
                // squares.
                Dev.LogWarning("Knockback", name, "revieved knockback, but pushed away from their own position:", _pushAwayFromPosition);
                _squaresToTravel = 0;
            }

            Dev.LogFormat("Knockback", "_squaresToTravel: {0}", _squaresToTravel);

            // Worked out before stability, so unsteady effects still fire when stability cancels
            // the whole push.
            bool takingAnyKnockback = (_squaresToTravel != 0);

            // Take into account this people will resist some of the knockback.
            if (stability > 0 && _squaresToTravel > 0)
            {
                // With stability 2 and a push of 5 squares, 3 squares remain.
                int resistedKnockback = Mathf.Min(stability, _squaresToTravel);
                Managers.Events.Log(displayName, "stability prevented", resistedKnockback, "knockback");
                _squaresToTravel -= resistedKnockback;
                Sentiment _sentiment = (this is Wizard) ? Sentiment.positive : Sentiment.negative;
                Managers.UI.ShowAnnotation(this, string.Format("Stability: {0} knockback resisted", resistedKnockback), Managers.StatusItems["Stability"], _sentiment);
            }
            if (stability < 0 && takingAnyKnockback)
            {
                // Negative stability adds squares: stability -1 turns 3 into 4.
                _squaresToTravel -= stability;
                Sentiment _sentiment = (this is Wizard) ? Sentiment.negative : Sentiment.positive;
                Managers.UI.ShowAnnotation(this, string.Format("Unsteady: knockback +{0}", stability * -1), Managers.StatusItems["Stability"], _sentiment);
            }

            if(takingAnyKnockback && isPerson)
            {
                int legs = (this as Person).conditions.GetConditionCount("Unsteady");
                if(_squaresToTravel > 0 && legs >= 3)
                {
                    Managers.Steam.SetAchievement("ACH_LEGLESS");
                }

                // The reported unsteady count is capped at the squares actually travelled.
                legs = Mathf.Min(legs, Mathf.Abs(_squaresToTravel));

                Managers.Message.SendMessage("UnsteadyKnockback", new UnsteadyKnockback(this as Person, legs));
            }

            // When _squaresToTravel was reduced by stability, it might have become zero or negative. Don't divide by zero.
            if (_squaresToTravel <= 0)
            {
                InstantFacePosition(_pushAwayFromPosition);
                if (Alive())
                {
                    Flinch();
                }
                return;
            }

            Managers.Events.Log(displayName, "took", _squaresToTravel, "knockback");
            Dev.LogFormat("Knockback", "stability: {0} adjusted _squaresToTravel: {1}", stability, _squaresToTravel);

            _pushAwayFromPosition = Dev.RoundVector(_pushAwayFromPosition);

            // Snaps onto the grid before measuring, so the push vector runs between tile centres.
            transform.position = Dev.RoundVector(transform.position);
            Vector3 pushVector = transform.position - _pushAwayFromPosition;

            // Combines with an ongoing push. Moving +x with 3 left and pushed +z for 2 gives
            // (3,0,2), length about 3.6, so 4 squares. Moving +x with 3 left and pushed -x for 2
            // deals round(1·2) = 2 damage and leaves 1 square along +x.
            if (knockedBack)
            {
                // Already knocked back so if the hits in the opposite direction the repeated knockback will not hurt as much.
                Vector3 currentKnocback = (knockbackDestination.AsVector3() - transform.position).normalized;
                int sqauresLeftToGo = this.GetKnockbackLeftToGo();

                float dot = Vector3.Dot(currentKnocback, pushVector.normalized);
                if (dot < 0)
                {
                    // We are already being knocked back.
                    // The dot product determines how many squares of knockback were prevented.
                    int squaresPrevented = Mathf.RoundToInt(Mathf.Abs(dot) * Mathf.Min(_squaresToTravel, sqauresLeftToGo));
                    TakeKnockbackDamage(squaresPrevented);
                }

                pushVector = (pushVector.normalized * _squaresToTravel) + (currentKnocback * sqauresLeftToGo);
                _squaresToTravel = Mathf.RoundToInt(pushVector.magnitude);
            }
            else
            {
                // Only a fresh push records its start, so KnockbackMovedUs measures from where the
                // whole knockback began.
                knockedBackFrom = transform.position; 
            }

            GridPosition pushVectorGridPos = Dev.RoundToEightDirections(pushVector).AsGridPosition();
            knockbackDestination = transform.position.AsGridPosition();
            // The destination is the rounded eight-way direction times the squares, counted from
            // the current tile.
            knockbackDestination += pushVectorGridPos * _squaresToTravel;

            Dev.Log("Knockback", "(xPush * _squaresToTravel)", pushVectorGridPos.x * _squaresToTravel, "(zPush * _squaresToTravel)", pushVectorGridPos.z * _squaresToTravel);

            knockedBack = true;
            KnockedBack();

            // Starting on the current tile makes the first travel step snap at once and fetch a
            // real next tile.
            nextKnockbackSquare = transform.position.AsGridPosition();
            InstantFacePosition(_pushAwayFromPosition);
        }

        /// <summary>
        /// Deals damage equal to the squares still left to the destination, plus the blocker's
        /// extra impact damage. With 3 left against a wall adding 2, the damage is 5. With nothing
        /// left the object just recovers. Either way, KnockbackEnds runs last.
        /// </summary>
        public void StopKnockbackAndTakeDamage(KnockbackResult _result)
        {
            int stationaryKnockbackLeftToGo = this.GetKnockbackLeftToGo();
            if (stationaryKnockbackLeftToGo > 0)
            {
                float stationaryKnockbackLeftToGoFloat = stationaryKnockbackLeftToGo;
                float magnitude = 0.25f;
                float roughness = 0.175f;
                // Camera shake grows with the remaining squares: 4 left gives magnitude 1.0 and
                // roughness 0.7.
                Managers.Camera.ScreenshakeByValues(stationaryKnockbackLeftToGoFloat * magnitude, stationaryKnockbackLeftToGoFloat * roughness);

                PlayKBImpactEffects();

                Managers.Events.SetUnimportantColour();

                 
                Managers.Events.Log(displayName, "hit something with", stationaryKnockbackLeftToGo, "knockback left");
                Dev.Log("Knockback", "hit solid, damage to take: ", stationaryKnockbackLeftToGo.ToString());

                ActiveObject knockbackTaker = _result.objectHit as ActiveObject;
                Collider col = _result.objectHit as Collider;

                // A bare collider, such as a RiotBlock, is resolved to the ActiveObject above it
                // so that its extra impact damage still counts.
                if(knockbackTaker == null && col != null)
                {
                    knockbackTaker = col.gameObject.GetComponentInParent<ActiveObject>();
                }
                if(knockbackTaker != null && knockbackTaker.extraImpactDamage > 0)
                {
                    stationaryKnockbackLeftToGo += knockbackTaker.extraImpactDamage;

                    Managers.Events.Log(knockbackTaker.displayName, "added", knockbackTaker.extraImpactDamage, "extra impact damage");
                }

                // Hitting a ThrowableCover with 15 or more damage unlocks an achievement.
                if(knockbackTaker is ThrowableCover && stationaryKnockbackLeftToGo >= 15)
                {
                    //Give achievement for putting extra knockback on a Riot block as it hits
                    Managers.Steam.SetAchievement("ACH_RIOT_BLOCK");
                }
                TakeKnockbackDamage(stationaryKnockbackLeftToGo);
                KnockedIntoWall(_result);
            }
            else
            {
                KnockBackRecover();
            }
            KnockbackEnds();
        }

        protected virtual void PlayKBImpactEffects()
        {
            // Changes the time scale and plays the impact sound after a 0.05-second delay.
            Managers.Time.ChangeTimeScale(0.10f, 0f, 1f, 0.05f);
            Managers.Sound.PlaySoundDelayed(Managers.Sound.KBImpactSound, transform.position, 0.05f, SoundType.Gameplay);
        }
        #endregion
    
        public void TakeDamageAndKnockback(int _damage, int _knockback, GridPosition _sourcePosition, Person _damageDealer = null, bool _ignoreArmour = false)
        {
            TakeDamageAndKnockback(_damage, _knockback, _sourcePosition.AsVector3(), _damageDealer, _ignoreArmour);
        }

        /// <summary>
        /// Dead objects ignore the whole call. Otherwise the order is: transference, damage, a
        /// knockback report for certain last actors, knockback, an instruction for pushes over one
        /// square, then the reaction hook. Knockback still applies to an object killed by the
        /// damage step.
        /// </summary>
        public virtual void TakeDamageAndKnockback(int _damage, int _knockback, Vector3 _sourcePosition, Person _damageDealer, bool _ignoreArmour = false)
        {
            if (Alive())
            {
                // Try to pass the damage and knockback on to a transference object instead.
                if (TransferenceObject.TryTransferDamageAndKnockback(this, _damage, _knockback, _sourcePosition, _damageDealer, _ignoreArmour))
                {
                    return;
                }

                Dev.Log("BlastTwice", "TakeDamageAndKnockback called for", displayName);

                TakeDamage(_damage, _sourcePosition, _damageDealer, _ignoreArmour);

                var lastPerson = CharacterNames.None;

                // No one may have acted yet, so the character stays None in that case.
                if (Managers.Turn.lastPersonToAct != null)
                {
                    lastPerson = Managers.Turn.lastPersonToAct.classSO.character;
                }

                if (lastPerson == CharacterNames.RiotPriest)
                {
                    Managers.Message.SendMessage("PriestKnockback", _knockback.ToString());
                }
                else if (lastPerson == CharacterNames.WitchCop)
                {
                    Managers.Message.SendMessage("WitchKnockback", _knockback.ToString());
                }

                // Runs after the damage, so TakeKnockback's flinch only happens if the object
                // survived that damage.
                TakeKnockback(_sourcePosition, _knockback);


                if (_knockback > 1)
                {
                    Managers.Instructions.HandleMessage(InstructionManager.knockbackTakenMessage);
                }

                ReactToDamageFrom(_damageDealer, _damage);
            }
        }

        protected virtual void ReactToDamageFrom(Person _damageDealer, int _damage)
        {
        }

        public virtual void TurnToFacePosition(GridPosition _position)
        {

        }

        public virtual void InstantFacePosition(Vector3 _position)
        {

        }

        public void InstantFacePosition(GridPosition _position)
        {
            InstantFacePosition(_position.AsVector3());
        }

        /// <summary>
        /// Tests the live transform position, not the grid tile, so mid-step positions over an edge
        /// count as airborne.
        /// </summary>
        protected bool IAmOverGround()
        {
            return Dev.PositionIsOnGround(transform.position);
        }

        public virtual bool IAmOnGround()
        {
            return IAmOverGround();
        }

        public virtual void SaveData(SaveSystem.IDataBlockRecorder writer)
        {
            // Level-editor saves skip runtime stats, so loading them falls back to the defaults
            // below.
            if (!Managers.Save.inLevelEditor)
            {
                writer.WriteComment("ActiveObject");
                writer.WriteData("currentHealth", currentHealth);
                writer.WriteData("currentArmour", currentArmour);
                writer.WriteData("maxHealth", maxHealth);
                writer.WriteData("secondsTilDestroy", secondsTilDestroy);
            }
        }

        public virtual void LoadData(SaveSystem.DataBlock data)
        {
            // Each default matches the field's initial value, so data missing from a save leaves
            // the object as freshly constructed.
            currentHealth = data.GetIntValueOrDefault("currentHealth", 1);
            Dev.Log("PlantHealth", gameObject.name, "loaded health", currentHealth);
            currentArmour = data.GetIntValueOrDefault("currentArmour", 0);
            maxHealth = data.GetIntValueOrDefault("maxHealth", 1);
            secondsTilDestroy = data.GetFloatValueOrDefault("secondsTilDestroy", -1f);
        }

        public virtual void FinishLoadingData()
        {
        }
    }
}
