/*
 * Controls one unit on the tactical grid. It clones per-person abilities from its class data,
 * tracks physical state, mana, action points and conditions, and moves the unit along a path on
 * each physics step. Awake builds the condition set, the animator wrapper, the abilities and the
 * perk set, Start applies the costume, and SetStartingData later fills stats from ClassData and,
 * for wizards, from perks. In game, intro or speech mode, Update runs conditions, pending
 * resurrection, footsteps, ability updates, interrupted-movement recovery and forecast-damage
 * previews, while FixedUpdate advances the path through FollowPath. Movement state can be copied
 * into the interrupted* fields and resumed later, and SaveData and LoadData write and read the
 * same keys.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Ink.Runtime;
using Wizards.SaveSystem;
using Wizards.Interactive;
using Wizards.AI;
using Wizards.Perks;
using Wizards.Animation;
using System.Linq;
using Wizards.Effects;
using Wizards.LevelBuilding;

namespace Wizards.People
{
    /// <summary>
    /// Base behaviour for a unit, with is-checks against Wizard, Enemy and DruidWizard switching on
    /// rules for only those kinds; IBeforeDestroy is met by removing attached particle effects.
    /// </summary>
    public class Person : TargetableObject, IBeforeDestroy
    {
        /// <summary>
        /// Side this unit is on; SetStartingData may overwrite it from a matching
        /// AllegianceSwitcher, LoadData restores the saved value, and TakeDamage compares it with
        /// the attacker's for the Rabid check.
        /// </summary>
        public Allegiance allegiance;
        /// <summary>
        /// Must reference a child of this instance; Awake records its local position and rotation
        /// so Update can put it back whenever it is not drawn at a preview position.
        /// </summary>
        public PersonArtPrefab myArtPrefab;
        Vector3 artPrefabOriginalPosition;
        Quaternion artPrefabOriginalRotation;

        /// <summary>
        /// When set, Start skips the costume manager, so the art prefab already on the object stays
        /// in use.
        /// </summary>
        [Tooltip("Ignore player's chosen costume. Used for dream variants that wear a specific costume.")]
        public bool ignoreCostume = false;

        /// <summary>
        /// Supplies health, mana, armour, stability, move range, action points, abilities and
        /// behaviour flags; it is read without null checks from Awake onward, so it must be
        /// assigned before the object wakes.
        /// </summary>
        public ClassData classSO;

        /// <summary>
        /// Seconds left before a pending resurrection; any value at or below zero means none is
        /// pending, which is what PendingResurrection tests.
        /// </summary>
        float secondsTilResurrected = -1;
        bool resurrectWithHalfHealth;

        /// <summary>
        /// Snapshot of a walk that was cut short; interruptedDestination equal to Dev.nullVector
        /// means nothing is waiting to be resumed, and interruptedCover means the unit goes back
        /// into cover instead of walking.
        /// </summary>
        Vector3 interruptedDestination;
        float interruptedMoveSpeed;
        AbilitySO interruptedMovingAbility;
        bool interruptedCover;

        /// <summary>
        /// Delay after an interruption before cover or the saved walk is resumed; while it runs,
        /// Update keeps telling the turn manager this unit is still acting.
        /// </summary>
        ManualTimer interruptedTimer = new ManualTimer(0.3f);
        /// <summary>
        /// Interval between footstep sounds while a path is being followed.
        /// </summary>
        ManualTimer footstepTimer = new ManualTimer(0.15f);

        /// <summary>
        /// While set, UpdateAnimation leaves the animator alone and no footsteps play; SetMyPath
        /// and OnArrive clear it.
        /// </summary>
        [System.NonSerialized]
        public bool moveWithoutAnimation = false;

        public bool skipPerks;
        public bool skipPerkWarnings;

        public override bool CanSwap { get { return true; } }

        /// <summary>
        /// Armour at level start comes straight from class data; SetStartingData copies it into
        /// currentArmour.
        /// </summary>
        public override int InitialArmour { get { return classSO.armour; } }

        public float defaultMoveSpeed = 5;
        /// <summary>
        /// IAmOnGround reports false while this timer has started but not completed, so the unit
        /// cannot act during that time.
        /// </summary>
        public ManualTimer heliDropTimer = new ManualTimer(0);

        public int mana;

        public string description
        {
            get
            {
                return classSO.description;
            }
        }

        protected PersonAnimator humanAnimator;

        /// <summary>
        /// Holds standingString, downString or coverString; it is compared as text by animation,
        /// cover and ability checks and saved unchanged.
        /// </summary>
        public string physicalState = "";

        public bool PendingResurrection { get { return secondsTilResurrected > 0; } }

        /// <summary>
        /// Class stability minus one per Unsteady stack, with no lower limit; for example class
        /// stability 3 with an Unsteady count of 2 gives 1, and a count of 5 gives -2.
        /// </summary>
        public override int stability
        {
            get
            {
                Condition unsteadyCondition = conditions.GetCondition("Unsteady");
                if (unsteadyCondition == null)
                {
                    return classSO.stability;
                }
                return classSO.stability - unsteadyCondition.count;
            }
        }

        protected string standingString = "standing";
        protected string downString = "down";
        public string coverString = "cover";

        /// <summary>
        /// Path being followed, or null when standing still; IsMoving, footsteps, animation and
        /// FollowPath all key off it being non-null.
        /// </summary>
        protected IPath myPath;

        protected bool arrived = false;
        /// <summary>
        /// Index of the corner being walked toward; values run from 0 to myPath.Count, where Count
        /// itself means heading for myDestination.
        /// </summary>
        protected int nextCorner = 0;
        /// <summary>
        /// Speed for the current walk; reset to defaultMoveSpeed on arrival and whenever a walk is
        /// interrupted.
        /// </summary>
        float moveSpeed;

        /// <summary>
        /// Ability that started the current walk; on arrival a living unit calls its
        /// DoSomethingOnArrival, and null means nothing runs.
        /// </summary>
        AbilitySO currentMovingAbility;
        public Vector3 myDestination;

        /// <summary>
        /// Per-person clones of ability assets; CreateAbilities treats whatever is in the list as
        /// old copies, carries their scene references over to fresh clones and destroys them.
        /// </summary>
        public List<AbilitySO> abilityInstanceList;

        public Move moveAbility;
        /// <summary>
        /// Planned action shown to the player during the wizard turn or foresee phase; StartOfTurn
        /// drops it for a unit that can act, and LoadData restores it by class name.
        /// </summary>
        public PredictedAbilitySO predictedAbility;
        /// <summary>
        /// The selection is stored as a class name, not a reference, so it survives CreateAbilities
        /// replacing the instances; SelectedAbility looks the name up on every read.
        /// </summary>
        string selectedAbilityClassName;

        public bool canHighlightSelectedAbilityPositions = true;

        /// <summary>
        /// Refilled from class data by ThingsToResetAtStartOfTurn; CanAffordAbility compares it
        /// with each ability's action point cost.
        /// </summary>
        public int actionPointsRemaining;
        public int abilitiesUsedThisTurn;

        [System.NonSerialized]
        public bool anyActionTaken;
        [System.NonSerialized]
        public bool isReinforcement;

        /// <summary>
        /// Stays idle at -1 or below; once Update counts it down to zero or less,
        /// justMovedCountdown is set to 2 and FixedUpdate then counts that down one per physics
        /// step.
        /// </summary>
        public float secondsUntilRegisterMovement = -1;

        protected PerkSet perks;

        public ConditionSet conditions { get; private set; }

        public virtual PersonAnimator myAnimator { get { return humanAnimator; } }
        protected Collider myCollider;

        /// <summary>
        /// Also true while following any path, including a death slide.
        /// </summary>
        public override bool IsMoving { get { return base.IsMoving || myPath != null; } }

        public bool turnCompleted;

        bool deathSliding = false;

        [System.NonSerialized]
        public bool deadAtStartOfLevel = false;

        /// <summary>
        /// Set while the cover animation plays so UpdateAnimation sends one explicit idle on the
        /// first frame after cover ends.
        /// </summary>
        bool wasCrouchedLastFrame;

        /// <summary>
        /// Base units are always seen; a wizard that returns false gets an Unseen item in its hover
        /// panel.
        /// </summary>
        public virtual bool SeenByAI { get { return true; } }

        /// <summary>
        /// True when a name is stored but no current ability has it, for example after that ability
        /// was removed from the list.
        /// </summary>
        public bool SelectedAbilityMissing { get { return SelectedAbility == null && selectedAbilityClassName != null; } }

        public AbilitySO SelectedAbility
        {
            get { return GetAbilityByClassName(selectedAbilityClassName); }
            // A non-null value also tells the control manager a wizard ability was selected;
            // clearing does not notify, and SetSelectedAbilityClassName changes the name with no
            // notification at all.
            set
            {
                if (value != null)
                {
                    selectedAbilityClassName = value.AbilityClassName;
                    Managers.Control.SelectedWizardAbility();
                }
                else
                {
                    selectedAbilityClassName = null;
                }
            }
        }

        public void SetSelectedAbilityClassName(AbilitySO _ability)
        {
            selectedAbilityClassName = _ability != null ? _ability.AbilityClassName : null;
        }

        /// <summary>
        /// False only during a deploy turn, for a unit that has a Reposition ability and a preview
        /// position set; every other case counts as deployed.
        /// </summary>
        public bool IsDeployed
        {
            get
            {
                if (!PreviewPositionSet || !Managers.Turn.IsDeployTurn() || !HasAbilityOfType<Reposition>())
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// When set together with a preview position, Update draws the art model at that position;
        /// Update clears it as soon as either condition lapses, provided there is an art prefab.
        /// </summary>
        public bool showModelAtPreviewPosition { get; private set; }

        /// <summary>
        /// Rotation captured by RetainRotation and reapplied by FinishLoadingData; null leaves
        /// whatever rotation loading produced.
        /// </summary>
        System.Nullable<Quaternion> retainedRotation = null;

        /// <summary>
        /// Stops the gunpoint achievement check in Update from firing more than once per turn;
        /// ThingsToResetAtStartOfTurn clears it.
        /// </summary>
        bool triggeredGunpointAchievement = false;

        public override bool HidePersonUI
        {
            get
            {
                // && binds tighter than ||, so the UI hides when the model is drawn at a preview
                // position, when the AI cannot target this unit, or while it is not deployed.
                return PreviewPositionSet && showModelAtPreviewPosition || !AICanTarget || !IsDeployed;
            }
        }

        LineOfSightBeam _sightBeam;

        public LineOfSightBeam SightBeam
        {
            get
            {
                 // Built on first use as a child of this object; OnDisable destroys it and nulls
                 // the field so the next access builds a new one.
                 if (_sightBeam == null)
                { 
                    _sightBeam = Instantiate(Managers.Effects.lineOfSightBeamPrefab, transform).GetComponent<LineOfSightBeam>();
                }
                return _sightBeam;
            }
        }

        public GameObject myMuzzle
        {
            get
            {
                if (myArtPrefab == null)
                {
                    return null;
                }
                return myArtPrefab.muzzle;
            }
        }

        /// <summary>
        /// -1 selects the default laserSight; an index inside otherLaserSights selects that entry,
        /// and an out-of-range index falls back to the default.
        /// </summary>
        protected int laserSightIndex = -1;

        public virtual LaserSightEffect myLaserSight
        {
            get
            {
                if (myArtPrefab == null)
                {
                    return null;
                }
                if (laserSightIndex >= 0 && myArtPrefab.otherLaserSights != null && myArtPrefab.otherLaserSights.Count > laserSightIndex)
                {
                    return myArtPrefab.otherLaserSights[laserSightIndex];
                }
                return myArtPrefab.laserSight;
            }
        }

        /// <summary>
        /// Holds at most one effect per source prefab, matched through the PoolableObject that each
        /// effect records as createdFrom.
        /// </summary>
        List<ContinuousParticleEffect> attachedPFX = new List<ContinuousParticleEffect>();

        protected override void Awake()
        {
            if (myArtPrefab != null)
            {
                // A reference to the prefab asset itself is logged as an error, but setup
                // continues with whatever transform it points at.
                if (Dev.GameObjectIsPrefabReference(myArtPrefab.gameObject))
                {
                    Dev.LogError("Person", name, ": myArtPrefab needs to target a child of this instance, not the prefab itself.");
                }
                artPrefabOriginalPosition = myArtPrefab.transform.localPosition;
                artPrefabOriginalRotation = myArtPrefab.transform.localRotation;
            }
            conditions = new ConditionSet(this);

            base.Awake();
            physicalState = standingString;
            myAudioSource = GetComponent<AudioSource>();
            myCollider = GetComponent<Collider>();
            myDestination = transform.position;
            myPath = null;
            moveSpeed = defaultMoveSpeed;
            // Without a child Animator, humanAnimator stays null, and any later animation call
            // through myAnimator would then fail.
            Animator animator = GetComponentInChildren<Animator>();
            if (animator != null)
            {
                humanAnimator = new PersonAnimator(animator);
            }
            else
            {
                Debug.LogErrorFormat("Person has no Animator in children: {0}", name);
            }

            // Abilities are built before the PerkSet exists; perks are applied later, from
            // SetStartingData.
            CreateAbilities();
            perks = new PerkSet(this);
            currentMovingAbility = null;
            // No interrupted walk is pending; RestoreDestinationIfNeeded ignores Dev.nullVector.
            interruptedDestination = Dev.nullVector;
            interruptedMoveSpeed = defaultMoveSpeed;
            interruptedMovingAbility = null;
            interruptedTimer.Stop();
            // CancelAttack is virtual and empty here, so this only does something in classes that
            // override it.
            CancelAttack();
            // A freshly woken unit counts as having finished its turn, so CanUseAbility returns
            // false until StartOfTurn clears the flag.
            turnCompleted = true;
            triggeredGunpointAchievement = false;
        }

        protected virtual void Start()
        {
            if (!ignoreCostume) {
                Managers.Characters.SetCostumeArtPrefab(this);
            }
        }

        public void OnBeforeDestroy()
        {
            // Stops and forgets every attached effect before the object is destroyed.
            RemoveAllPFX();
        }

        protected override void Update()
        {
            base.Update();

            UpdateAnimation();

            // Dead units get no collider outside the level editor; in the editor every unit keeps
            // one.
            myCollider.enabled = Alive() || Mode.LevelEditor();

            if (Mode.Game() || Mode.LevelIntro() || Mode.GameSpeech())
            {
                conditions.Update();

                // Counts down a pending resurrection and keeps signalling the turn manager. If the
                // unit is still alive when the count ends, it is rearmed for three frames' worth
                // of time instead, so Resurrect is only reached once the unit is down.
                if (secondsTilResurrected > 0)
                {
                    Managers.Turn.UnitIsActingSignal();
                    Dev.Log("ResTime", secondsTilResurrected);
                    secondsTilResurrected -= Time.deltaTime;
                    if (secondsTilResurrected <= 0)
                    {
                        if (Alive())
                        {
                            secondsTilResurrected = Time.deltaTime * 3;
                        }
                        else
                        {
                            Resurrect(resurrectWithHalfHealth);
                        }
                    }
                }
                // Footsteps play every 0.15 s while a path is followed, except for classes using
                // the speed multiplier or when moving without animation; in every other case the
                // timer is stopped so the next walk starts a fresh interval.
                if (myPath != null && !classSO.useLivSpeedMultiplier && !moveWithoutAnimation)
                {
                    if (!footstepTimer.started)
                    {
                        footstepTimer.Start();
                    }
                    if (footstepTimer.Complete)
                    {
                        Managers.Sound.PlayFootstep(transform.position);
                        footstepTimer.Start();
                    }
                }
                else if (footstepTimer.started)
                {
                    footstepTimer.Stop();
                }

                // Abilities get their per-frame update only in these modes; FixedUpdate has a
                // matching loop for physics steps.
                Dev.ForEachReversed(abilityInstanceList, (_ability) =>
                {
                    _ability.Update();
                });
                // Once the interrupt delay has passed and knockback is over, the unit either
                // returns to cover or resumes its saved walk. While still knocked back the timer
                // is left as it is, so the check runs again next frame.
                if (interruptedTimer.Complete)
                {
                    if (!knockedBack)
                    {

                        if (interruptedCover)
                        {
                            TakeCover();
                        }
                        else
                        {
                            RestoreDestinationIfNeeded();
                        }
                        interruptedTimer.Stop();
                    }
                }
                else if (interruptedTimer.started)
                {
                    Managers.Turn.UnitIsActingSignal();
                }
                // Only a unit able to take a turn redraws its prediction; the argument tells the
                // prediction whether it is the wizard turn rather than the foresee phase.
                if (CanTakeTurn())
                {
                    if (predictedAbility != null && (Managers.Turn.IsWizardTurn() || Managers.Turn.IsForeseePhase()))
                    {
                        predictedAbility.ShowPrediction(Managers.Turn.IsWizardTurn());
                    }
                }

                if (secondsUntilRegisterMovement > -1)
                {
                    secondsUntilRegisterMovement -= Time.deltaTime;
                    if (secondsUntilRegisterMovement <= 0f)
                    {
                        justMovedCountdown = 2;
                    }
                }

                // While nobody is acting, every enemy whose automatic prediction targets this unit
                // adds its damage to this unit's forecast. Abilities with ITargetVariableDamage
                // give a figure for this target, others their flat damage, and each
                // PredictedShootWizard prediction also counts toward the gunpoint total.
                int gunpointCount = 0;
                if (!Managers.Turn.GetUnitIsActing())
                {
                    foreach (var _enemy in Lists.Enemies)
                    {
                        if (_enemy.predictedAbility != null && _enemy.predictedAbility.automaticPredictedDamage && _enemy.predictedAbility.plannedTarget == this)
                        {
                            if (_enemy.predictedAbility is ITargetVariableDamage foreseeableDamageVariableTarget)
                            {
                                PreviewForseePhaseDamage(foreseeableDamageVariableTarget.GetDamageForTarget(this));
                            }
                            else
                            {
                                PreviewForseePhaseDamage(_enemy.predictedAbility.damage);
                            }
                            if (_enemy.predictedAbility is PredictedShootWizard)
                            {
                                gunpointCount++;
                            }
                        }
                    }
                }
                // Four or more planned shots on one wizard while idle in game mode unlocks the
                // achievement, at most once per turn.
                if (Mode.Game() && !Managers.Turn.GetUnitIsActing() && gunpointCount >= 4 && this is Wizard && !triggeredGunpointAchievement)
                {
                    Managers.Steam.SetAchievement("ACH_GUNPOINT");
                    triggeredGunpointAchievement = true;
                }
            }

            if (myArtPrefab != null)
            {
                // Previewing draws the model at the preview square, facing the nearest door;
                // otherwise the model snaps back to the offsets saved in Awake.
                if (PreviewPositionSet && showModelAtPreviewPosition)
                {
                    // The art is a child, so the world preview position is converted into this
                    // object's local space.
                    myArtPrefab.transform.localPosition = transform.InverseTransformPoint(PreviewedPosition);
                    Dev.LookAtNearestDoor(myArtPrefab);
                }
                else
                {
                    myArtPrefab.transform.localPosition = artPrefabOriginalPosition;
                    myArtPrefab.transform.localRotation = artPrefabOriginalRotation;
                    showModelAtPreviewPosition = false;
                }
            }
        }
        /// <summary>
        /// Clears only this unit's own planned action, if it has one.
        /// </summary>
        public void ClearPredictions()
        {
            if (predictedAbility != null)
            {
                predictedAbility.ClearPrediction();
            }
        }

        protected override void TravelDueToKnockback()
        {
            base.TravelDueToKnockback();
            // After being pushed, a mildfire tile under the unit applies its effect.
            CheckForMildfire();
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            // Path following and ability physics run only in game, intro or speech modes; in any
            // other mode a speed-multiplier class has its animator speed reset to 1.
            if (Mode.Game() || Mode.LevelIntro() || Mode.GameSpeech())
            {
                FollowPath();

                Dev.ForEachReversed(abilityInstanceList, (_ability) =>
                {
                    _ability.FixedUpdate();
                });
            }
            else if (classSO.useLivSpeedMultiplier)
            {
                myAnimator.SetAnimatorSpeed(1);
            }

            // justMovedCountdown falls by one per physics step in every mode, down to zero.
            if (justMovedCountdown > 0)
            {
                Dev.Log("JustMoved", new object[3] { displayName, "reducing justmoved", justMovedCountdown });
                justMovedCountdown--;
            }
        }

        protected virtual void OnDestroy()
        {
            // Destroys each ability clone this person owns, from the last index down; conditions
            // is null if Awake never ran, so it is checked with ?.
            for (int i = abilityInstanceList.Count - 1; i >= 0; i--)
            {
                Destroy(abilityInstanceList[i]);
            }
            
            conditions?.ClearAll();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Registers in the global people list while enabled; OnDisable removes it again.
            Lists.AddPerson(this);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // The beam is deactivated before Destroy because Unity only carries out Destroy at the
            // end of the frame.
            if (_sightBeam != null)
            {
                _sightBeam.gameObject.SetActive(false);
                Destroy(_sightBeam.gameObject);
                _sightBeam = null;
            }
            Lists.RemovePerson(this);
        }

        public override void StartOfLevel()
        {
            base.StartOfLevel();
            // GetNewName returns the current name here, so only subclasses that override it rename
            // the unit at level start.
            displayName = GetNewName();
            myHealthUI.UpdateName();
            foreach (AbilitySO _ability in abilityInstanceList)
            {
                _ability.StartOfLevel();
            }
            // Uses the same reset as StartOfTurn, so the first turn starts with full action points
            // and per-turn ability state.
            ThingsToResetAtStartOfTurn();
        }

        protected virtual string GetNewName()
        {
            return displayName;
        }

        /// <summary>
        /// Separate pass from StartOfLevel that lets each ability take its own start-of-level
        /// action.
        /// </summary>
        public virtual void StartOfLevelActions()
        {
            foreach (AbilitySO _ability in abilityInstanceList)
            {
                _ability.StartOfLevelAction();
            }
        }

        public virtual void StartOfTurn()
        {
            // Order: leave cover, reset counters and abilities, let conditions move to the new
            // turn, then open the turn. A unit able to act drops its old prediction and gains
            // class mana per turn; one that cannot act keeps its prediction and gets no mana.
            StandUp();
            ThingsToResetAtStartOfTurn();
            conditions.HandleNewTurn();

            turnCompleted = false;
            if (CanTakeTurn())
            {
                if (predictedAbility != null)
                {
                    Dev.Log("ReplanBreach", displayName, "clearing predicted ability at start of turn, was", predictedAbility, Managers.Turn.state);
                    predictedAbility = null;
                }
                AddMana(classSO.manaPerTurn, true);
            }
        }

        public virtual void ThingsToResetAtStartOfTurn()
        {
            // Called both at level start and at every turn start; it also clears the gunpoint
            // achievement flag for the new turn.
            abilitiesUsedThisTurn = 0;
            actionPointsRemaining = classSO.actionPointsPerTurn;
            foreach (AbilitySO _ability in abilityInstanceList)
            {
                _ability.StartOfTurn();
            }
            triggeredGunpointAchievement = false;
        }

        public bool AnyForeseeableConditions()
        {
            return conditions.HasForseeableConditions();
        }

        public int GetForseeableConditionDamage()
        {
            return conditions.GetForseeableConditionDamage();
        }

        public virtual void EndOfTurn()
        {
            conditions.HandleEndOfTurn();
        }

        public virtual bool CanTakeTurn()
        {
            return IsAbleToAct();
        }

        public virtual void OnEndOfForeseePhase()
        {
            conditions.HandleEndOfForeseePhase();
        }

        /// <summary>
        /// Returns a queued action that applies end-of-foresee-phase condition effects when the
        /// queue reaches it, not right away.
        /// </summary>
        public IActionQueueEntry GetForeseeableConditionQueueEntry()
        {
            Dev.Log("PoisonDMG", displayName, "getting foreseeable queue entry");
            return new ForeseeableConditionActionQueueEntry(this);
        }

        /// <summary>
        /// Holds only the person. PerformAction skips a person whose object is gone or inactive,
        /// runs the foresee-phase condition step only when such conditions exist, and always
        /// returns true.
        /// </summary>
        struct ForeseeableConditionActionQueueEntry : IActionQueueEntry
        {
            readonly Person person;

            public ForeseeableConditionActionQueueEntry(Person _enemy)
            {
                person = _enemy;
                Dev.Log("PoisonDMG", "foreseeable queue entry created for", person.displayName);
            }

            public bool PerformAction()
            {
                Dev.Log("PoisonDMG", "PerformAction for", person.displayName);
                if (person != null
                    && person.gameObject != null
                    && person.gameObject.activeInHierarchy)
                {
                    if (person.AnyForeseeableConditions())
                    {
                        person.OnEndOfForeseePhase();
                    }
                }
                return true;
            }
        }

        public override void EnterGameplayMidTurn()
        {
            // Moves the object under the level's people container before the base class handles
            // joining mid-turn.
            transform.SetParent(Managers.Level.peopleContainer);
            base.EnterGameplayMidTurn();
        }


        // PERKS ==============================================================================================================

        public void AddPerk(CharacterPerk _perk)
        {
            // Perk storage and queries are handed to the PerkSet built in Awake.
            perks.AddPerk(_perk);
        }

        public bool HasPerk(CharacterPerk _perk)
        {
            return perks.HasPerk(_perk);
        }

        public bool HasPerk<T>() where T : CharacterPerk
        {
            return perks.HasPerk<T>();
        }

        public bool HasSpecialPerk(string saveName)
        {
            // Looks a perk up by its save name text instead of by type.
            return perks.HasSpecialPerk(saveName);
        }

        // CALCULATED STATS ==============================================================================================================

        protected override void SetStartingData()
        {
            Dev.Log("Premonition", "SetStatsFromClassAndPerks", name);
            // Stats come from class data first; for wizards, perks are applied next, and
            // SetHealthToMax runs after them, so any change they make to maximum health is
            // reflected in starting health.
            maxHealth = classSO.health;
            mana = classSO.mana;
            currentArmour = InitialArmour;
            if (this is Wizard)
            {
                ApplyPerks();
            }
            SetHealthToMax();

            foreach (AbilitySO ability in abilityInstanceList)
            {
                // Lets each ability load the prefabs it will need before play.
                ability.PreloadPrefabs();
            }

            // Each condition listed in the class data starts with one stack.
            foreach (Condition preadded in classSO.preExistingConditions)
            {
                conditions.AddCondition(preadded.SaveName, 1);
            }

            // The first switcher whose category matches this prefab's save category decides the
            // allegiance; later matches are ignored.
            foreach (AllegianceSwitcher _switcher in Lists.AllegianceSwitchers)
            {
                if (_switcher.categoryToSwitch == GetComponent<PrefabSaveBehaviour>().category)
                {
                    allegiance = _switcher.allegianceToSwitchTo;
                    break;
                }
            }

            // A unit placed dead starts at zero health, lying down, with its health UI showing it
            // as already dead.
            if (deadAtStartOfLevel)
            {
                currentHealth = 0;
                physicalState = downString;
                if (myHealthUI != null)
                {
                    myHealthUI.LoadedAlreadDead();
                }
                UpdateAnimation();
            }
        }

        /// <summary>
        /// Used during level transitions, where only the dead-at-start state is reapplied and stats
        /// are left alone.
        /// </summary>
        public virtual void SetStartingStateInLevelTransition()
        {
            if (deadAtStartOfLevel)
            {
                currentHealth = 0;
                physicalState = downString;
                UpdateAnimation();
            }
        }

        public void ApplyPerks()
        {
            // Chooses whose perks apply (the class's own character, or getPerksFromCharacter when
            // it is not None), then the pool: temporary or acquired perks, or every perk for
            // hasAllPerks classes. Enabled perks for that character are added, followed by the
            // level's single-level perks for the same character.
            if (!skipPerks) {
                Dev.Log("AllPerks", "apply perks for", gameObject.name);
                CharacterNames perkCharacter = Managers.Characters.GetCharacterName(classSO);
                if (classSO.getPerksFromCharacter != CharacterNames.None)
                {
                    perkCharacter = classSO.getPerksFromCharacter;
                }

                IEnumerable<CharacterPerk> perksToApply = Managers.Perks.UseTemporaryPerks ? Managers.Perks.TemporaryAcquiredPerks : Managers.Perks.AcquiredPerks;

                if (classSO.hasAllPerks)
                {
                    Dev.Log("AllPerks", "hasAllPerks");
                    perksToApply = Managers.Perks.AllPerks;
                    Dev.Log("AllPerks", perksToApply);
                }

                foreach (CharacterPerk p in perksToApply)
                {
                    if (p.ApplicableCharacter == perkCharacter && !p.disabled)
                    {
                        Dev.Log("AllPerks", "adding", p);
                        p.AddPerkToWizard(this);
                    }
                }
                foreach (SingleLevelCharacterPerk p in Managers.Level.singleLevelPerks)
                {
                    if (p.applicableCharacter == perkCharacter)
                    {
                        Dev.Log("AllPerks", "adding single level perk:", p);
                        p.AddPerkToWizard(this);
                    }
                }
            }
        }

        public int NumberOfPerksForAbility(AbilitySO ability)
        {
            return perks.NumberOfPerksForAbility(ability);
        }
        
        /// <summary>
        /// The base rule only forbids abilities after the turn is completed; it ignores which
        /// ability is asked about.
        /// </summary>
        public virtual bool CanUseAbility(AbilitySO _ability)
        {
            return !turnCompleted;
        }

        protected virtual void CreateAbilities()
        {
            // Rebuilds abilityInstanceList: old entries are indexed by class name, keeping the
            // first copy and logging duplicates, the list is cleared, then clones are added in
            // order: move, the tape ability for wizards when commentary is on, and each class
            // ability.
            Dev.Log("AbilityCreation", gameObject.name, "creating abilities");

            Dictionary<string, AbilitySO> existingAbilities = new Dictionary<string, AbilitySO>();
            
            foreach (AbilitySO ability in abilityInstanceList)
            {
                if (ability != null)
                {
                    Dev.Log("AbilityCreation", "adding existing ability to list", ability);
                    if (existingAbilities.ContainsKey(ability.AbilityClassName))
                    {
                        Dev.LogError("AbilityCreation", name, "has multiple abilities with the same name:", ability.AbilityClassName, "ignoring additional copy");
                    }
                    else
                    {
                        existingAbilities.Add(ability.AbilityClassName, ability);
                    }
                }
            }
            abilityInstanceList.Clear();

            // Since the list was just cleared, the move ability is always the first entry.
            moveAbility = (Move)AddAbilityAndCopyReferences(Managers.Prefab.moveAbilityMaster, existingAbilities);
            // SetMoveRange writes to moveAbility, so it has to come after this assignment.
            SetMoveRange(classSO.moveRange);

            if (this is Wizard && Managers.Options.CommentaryEnabled)
            {
                AddAbilityAndCopyReferences(Managers.Prefab.throwTapePlayerMaster, existingAbilities);
            }

            foreach (AbilitySO _ability in classSO.abilityList)
            {
                if (_ability != null)
                {
                    Dev.Log("AbilityCreation", "creating abiilty from", _ability);

                    AddAbilityAndCopyReferences(_ability, existingAbilities);
                }
                else
                {
                    // Null entries in the class ability list are logged and skipped, and the rest
                    // are still built.
                    Dev.Log("AbilityCreation", "couldn't create abiilty from", _ability);

                    Dev.LogError("ClassData", "Null ability in ClassData:", classSO.className);
                }
            }

            // Old instances are destroyed only after every new clone has had a chance to copy
            // their scene references.
            foreach (AbilitySO _ability in existingAbilities.Values)
            {
                Destroy(_ability);
            }
        }

        private AbilitySO AddAbilityAndCopyReferences(AbilitySO _master, Dictionary<string, AbilitySO> _existingAbilities)
        {
            // Clones the master; if an old instance with the same class name was indexed, its
            // scene references are copied into the clone.
            AbilitySO abilityCopy = AddAbilityFromMasterAsset(_master);
            if (_existingAbilities.ContainsKey(_master.AbilityClassName))
            {
                abilityCopy.CopySceneReferences(_existingAbilities[_master.AbilityClassName]);
            }
            return abilityCopy;
        }

        /// <summary>
        /// Only add the ability if there are no abilities of the same class already added
        /// </summary>
        public void AddAbilityIfNotPresent(AbilitySO _ability)
        {
            // Compares exact runtime types, so an ability of a derived type does not count as
            // already present.
            foreach (AbilitySO _existingAbility in abilityInstanceList)
            {
                if (_existingAbility.GetType() == _ability.GetType())
                {
                    return;
                }
            }
            AddAbilityFromMasterAsset(_ability);
        }

        public bool HasAbilityOfType<T>()
        {
            // Exact type match only; an ability whose type derives from T returns false here.
            foreach (AbilitySO _existingAbility in abilityInstanceList)
            {
                if (_existingAbility.GetType() == typeof(T))
                {
                    return true;
                }
            }
            return false;
        }

        public AbilitySO GetAbilityByClassName(string _abilityClassName)
        {
            // Returns null when no ability has that class name.
            return abilityInstanceList.FirstOrDefault(_abl => _abl.AbilityClassName == _abilityClassName);
        }

        public AbilitySO GetAbilityOfType<T>()
        {
            // Returns the first exact-type match in list order, or null; a derived type does not
            // match.
            foreach (AbilitySO _existingAbility in abilityInstanceList)
            {
                if (_existingAbility.GetType() == typeof(T))
                {
                    return _existingAbility;
                }
            }
            return null;
        }

        /// <summary>
        /// Copy and insert at a certain point in the abilitylist
        /// </summary>
        protected AbilitySO AddAbilityFromMasterAsset(AbilitySO _master, int _index)
        {
            Dev.Log("BlinkOut", "AddAbilityFromMasterAsset with _index", _master);
            if (_master == null)
            {
                Dev.LogError("master ability is null");
            }
            // Instantiate gives this person its own copy of the asset, which is then bound to this
            // person as user and named "ability name (person name)" before insertion.
            AbilitySO _abilityInstance = Instantiate(_master);
            Dev.Log("BlinkOut", "_abilityInstance crated for", displayName, _abilityInstance);
            _abilityInstance.user = this;
            _abilityInstance.name = _abilityInstance.displayName + "(" + displayName + ")";
            abilityInstanceList.Insert(_index, _abilityInstance);
            // The hook runs after the clone is in the list, so it can already see itself among the
            // person's abilities.
            _abilityInstance.OnInstantiateForPerson();
            return _abilityInstance;
        }

        public bool AnyAbilitiesAvailable()
        {
            // LeaveCover is excluded, so a unit whose only available ability is leaving cover
            // counts as having none.
            foreach (var _ability in abilityInstanceList)
            {
                if (_ability.IsAvailable() && !(_ability is LeaveCover))
                {
                    return true;
                }
            }
            return false;
        }

        public AbilitySO AddAbilityFromMasterAsset(AbilitySO _master)
        {
            Dev.Log("BlinkOut", "AddAbilityFromMasterAsset", _master);
            // Appends at the end of the list.
            return AddAbilityFromMasterAsset(_master, abilityInstanceList.Count);
        }

        protected void SetMoveRange(int _range)
        {
            moveAbility.range = _range;
        }

        public virtual void RemoveAbility(AbilitySO _ability)
        {
            // Only unlinks the ability from the list; the instance is not destroyed here.
            abilityInstanceList.Remove(_ability);
        }

        /// <summary>
        /// Show the squares that the wizard can target with the selected ability
        /// </summary>
        public void HighlightTargetablePositions(AbilitySO ability)
        {
            // Nothing is shown for a null ability, a dead unit, or while the turn manager is not
            // ready for wizard orders.
            if (ability != null)
            {
                if (Alive() && Managers.Turn.ReadyToReceiveWizardOrders())
                {
                    ability.HighlightPositionsTargetableWithAbility();
                }
            }
        }

        /// <summary>
        /// Show the positions that will be affected if the selected user does something on the currently highlighted position
        /// </summary>
        public void HighlightUseOnPosition(AbilitySO ability)
        {
            if (ability != null)
            {
                if (Alive())
                {
                    // Precise abilities get the raw cursor vector; the others work with the
                    // cursor's grid square and report whether it can be targeted.
                    Vector3 mousePositionVector = Managers.Control.CursorVectorPosition;

                    WizardPreciseAbility _wizPrecise = ability as WizardPreciseAbility;
                    if (_wizPrecise != null)
                    {
                        _wizPrecise.WizardPreviewUseOnPosition(mousePositionVector, gridPosition);
                    }
                    else
                    {
                        GridPosition _mouseGridPosition = mousePositionVector.AsGridPosition();
                        ability.WizardPreviewUseOnPosition(_mouseGridPosition, gridPosition);
                        bool _canBeTargeted = ability.CanTargetPosition(_mouseGridPosition);
                        // For a line-of-sight ability, the beam is drawn only when the square
                        // fails the normal check but would pass without line of sight, which shows
                        // what blocks the view.
                        ILineOfSightAbility _lineTest = ability as ILineOfSightAbility;
                        if (_lineTest != null)
                        {
                            if (_lineTest.useLineOfSight && !_canBeTargeted)
                            {
                                if (_lineTest.CanTargetPositionWithoutLineOfSight(_mouseGridPosition, _lineTest.lineOfSightSource))
                                {
                                    SightBeam.SetFromAndTo(_lineTest.lineOfSightSource, _mouseGridPosition, _lineTest.blockedByTargets, _lineTest.blockedByCover, _lineTest.blockedByShields);
                                }
                            }
                        }
                        // Move Preview
                        if (ability.IsAvailable() && _canBeTargeted)
                        {
                            if (ability.GetType() == typeof(Move))
                            {
                                Managers.Turn.SetPreview(this, ability, _mouseGridPosition);
                                SetPreviewPosition(_mouseGridPosition.AsVector3());
                            }
                            else if (ability is Reposition)
                            {
                                SetPreviewPosition(_mouseGridPosition.AsVector3());
                                showModelAtPreviewPosition = true;
                                Person _occupying = Dev.LivingPersonAtPosition(mousePositionVector);
                                if (_occupying != null)
                                {
                                    _occupying.SetPreviewPosition(transform.position);
                                    _occupying.showModelAtPreviewPosition = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        public bool NeedsToReact()
        {
            // Only the first IReactionAbility in list order counts. If it wants to react but the
            // unit cannot act, the reaction is cancelled and false is returned.
            IReactionAbility reactionAbility = abilityInstanceList.Select(_ab => _ab as IReactionAbility).ExcludeNull().FirstOrDefault();

            if (reactionAbility != null && reactionAbility.NeedToReact())
            {
                if (IsAbleToAct())
                {
                    return true;
                }
                else
                {
                    Dev.Log("ReactiveActions", name, "needs to react but unable to act, cancelling reaction");
                    reactionAbility.CancelReaction();
                }
            }
            return false;
        }

        public bool HasReactionAbility()
        {
            return abilityInstanceList.Any(_ab => _ab is IReactionAbility);
        }

        public void CancelReaction()
        {
            // Cancels every reaction ability, logging a warning only for those that were waiting
            // to react.
            foreach (IReactionAbility reactionAbilityCheck in abilityInstanceList.Select(_ab => _ab as IReactionAbility).ExcludeNull())
            {
                if (reactionAbilityCheck.NeedToReact())
                {
                    Dev.LogWarning("ReactiveActions", "Cancelling reaction", (reactionAbilityCheck as AbilitySO)?.AbilityClassName, "for", name);
                }
                reactionAbilityCheck.CancelReaction();
            }
        }

        public IActionQueueEntry GetReactionAction()
        {
            return new ReactionActionQueueEntry(this);
        }

        /// <summary>
        /// PerformAction returns false only when the reaction still wants to act after
        /// PerformReaction ran; a missing, inactive or unable person, or no pending reaction, all
        /// return true.
        /// </summary>
        struct ReactionActionQueueEntry : IActionQueueEntry
        {
            readonly Person person;

            public ReactionActionQueueEntry(Person _person)
            {
                person = _person;
            }

            public bool PerformAction()
            {
                if (person != null
                    && person.gameObject != null
                    && person.gameObject.activeInHierarchy
                    && person.IsAbleToAct())
                {
                    IReactionAbility reactionAbility = person.abilityInstanceList.Select(_ab => _ab as IReactionAbility).ExcludeNull().FirstOrDefault();

                    if (reactionAbility != null && reactionAbility.NeedToReact())
                    {
                        reactionAbility.PerformReaction();
                        return !reactionAbility.NeedToReact();
                    }
                }
                return true;
            }
        }

        public void TakeCover(bool _interrupt = false)
        {
            // Only living units take cover. The animator is told directly only when _interrupt is
            // true; otherwise UpdateAnimation picks the state up on the next Update.
            if (Alive())
            {
                physicalState = coverString;
                if (_interrupt)
                {
                    myAnimator.SetInCover(true);
                }
            }
        }

        /// <summary>
        /// Same length as interruptedTimer's initial duration; used as the delay for flinch and
        /// knockback interrupts.
        /// </summary>
        static readonly float flinchTime = 0.3f;

        public virtual void StandUp()
        {
            // Does nothing outside cover. A LeaveCover ability is removed and destroyed unless it
            // is in progress, then the unit is standing.
            if (physicalState == coverString)
            {
                LeaveCover _ability = (LeaveCover)GetAbilityOfType<LeaveCover>();
                if (_ability != null && !_ability.AbilityInProgress)
                {
                    _ability.RemoveAndDestroy();
                }
                Dev.Log("LivStand", displayName, "stood up");
                physicalState = standingString;
            }
        }

        public bool IsTakingCover() {
            return physicalState == coverString;
        }

        public bool GetMoveAvailable()
        {
            return moveAbility.IsAvailable();
        }

        public virtual void AutoSelectAbility()
        {

        }

        protected virtual bool CanRecalculatePlan()
        {
            return true;
        }

        public void UpdatePlanIfAble()
        {
            // Replans only when replanning is allowed, a plan exists and it is not being carried
            // out; a unit that can no longer take a turn has its plan cancelled instead.
            if (CanRecalculatePlan() && predictedAbility != null && !predictedAbility.AbilityInProgress)
            {
                if (CanTakeTurn())
                {
                    predictedAbility.UpdatePlan();
                }
                else
                {
                    predictedAbility.CancelPlan();
                }
            }
        }

        public void AllUnitsCompletedActing()
        {
            // Tells each ability that the acting phase is over.
            foreach (AbilitySO ability in abilityInstanceList)
            {
                ability.AllUnitsCompletedActing();
            }
        }

        public virtual void OnBeingTargeted(Person _attacker)
        {
        }

        public override void TakeDamage(int _damage, Vector3 _sourcePosition, Person _damageDealer, bool _ignoreArmour = false)
        {
            // Dead or Invincible units take nothing. Shielded stacks absorb damage one for one and
            // are used up; then Globbed adds its stack count, removes armour up to the boosted
            // damage unless armour is ignored, and loses one stack.
            if (Alive() && !conditions.HasCondition("Invincible"))
            {
                int shieldCount = conditions.GetConditionCount("Shielded");
                if (shieldCount > 0 && _damage > 0)
                {
                    // Example: 3 damage, 1 Shielded, Globbed 2, armour 4. The shield leaves 2,
                    // Globbed raises it to 4, armour absorbs all 4 and falls to 0, so the base
                    // call receives 0.
                    int shieldSoak = Mathf.Min(shieldCount, _damage);
                    _damage -= shieldSoak;
                    Managers.Events.Log(displayName, "shield soaked up", shieldSoak, "damage");
                    conditions.ChangeConditionCount("Shielded", -shieldSoak);
                }

                int globbedDamage = conditions.GetConditionCount("Globbed");
                if (globbedDamage > 0 && _damage > 0)
                {
                    Managers.Message.SendMessage("GlobbedDamage", globbedDamage.ToString());
                    
                    // A Globbed count of five or more unlocks an achievement.
                    if(globbedDamage >= 5)
                    {
                        Managers.Steam.SetAchievement("ACH_BRITTLE");
                    }

                    _damage += globbedDamage;

                    if (currentArmour > 0 && !_ignoreArmour)
                    {
                        int globSoak = Mathf.Min(currentArmour, _damage);
                        currentArmour -= globSoak;
                        if (globSoak > 0)
                        {
                            Managers.UI.ShowAnnotation(this, "Brittle: " + globSoak + " armour lost", Managers.StatusItems["Globbed"], Sentiment.positive, false, true);
                        }
                        _damage -= globSoak;
                    }
                    Managers.Events.Log(displayName, "took", globbedDamage, "extra damage from Brittle, Brittle reduced to", globbedDamage - 1);
                    conditions.ChangeConditionCount("Globbed", -1);
                }

                if (_damageDealer != null)
                {
                    // When a Rabid enemy hurts another enemy, the damage expected to pass armour
                    // is reported; for example 5 damage against 2 armour reports 3, and nothing is
                    // sent when armour covers it all.
                    if (_damageDealer.allegiance == Allegiance.Enemies && allegiance == Allegiance.Enemies && _damageDealer.conditions.HasCondition("Rabid"))
                    {
                        int unabsorbedDamage = _ignoreArmour ? _damage : _damage - currentArmour;
                        if (unabsorbedDamage > 0)
                        {
                            Managers.Message.SendMessage("RabidDamage", new RabidDamageGoal.RabidDamage(_damageDealer, unabsorbedDamage));
                        }
                    }
                }

                base.TakeDamage(_damage, _sourcePosition, _damageDealer, _ignoreArmour);

                // Death is checked after the base class applies the damage; a downed unit that was
                // walking then slides a short way along its path.
                if (currentHealth <= 0)
                {
                    Dev.Log("ResDamage", "Getkilled detected death");
                    GetKilled();
                    DeathSlide();
                }
            }
        }

        public override void TakeDamageAndKnockback(int _damage, int _knockback, Vector3 _sourcePosition, Person _damageDealer, bool _ignoreArmour = false)
        {
            base.TakeDamageAndKnockback(_damage, _knockback, _sourcePosition, _damageDealer, _ignoreArmour);
        }

        protected override void TakeKnockback(Vector3 _pushAwayFromPosition, int _squaresToTravel)
        {
            // The current walk is saved and stopped before the push moves the unit, so it can
            // resume after flinchTime.
            InterruptMovementForKnockback();
            base.TakeKnockback(_pushAwayFromPosition, _squaresToTravel);
        }

        public override void ChangeHealth(int amount)
        {
            base.ChangeHealth(amount);

            // Conditions hear about every health change with its signed amount.
            conditions.OnOwnerHealthChanged(amount);
        }

        protected override void ReactToDamageFrom(Person _damageDealer, int _damage)
        {
            // Broadcasts the damage with its dealer instead of the base class reaction.
            Managers.Message.SendMessage("PersonDamaged", new DamageInfo(this, _damageDealer, _damage));
            Dev.Log("Selfish", "SendMessage PersonDamaged");
        }

        public override void PreviewDamageAndKnockback(int _damage, int _knockback, GridPosition _sourcePosition, bool _ignoreArmour, bool _forseePhase)
        {
            if (!_ignoreArmour)
            {
                // Armour lowers the previewed damage but never below zero; for example 5 damage
                // against 3 armour previews 2.
                _damage = Mathf.Max(0, _damage - currentArmour);
            }

            int knockbackDamage = 0;
            List<Vector3> _path;
            // Knockback is predicted only when there is some and the source is a different square.
            // Impact damage is lowered by Cushioned stacks as in TakeKnockbackDamage, and the hit
            // marker appears only when impact damage before cushioning is positive.
            if (_knockback > 0 && _sourcePosition != gridPosition)
            {
                GridPosition _squareHitSideways;
                if (PredictKnockback(_sourcePosition.AsVector3(), _knockback, out _squareHitSideways, out knockbackDamage, out _path))
                {
                    Managers.TileSprite.PlaceLineSprite(_path);
                    if (knockbackDamage > 0)
                    {
                        int cushionCount = conditions.GetConditionCount("Cushioned");

                        knockbackDamage = Mathf.Max(0, knockbackDamage - cushionCount);

                        Managers.TileSprite.PlaceKnockbackHit(_path, knockbackDamage);
                    }
                }
            }
            PreviewDamageUI(_damage, knockbackDamage, _forseePhase);
        }

        public virtual void GetKilled()
        {
            Dev.Log("PoisonDMG", "GetkIlled");

            // Reached from TakeDamage only after health is already zero or below; health is still
            // forced to exactly 0 here.
            CancelAttack();

            conditions.OnKilled();
            physicalState = downString;

            // The impact sound is delayed 0.3 s after the fall begins.
            Managers.Sound.PlaySoundDelayed(Managers.Sound.bodyImpactSound, transform.position, 0.3f);
            currentHealth = 0;

            Managers.Events.SetColour(GetUIColour());
            Managers.Events.Log(displayName, "passed out");
            Managers.Message.SendMessage("PersonKilled", this);
        }

        public virtual void CancelAttack()
        {

        }

        public void SetMyPath(IPath path)
        {
            // The path is followed from its first corner, and myDestination is its last point, so
            // an empty path would index -1 here; callers must pass at least one point.
            myPath = path;
            nextCorner = 0;
            myDestination = myPath[myPath.Count - 1];
            arrived = false;
            moveWithoutAnimation = false;
        }

        protected Vector3 GetNextPositionAlongMyPath(float _moveDistance)
        {
            // Moves _moveDistance from the current position across corners: each corner it reaches
            // is taken and the leftover carried on, and the last leg uses Lerp. Example: at
            // (0,0,0) with corners (1,0,0) and (1,0,2) and distance 1.5, the first corner uses 1,
            // then 0.5 of the 2-long leg gives (1,0,0.5).
            Vector3 _currentPosition = transform.position;
            arrived = false;
            int infiniteLoopProtect = 0;
            // nextCorner is advanced as a side effect, so repeated calls keep walking; the loop is
            // capped at 100 passes.
            while (_moveDistance > 0 && nextCorner <= myPath.Count && infiniteLoopProtect < 100 && myPath != null)
            {
                Vector3 _nextCorner = nextCorner < myPath.Count ? myPath[nextCorner] : myDestination;
                float _distToNextCorner = (_nextCorner - _currentPosition).magnitude;
                // Strictly greater: a distance equal to the gap lands on the corner without
                // advancing, and the next call crosses it over a zero-length leg.
                if (_moveDistance > _distToNextCorner)
                {
                    _currentPosition = _nextCorner;
                    _moveDistance -= _distToNextCorner;
                    nextCorner++;
                    // Index Count stands for myDestination, so passing it means the end was
                    // reached; arrived is set and OnArrive runs.
                    if (nextCorner > myPath.Count)
                    {
                        arrived = true;
                        OnArrive();
                    }
                }
                else
                {
                    float _lerpT = _moveDistance / _distToNextCorner;
                    _currentPosition = Vector3.Lerp(_currentPosition, _nextCorner, _lerpT);
                    _moveDistance = 0;
                }
                infiniteLoopProtect++;
            }
            if (infiniteLoopProtect >= 100)
            {
                Debug.LogError("Too many move cycles");
            }
            return _currentPosition;
        }

        public IEnumerable<GridPosition> GetOrderedPathPositions()
        {
            if (myPath == null)
            {
                return Enumerable.Empty<GridPosition>();
            }

            // Samples every 0.1 units from the current position through each remaining corner and
            // records a square when a sample first enters it, so the starting square is left out
            // and re-entering a square lists it again.
            List<GridPosition> _positions = new List<GridPosition>();

            float _distanceBetweenChecks = 0.1f;
            Vector3 _currentCheckPosition = transform.position;
            GridPosition _currentCheckGridPosition = gridPosition;

            for (int i = nextCorner; i < myPath.Count; i++)
            {
                Vector3 _nextCorner = myPath[i];
                Vector3 _toNextCorner = _nextCorner - _currentCheckPosition;
                float _remainingDistance = _toNextCorner.magnitude;

                Vector3 _decrementalSearchStep = _toNextCorner.normalized * _distanceBetweenChecks;
                while (_remainingDistance > _distanceBetweenChecks)
                {
                    _currentCheckPosition += _decrementalSearchStep;
                    if (_currentCheckPosition.AsGridPosition() != _currentCheckGridPosition)
                    {
                        _currentCheckGridPosition = _currentCheckPosition.AsGridPosition();
                        _positions.Add(_currentCheckGridPosition);
                    }
                    _remainingDistance = (_nextCorner - _currentCheckPosition).magnitude;
                }

                Vector3 _cornerTest = _nextCorner;
                _currentCheckPosition = _cornerTest;
                if (_cornerTest.AsGridPosition() != _currentCheckGridPosition)
                {
                    _currentCheckGridPosition = _cornerTest.AsGridPosition();
                    _positions.Add(_currentCheckGridPosition);
                }
            }

            // The destination square is appended if the list ends elsewhere; an empty list stays
            // empty.
            if (_positions.Count > 0 && _positions[_positions.Count - 1] != myDestination.AsGridPosition())
            {
                _positions.Add(myDestination.AsGridPosition());
            }
            return _positions;
        }

        public virtual void OnArrive()
        {
            moveWithoutAnimation = false;
        }

        protected bool CheckForMildfire()
        {
            // Only the first mildfire tile on this unit's square applies its effect.
            MildfireTile mildfireTile = Lists.MildfireTiles.FirstOrDefault((tile) => tile.gridPosition == gridPosition);
            if (mildfireTile != null)
            {
                mildfireTile.AffectPerson(this);
                return true;
            }
            return false;
        }

        public void DeathSlide()
        {
            // Only while a path is followed: looks 0.5 units further along it and rounds to a
            // square. If that square is clear ground the unit slides there; otherwise it tries one
            // square in the rounded eight-way direction of travel, and failing that slides to its
            // own rounded position.
            if (myPath != null)
            {
                float _distanceToTravelAfterDeath = 0.5f;
                // The look-ahead advances the old path's corner index, but the direct path set
                // below replaces that path in every branch.
                Vector3 _deathSlideDestination = GetNextPositionAlongMyPath(_distanceToTravelAfterDeath);
                Vector3 _simplePostion = _deathSlideDestination.RoundVector();
                if (Dev.PositionIsClearGround(_simplePostion.AsGridPosition()))
                {
                    ForceCustomPath(ListPath.CreateDirectPath(transform.position, _simplePostion));
                    // deathSliding stops FollowPath from turning the body or starting another
                    // slide, and makes knockback leave the walk alone.
                    deathSliding = true;
                }
                else
                {
                    GridPosition _trimForwardX = (_deathSlideDestination - transform.position).RoundToEightDirections().AsGridPosition();
                    if (Dev.PositionIsClearGround(gridPosition + _trimForwardX))
                    {
                        ForceCustomPath(ListPath.CreateDirectPath(transform.position, (gridPosition + _trimForwardX).AsVector3()));
                        deathSliding = true;
                    }
                    else
                    {
                        ForceCustomPath(ListPath.CreateDirectPath(transform.position, transform.position.RoundVector()));
                        deathSliding = true;
                    }
                }
            }
        }

        protected void FollowPath()
        {
            if (myPath != null)
            {
                Dev.Log("ActionSignal", "FollowPath");
                Managers.Turn.UnitIsActingSignal();
                

                if (classSO.useLivSpeedMultiplier)
                {
                    myAnimator.SetAnimatorSpeed(LivKennedyNPC.MoveSpeedMultiplier);
                }
                // Each physics step covers speed × fixedDeltaTime, further scaled by the shared
                // MoveSpeedMultiplier for classes that use it; at speed 5 and a 0.02 s step that
                // is 0.1 units.
                float moveDistance = moveSpeed * Time.fixedDeltaTime;
                if (classSO.useLivSpeedMultiplier)
                {
                    moveDistance = moveDistance = moveDistance * LivKennedyNPC.MoveSpeedMultiplier;
                }
                Vector3 newPosition = GetNextPositionAlongMyPath(moveDistance);

                if(!deathSliding)
				{
                    InstantFacePosition(newPosition);
                }

                // Doors are checked only when the step crosses into a new grid square, and each
                // door is given the old and new squares.
                if (!Dev.SameGridPosition(transform.position, newPosition))
                {
                    Lists.Doors.ForEach(_door => _door.BreakThroughDoor(transform.position.AsGridPosition(), newPosition.AsGridPosition()));
                }

                transform.position = newPosition;
                // Height is forced to 0 on every step.
                transform.SetY(0);

                CheckForMildfire();

                // A unit that died mid-walk starts its slide here, from the path it was following.
                if (!Alive() && !deathSliding)
                {
                    DeathSlide();
                }
                // On arrival the path is cleared, a living unit's moving ability gets its arrival
                // callback, and speed and the slide flag are reset.
                if (arrived)
                {
                    myPath = null;
                    Dev.Log("ProphetShort", "arrived at", myDestination);
                    if (Alive())
                    {
                        Dev.Log("chargedelay", "arrived");

                        if (currentMovingAbility != null)
                        {
                            Dev.Log("chargedelay", "selectedAbility != null");

                            currentMovingAbility.DoSomethingOnArrival();
                        }
                    }
                    moveSpeed = defaultMoveSpeed;
                    deathSliding = false;
                }
            }
            else if (classSO.useLivSpeedMultiplier)
            {
                myAnimator.SetAnimatorSpeed(1);
            }
        }

        public virtual void OnMoveActionFinished()
        {

        }

        public void ForceCustomPath(IPath _path, float _speed, AbilitySO _moveAbility = null)
        {
            // Follows the given path as it is, without pathfinding; myDestination becomes the
            // path's end and a null ability means nothing runs on arrival.
            Managers.Turn.UnitIsActingSignal();
            SetMyPath(_path);
            myDestination = _path.GetEnd();
            currentMovingAbility = _moveAbility;
            moveSpeed = _speed;
        }

        public void ForceCustomPath(IPath _path, AbilitySO _moveAbility = null)
        {
            ForceCustomPath(_path, defaultMoveSpeed, _moveAbility);
        }

        public void ForceCustomPathTo(Vector3 _dest)
        {
            // Straight line at default speed with no moving ability.
            ForceCustomPath(ListPath.CreateDirectPath(transform.position, _dest), null);
        }

        public void ForceCustomPathTo(Vector3 _dest, float _speed, AbilitySO _moveAbility = null)
        {
            ForceCustomPath(ListPath.CreateDirectPath(transform.position, _dest), _speed, _moveAbility);
        }

        public bool PathfindToPositionIfPossible(Vector3 _destination, float _moveSpeed, AbilitySO _moveAbility = null, bool _ignoreDanger = true, bool _ignoreEnemyDanger = true)
        {
            // Dev.nullVector counts as no target and returns false at once. The acting signal is
            // sent before the search, whether it succeeds or not, and the destination is rounded
            // to a grid point first.
            if (_destination != Dev.nullVector)
            {
                Managers.Turn.UnitIsActingSignal();
                _destination = _destination.RoundVector();
                IPath _path = NavPath.FromNavMeshPath(Dev.FindPathFromAndTo(transform.position, _destination, _ignoreDanger, _ignoreEnemyDanger));
                if (_path != null)
                {
                    Dev.Log("Premonition", "path is valid");
                    SetMyPath(_path);
                    myDestination = _destination;
                    currentMovingAbility = _moveAbility;
                    moveSpeed = _moveSpeed;

                    // Runs after SetMyPath because GetOrderedPathPositions reads myPath and
                    // nextCorner; the squares the walk will enter go to SeerOverwatch.
                    SeerOverwatch.ChargeOverwatchIfPathIntersects(GetOrderedPathPositions(), this);
                    return true;
                }
            }
            return false;
        }

        public bool PathfindToPositionIfPossible(Vector3 _destination, AbilitySO _moveAbility = null, bool _ignoreDanger = true, bool _ignoreEnemyDanger = true)
        {
            return PathfindToPositionIfPossible(_destination, defaultMoveSpeed, _moveAbility, _ignoreDanger, _ignoreEnemyDanger);
        }

        public bool PathfindToPositionIfPossible(Vector3 _destination, Vector3 _withPitStop, float _moveSpeed, AbilitySO _moveAbility = null, bool _ignoreDanger = true, bool _ignoreEnemyDanger = true)
        {
            // Two nav-mesh legs, start to pit stop and pit stop to destination, are joined into
            // one path, and either leg failing returns false. Only the destination is rounded, not
            // the pit stop.
            if (_destination != Dev.nullVector)
            {
                Managers.Turn.UnitIsActingSignal();
                _destination = _destination.RoundVector();
                NavPath _pathToPitStop = NavPath.FromNavMeshPath(Dev.FindPathFromAndTo(transform.position, _withPitStop, _ignoreDanger, _ignoreEnemyDanger));
                NavPath _pathFromPitStop = NavPath.FromNavMeshPath(Dev.FindPathFromAndTo(_withPitStop, _destination, _ignoreDanger, _ignoreEnemyDanger));
                if (_pathToPitStop != null && _pathFromPitStop != null)
                {
                    IPath _path = ListPath.CreateFromPaths(_pathToPitStop, _pathFromPitStop);
                    if (_path != null)
                    {
                        Dev.Log("Premonition", "path is valid");
                        SetMyPath(_path);
                        myDestination = _destination;
                        currentMovingAbility = _moveAbility;
                        moveSpeed = _moveSpeed;

                        SeerOverwatch.ChargeOverwatchIfPathIntersects(GetOrderedPathPositions(), this);
                        return true;
                    }
                }
            }
            return false;
        }

        public bool PathfindToPositionIfPossible(Vector3 _destination, Vector3 _withPitStop, AbilitySO _moveAbility = null, bool _ignoreDanger = true, bool _ignoreEnemyDanger = true)
        {
            return PathfindToPositionIfPossible(_destination, _withPitStop, defaultMoveSpeed, _moveAbility, _ignoreDanger, _ignoreEnemyDanger);
        }

        public void InterruptCover(float _delay)
        {
            // A cover interrupt saves no walk: the unit stands now, and after _delay Update puts
            // it back in cover.
            interruptedDestination = Dev.nullVector;
            interruptedMovingAbility = null;
            interruptedCover = true;
            interruptedTimer.SetAndStart(_delay);

            StandUp();
        }

        public void InterruptMovementForTime(float _delay)
        {
            // Does nothing when not walking. Otherwise it saves destination, speed and ability,
            // stops on the spot and resets speed; after _delay Update resumes through
            // RestoreDestinationIfNeeded.
            if (myPath != null)
            {
                Dev.Log("MoveInterrupt", name, "movement interrupted for", _delay);
                interruptedDestination = myDestination;
                interruptedMoveSpeed = moveSpeed;
                interruptedMovingAbility = currentMovingAbility;
                interruptedCover = false;
                interruptedTimer.SetAndStart(_delay);
                myPath = null;
                currentMovingAbility = null;
                moveSpeed = defaultMoveSpeed;
            }
        }

        public void InterruptMovementAtPosition(Vector3 _position)
        {
            // Saves the current walk and reroutes to _position at default speed with no moving
            // ability; it starts no timer of its own.
            if (myPath != null)
            {
                Dev.Log("MoveInterrupt", name, "movement interrupted at", _position);
                interruptedDestination = myDestination;
                interruptedMoveSpeed = moveSpeed;
                interruptedMovingAbility = currentMovingAbility;
                interruptedCover = false;
                PathfindToPositionIfPossible(_position);
            }
        }

        void InterruptMovementForKnockback()
        {
            // Like InterruptMovementForTime with flinchTime, but a death slide is left alone.
            if (myPath != null && !deathSliding)
            {
                Dev.Log("MoveInterrupt", name, "movement interrupted for knockback");
                interruptedDestination = myDestination;
                interruptedMoveSpeed = moveSpeed;
                interruptedMovingAbility = currentMovingAbility;
                interruptedCover = false;
                interruptedTimer.SetAndStart(flinchTime);
                myPath = null;
                currentMovingAbility = null;
                moveSpeed = defaultMoveSpeed;
            }
        }
        void RestoreDestinationIfNeeded()
        {
            // Resumes only when not already walking, something was saved and the unit is alive;
            // the saved fields are cleared whether or not the new path search succeeds.
            if (myPath == null && interruptedDestination != Dev.nullVector && Alive())
            {
                Dev.Log("MoveInterrupt", name, "movement restored");
                PathfindToPositionIfPossible(interruptedDestination, interruptedMoveSpeed, interruptedMovingAbility);
                interruptedDestination = Dev.nullVector;
                interruptedMoveSpeed = defaultMoveSpeed;
                interruptedMovingAbility = null;
            }
        }

        ContinuousParticleEffect FindAttached(GameObject _prefab)
        {
            // Effects are matched by the PoolableObject component on the prefab they were created
            // from.
            PoolableObject _prefabPoolable = _prefab.GetComponent<PoolableObject>();

            return attachedPFX.FirstOrDefault(_pfx => _pfx.createdFrom == _prefabPoolable );
        }

        public ContinuousParticleEffect AttachPFX(GameObject _prefab, bool _prewarm = false)
        {
            // One effect per prefab: a repeated request returns the existing effect and ignores
            // _prewarm.
            ContinuousParticleEffect existing = FindAttached(_prefab);
            if (existing == null)
            {
                ContinuousParticleEffect newlyAttached = Managers.Effects.CreateAsChildOf(_prefab, transform).GetComponent<ContinuousParticleEffect>();
                newlyAttached.prewarm = _prewarm;
                attachedPFX.Add(newlyAttached);
                return newlyAttached;
            }
            else
            {
                return existing;
            }
        }

        public void RemovePFX(GameObject _prefab, bool _onDestroy = false)
        {
            // With _onDestroy the effect is destroyed at once; otherwise it is moved to the shared
            // effects container, keeping its world position, and stopped.
            ContinuousParticleEffect existing = FindAttached(_prefab);
            if (existing != null)
            {
                attachedPFX.Remove(existing);
                if (_onDestroy)
                {
                    existing.gameObject.SetActive(false);
                    Destroy(existing.gameObject);
                }
                else
                {
                    existing.transform.SetParent(Managers.Effects.pfxContainer, true);
                    existing.Stop();
                }
            }
        }

        public void RemoveAllPFX()
        {
            // Each effect is stopped with true and the list is cleared; the effects are not
            // reparented here.
            foreach (ContinuousParticleEffect _pfx in attachedPFX)
            {
                _pfx.Stop(true);
            }
            attachedPFX.Clear();
        }

        public bool IsDog() => this is DruidWizard _druid && _druid.isDog;

        public bool IsAliveAndStanding()
        {
            if (Alive())
            {
                // Cover counts as standing for classes that can act from cover, and a knocked-back
                // unit never counts.
                if ((physicalState == standingString || (classSO.actFromCover && physicalState == coverString))
                    && !knockedBack)
                {
                    return true;
                }
            }
            return false;
        }

        public void RetainRotation()
        {
            retainedRotation = transform.rotation;
        }

        public void ClearRetainedRotation()
        {
            retainedRotation = null;
        }

        public bool CanAffordAbility(AbilitySO ability)
        {
            // Needs enough action points, no Neutralised block on this ability, and mana at least
            // the cost; for example 2 AP and 3 mana cannot afford an ability costing 1 AP and 4
            // mana.
            if(actionPointsRemaining < ability.actionPointCost)
            {
                return false;
            } 

            if(conditions.HasCondition("Neutralised") && NeutralisedCondition.BlocksAbility(ability))
            {
                return false;
            }

            return mana >= ability.ManaCost;
        }

        public AbilitySO GetMainAbility()
        {
            // The first ability flagged as main wins; otherwise the first that is neither the move
            // ability nor an interactable-use ability, or null when there is none.
            AbilitySO _mainAbility = abilityInstanceList.FirstOrDefault(_ability => _ability.isMainAbility);
            if (_mainAbility == null)
            {
                _mainAbility = abilityInstanceList.FirstOrDefault(_ability => _ability != moveAbility && !(_ability is UseInteractibleSO));
            }
            return _mainAbility;
        }

        public override void OnCursorHover()
        {
            base.OnCursorHover();
            // Fills the info panel with name and description, one status item per condition,
            // wizard-only Unseen and Green Zone items, then non-zero stability, mana, armour and
            // health; enemies also show their main ability.
            Managers.UI.ShowInfoPanel(displayName, description);
            Dev.Log("Corroding", "Checking for it", Managers.Turn.frame);
            if (conditions.HasAnyCondition())
            {
                foreach (Condition _condition in conditions)
                {
                    if (_condition.SaveName == "Corroding")
                    {
                        Dev.Log("Corroding", "found it", Managers.Turn.frame);
                    }
                    Managers.UI.infoPanel.statusItems.ShowStatusItem(_condition.GetHeader(), _condition.description, _condition.colour);
                }
            }
            if (this is Wizard && !SeenByAI)
            {
                Managers.UI.infoPanel.statusItems.ShowStatusItem("Unseen", "Hostiles don't know this person is here yet.", Managers.UI.friendlyHealthColour);
            }

            if (this is Wizard && Dev.PositionIsGreenZone(gridPosition))
            {
                Managers.UI.infoPanel.statusItems.ShowStatusItem("Green Zone", "This person is in the Green Zone.", Managers.UI.friendlyHealthColour);
            }
            Managers.UI.infoPanel.statusItems.ShowStatusItemIfNonZero(classSO.stability, Managers.StatusItems["Stability"]);
            ShowManaStatus();
            Managers.UI.infoPanel.statusItems.ShowStatusItemIfNonZero(currentArmour, Managers.StatusItems["Armour"]);
            Managers.UI.infoPanel.statusItems.ShowStatusItemIfNonZero(currentHealth, Managers.StatusItems["Health"]);
            if (this is Enemy)
            {
                AbilitySO _mainAbility = GetMainAbility();
                if (_mainAbility != null)
                {
                    _mainAbility.ShowInfoPanel(true);
                }
            }
            Managers.UI.ShowHealthSignal();
        }

        /// <summary>
        /// Virtual so a subclass can show mana another way or not at all.
        /// </summary>
        protected virtual void ShowManaStatus()
        {
            Managers.UI.infoPanel.statusItems.ShowStatusItemIfNonZero(mana, Managers.StatusItems["Mana"]);
        }

        public virtual bool IsAbleToAct()
        {
            // Requires being alive, on the ground, not Stunned or Off, and out of cover unless the
            // class can act from cover.
            return Alive() && IAmOnGround() && !conditions.HasCondition("Stunned") && !conditions.HasCondition("Off") && (physicalState != coverString || classSO.actFromCover);
        }

        public override bool IAmOnGround()
        {
            // Also false while the heli drop timer has started and not yet completed.
            return base.IAmOnGround() && (heliDropTimer.Complete || !heliDropTimer.started);
        }

        public virtual IEnumerable<Person> GetHostileTargetsList(bool _excludeNonAITargets = true)
        {
            // The base version returns null, not an empty sequence, so callers on a plain Person
            // must handle null.
            return null;
        }

        public virtual IEnumerable<Person> GetFriendlyTargetsList(bool _includeSelf = true)
        {
            // The base version only ever lists the person itself, or nothing when _includeSelf is
            // false.
            if (!_includeSelf)
            {
                return Enumerable.Empty<Person>();
            }
            return this.AsEnumerable();
        }

        public virtual void UpdateAnimation()
        {
            // The first matching state wins, in order: down, cover, knocked back, running,
            // stunned, stacked, leaving cover, idle.
            if (!moveWithoutAnimation)
            {
                if (physicalState == downString)
                {
                    Dev.Log("ResDamage", "myAnimator detected downstring");
                    myAnimator.SetProne();
                }
                else if (physicalState == coverString)
                {
                    wasCrouchedLastFrame = true;
                    myAnimator.SetInCover(true);
                }
                else if (knockedBack)
                {
                    myAnimator.SetKnockedBack();
                }
                else if (Alive() && myPath != null)
                {
                    myAnimator.SetRunning();
                }
                else if (conditions.HasCondition("Stunned"))
                {
                    myAnimator.SetStunned();
                }
                else if(IsStacked())
                {
                    myAnimator.SetStacked();
                }
                else if (wasCrouchedLastFrame)
                {
                    // This handled sitting back up at the end of the bounce turn
                    // If this causes issues elsewhere, reconsider how it's used.
                    Dev.Log("LivDuck", "setting animator to idle");
                    myAnimator.SetIdle();
                    wasCrouchedLastFrame = false;
                }
                else
                {
                    myAnimator.SetIdle();
                }
            }
        }

        protected virtual bool IsStacked()
        {
            // Counts as stacked whenever Reposition is available for this unit.
            return Reposition.AvailableForUser(this);
        }

        public virtual void ResurrectIn(float delay, bool withHalfHealth = false)
        {
            // Arms the countdown that Update runs; a living unit gets the quickRes trigger, a dead
            // one res.
            secondsTilResurrected = delay;
            resurrectWithHalfHealth = withHalfHealth;
            if (Alive())
            {
                myAnimator.SetTrigger("quickRes");
            }
            else
            {
                myAnimator.SetTrigger("res");
            }
        }

        public virtual void QuickResurrectIn(float delay, bool withHalfHealth = false)
        {
            // Same countdown with the fastRes trigger, whether or not the unit is alive.
            secondsTilResurrected = delay;
            resurrectWithHalfHealth = withHalfHealth;
            myAnimator.SetTrigger("fastRes");
        }

        public void Resurrect(bool withHalfHealth)
        {
            // Only a downed unit is affected: character-specific notices go out, the animation
            // goes to idle, health returns to half or full, and the unit stands with its health
            // UI's death display reset.
            if (!Alive())
            {
                if (classSO.character == CharacterNames.WitchCop)
                {
                    Managers.Instructions.HandleMessage(InstructionManager.jenResurrected);
                }
                else if (classSO.character == CharacterNames.Druid)
                {
                    Managers.Message.SendMessage("DruidResurrected", null);
                }
                myAnimator.SetIdle();
                if (withHalfHealth)
                {
                    RaiseHealthToHalf();
                }
                else
                {
                    SetHealthToMax();
                }
                physicalState = standingString;
                myHealthUI.ResetDeathShowTimer();
            }
        }

        protected override void FellOutOfWindow()
        {
            // Logs the fall from this square, broadcasts it, unlocks achievements for the listed
            // character or a wizard pushed out by another wizard, and leaves the unit down.
            base.FellOutOfWindow();
            Managers.Events.Log(displayName, "was defenestrated");
            Managers.Events.SetLastLogEntryFrom(gridPosition);
            Managers.Events.SetLastLogEntryTo(gridPosition);
            Managers.Message.SendMessage("PersonDefenestrated", this);
            if (classSO.character == CharacterNames.Warlock) {
                Managers.Steam.SetAchievement("ACH_DEFEN_WARLOCK");
            }
            if (this is Wizard && Managers.Turn.lastPersonToAct is Wizard) {
                Managers.Steam.SetAchievement("ACH_TEAM_DEFEN");
            }
            physicalState = downString;
        }

        protected override void FellIntoDeathsDoor()
        {
            // Both messages are sent, so listeners for PersonDefenestrated hear about this fall
            // too.
            Managers.Message.SendMessage("PersonDeathsDoored", this);
            Managers.Message.SendMessage("PersonDefenestrated", this);

            if(classSO.character == CharacterNames.NecroMedic)
                Managers.Turn.banksDeathsDoored = true;
            else if(classSO.character == CharacterNames.Warlock)
                Managers.Steam.SetAchievement("ACH_DOOR_WARLOCK");
                
            base.FellIntoDeathsDoor();
        }

        protected override void KnockedIntoWall(KnockbackResult _result)
        {
            base.KnockedIntoWall(_result);
            myAnimator.TriggerKnockedIntoWall(Alive());
            Managers.Effects.CreateWallImpactOnObject(this, _result.nextKnockbackSquare);
        }

        protected override void TakeKnockbackDamage(int _remainingKnockback)
        {
            // Cushioned stacks lower impact damage, floored at 0; for example 3 impact with 2
            // Cushioned leaves 1. The lowered value is broadcast with no dealer before the base
            // class applies it.
            int cushion = conditions.GetConditionCount("Cushioned");
            if(cushion >0 && _remainingKnockback > 0)
            {
                _remainingKnockback -= cushion;
                _remainingKnockback = Mathf.Max(_remainingKnockback, 0);
                Managers.Events.Log("<color=#AC3DFF>Cushioned</color> reduced impact damage by", cushion);
            }
            Managers.Message.SendMessage("PersonDamaged", new DamageInfo(this, null, _remainingKnockback));
            base.TakeKnockbackDamage(_remainingKnockback);
        }

        protected override void KnockedBack()
        {
            base.KnockedBack();
            // Being knocked back also drops the unit out of cover.
            if (IsTakingCover()) {
                StandUp();
            }
            myAnimator.TriggerKnockedBack();
        }
        
        protected override void KnockBackRecover()
        {
            base.KnockBackRecover();
            myAnimator.TriggerKnockbackRecover(Alive());
        }

        public override void Flinch()
        {
            base.Flinch();
            // Flinching in cover starts a cover interrupt; otherwise any walk pauses for
            // flinchTime.
            if (IsTakingCover())
            {
                InterruptCover(flinchTime);
            }
            else
            {
                InterruptMovementForTime(flinchTime);
            }
            myAnimator.TriggerFlinch();
        }

        public virtual void AddMana(int _difference, string _reason, bool playSound = true)
        {
            Dev.Log("LessMana", displayName, "mana is", mana);

            Dev.Log("LessMana", "addmana called on", displayName, " adding", _difference);
            Dev.Log("SealNoMana", "addmana called, adding", _difference);
            Dev.Log("SealNoMana", "user classSO", classSO);

            // Dead units' mana never changes. Gains play the effect, an optional sound and an
            // annotation such as "2 mana gained" or "2 mana for <reason>"; losses change mana
            // silently, and nothing is clamped here.
            if (Alive())
            {
                Dev.Log("SealNoMana", "user alive");
                int _newMana = mana + _difference;
                if (_difference > 0)
                {
                    Dev.Log("SealNoMana", "Diff was pos");
                    Dev.InstantiateOrPool(Managers.Effects.manaGainEffect, transform);
                    if (playSound)
                    {
                        Managers.Sound.PlaySound(Managers.Sound.manaGainSound);
                    }
                    string _annotationText = string.Format("{0} mana", _difference);
                    if (_reason == "")
                    {
                        _annotationText += " gained";
                    }
                    else
                    {
                        _annotationText += " for " + _reason;
                    }
                    Managers.UI.ShowAnnotation(this, _annotationText, Managers.StatusItems["Mana"], Sentiment.neutral, true);
                }
                mana = _newMana;
            }

            Dev.Log("LessMana", displayName, "mana is", mana);
        }

        public virtual void AddMana(int _difference, bool playSound = true)
        {
            AddMana(_difference, "", playSound);
        }

        public virtual void ReduceMana(int _amount)
        {
            // Goes through AddMana with a negative value, which skips the gain effects.
            AddMana(_amount * -1);
        }

        public virtual void FinaleLoseMana(int _loss)
        {
            // The loss is capped at current mana; for example 5 requested with 3 mana loses 3. The
            // annotation is negative for wizards and positive for others.
            _loss = Mathf.Min(_loss, mana);
            if (_loss > 0)
            {
                ReduceMana(_loss);
                Sentiment _sentiment = this is Wizard ? Sentiment.negative : Sentiment.positive;
                Managers.UI.ShowAnnotation(this, string.Format("{0} lost {1} mana, from self doubt", displayName, _loss), Managers.StatusItems["Mana"], _sentiment, false);
                Managers.Events.SetColour(GetUIColour());
                Managers.Events.Log(displayName, "lost", _loss, "mana, from self doubt");
            }
        }

        public virtual Color GetUIColour()
        {
            return classSO.signatureColour;
        }

        public Color GetManaGainColour()
        {
            return Managers.Events.defaultTextColour;
        }


        public virtual void ChangeAllegiance(Allegiance newAllegiance)
        {
            Dev.Log("TurretHack", "ChangeAllegiance called");
            
            // The base version only stores the new side, and subclasses may do more.
            allegiance = newAllegiance;
        }

        /// <summary>
        /// Set desired rotation to face towards the overridden position
        /// </summary>
        public override void TurnToFacePosition(GridPosition _position)
        {
            // A timed turn starts only when the square differs and the direction is new;
            // fromRotation records the start and rotationTimer restarts.
            if (_position != gridPosition)
            {
                Quaternion _toDirection = Quaternion.LookRotation(_position.AsVector3() - transform.position);
                if (_toDirection != desiredRotation)
                {
                    fromRotation = transform.rotation;
                    desiredRotation = _toDirection;
                    rotationTimer.Start();
                }
            }
        }

        /// <summary>
        /// Rotate instantly to face the overridden position
        /// </summary>
        public override void InstantFacePosition(Vector3 _position)
        {
            // The target is flattened to this unit's height so it only turns horizontally, and
            // tiny distances are skipped where LookAt has no direction.
            _position.y = transform.position.y;
            if (Vector3.Distance(_position, transform.position) > Mathf.Epsilon)
            {
                transform.LookAt(_position);
            }
        }

        public override void SaveData(IDataBlockRecorder writer)
        {
            // In the level editor the height is forced to 0 before saving, and only
            // deadAtStartOfLevel is written beyond the base data.
            if (Managers.Save.inLevelEditor)
            {
                Vector3 positionInBounds = transform.localPosition;
                positionInBounds.y = 0;
                transform.localPosition = positionInBounds;
            }

            base.SaveData(writer);

            writer.WriteComment("Person");

            if (deadAtStartOfLevel)
            {
                writer.WriteData("deadAtStartOfLevel", deadAtStartOfLevel);
            }
            // In play, runtime state follows, then the predicted ability's class name, each
            // ability's data, conditions and perks; LoadData reads the same keys.
            if (!Managers.Save.inLevelEditor)
            {
                writer.WriteData("physicalState", physicalState);
                writer.WriteData("mana", mana);
                writer.WriteData("actionPoints", actionPointsRemaining);
                writer.WriteData("abilitiesUsedThisTurn", abilitiesUsedThisTurn);
                writer.WriteData("anyActionTaken", anyActionTaken);
                writer.WriteData("isReinforcement", isReinforcement);
                writer.WriteData("turnCompleted", turnCompleted);

                writer.WriteData("allegiance", allegiance);

                if (predictedAbility != null)
                {
                    writer.WriteData("predictedAbilityName", predictedAbility.AbilityClassName);
                }

                foreach (AbilitySO _ability in abilityInstanceList)
                {
                    _ability.SaveData(writer);
                }

                conditions.SaveData(writer);
                perks.SaveData(writer);
            }
        }

        public override void LoadData(DataBlock data)
        {
            // Abilities are rebuilt first so each saved ability block has an instance to load
            // into; perks load before the base data.
            CreateAbilities();
            perks.LoadData(data);
            base.LoadData(data);

            deadAtStartOfLevel = data.GetBoolValueOrDefault("deadAtStartOfLevel");
            // Missing keys fall back to defaults: standing, zero counters, false flags, and the
            // current allegiance.
            physicalState = data.GetValueOrDefault("physicalState", standingString);

            mana = data.GetIntValueOrDefault("mana");
            actionPointsRemaining = data.GetIntValueOrDefault("actionPoints");
            abilitiesUsedThisTurn = data.GetIntValueOrDefault("abilitiesUsedThisTurn");
            anyActionTaken = data.GetBoolValueOrDefault("anyActionTaken");
            isReinforcement = data.GetBoolValueOrDefault("isReinforcement");
            turnCompleted = data.GetBoolValueOrDefault("turnCompleted");

            string predictedAbilityName = data.GetValueOrDefault("predictedAbilityName", "");

            allegiance = data.GetEnumValueOrDefault<Allegiance>("allegiance", allegiance);

            foreach (AbilitySO _ability in abilityInstanceList)
            {
                _ability.LoadData(data);
                // predictedAbility is restored only from a PredictedAbilitySO whose class name
                // matches the saved non-empty name.
                if (_ability.AbilityClassName == predictedAbilityName && _ability is PredictedAbilitySO && predictedAbilityName != "")
                {
                    predictedAbility = (PredictedAbilitySO)_ability;
                }

            }
            conditions.LoadData(data);
        }

        public override void FinishLoadingData()
        {
            // Runs after every LoadData; animation is refreshed from the loaded state and a dead
            // unit's health UI is set to dead.
            base.FinishLoadingData();
            conditions.FinishLoadingData();
            perks.FinishLoadingData();
            UpdateAnimation();
            
            foreach (AbilitySO _ability in abilityInstanceList)
            {
                _ability.FinishLoadingData();
            }
            if (myHealthUI != null && !Alive())
            {
                myHealthUI.LoadedAlreadDead();
            }

            if (retainedRotation != null)
            {
                transform.rotation = (Quaternion)retainedRotation;
            }
        }

        void OnDrawGizmosSelected()
        {
            // Editor gizmo that draws each point of the current path as a yellow sphere, with
            // lines joining them in order.
            if (myPath != null)
            {
                Gizmos.color = Color.yellow;
                Vector3 lastPosition = Dev.nullVector;
                foreach (Vector3 _pos in myPath)
                {
                    Gizmos.DrawSphere(_pos, 0.2f);
                    if (lastPosition != Dev.nullVector)
                    {
                        Gizmos.DrawLine(lastPosition, _pos);
                    }
                    lastPosition = _pos;
                }
            }
        }
    }
}
