/*
 * Runs a boss enemy that, on dropping to zero health or standing off walkable ground, uses up one
 * "DeathClone" condition to spawn a copy of itself instead of staying dead; once the count is
 * gone, it dies for good. Each frame Update picks a pre-emptive swap target and places two
 * markers, one on the target and one on the boss. During the wizard turn, being targeted commits
 * the swap ability to that marker. Ducking, standing up and calling in enemies are deferred
 * through the dueToStandUp and dueToSpawnEnemies flags, which Update acts on later. wasKilled and
 * slowmoTriggered are saved and loaded, so a reload keeps them.
 */
using System.Collections.Generic;
using UnityEngine;
using Wizards;
using Wizards.AI;
using System.Linq;
using Wizards.Dialog.Speech;
using Wizards.Interactive;
using Wizards.People;
using Wizards.SaveSystem;



public class LivKennedyBoss : Enemy
    {
    /// <summary>
    /// Set in FixedUpdate whenever the boss stands on walkable ground. While it is still
    /// NullGridPosition the fall check is skipped. Clones are placed on this cell.
    /// </summary>
    private GridPosition lastKnownGoodPosition = GridPosition.NullGridPosition;

    public GameObject                swapMarkerPrefab;
    /// <summary>
    /// Both marker instances are created lazily by SetSwapMarkerPosition and destroyed by
    /// SetSwapTarget whenever no swap target exists.
    /// </summary>
    public GameObject                swapMarkerInstance;
    public GameObject                selfSwapMarkerInstance;
    public AbilitySO                 swapAbilityMaster;
    /// <summary>
    /// Only assigned in CreateAbilities when preEmptiveSwap is set; every use below is behind a
    /// preEmptiveSwap check.
    /// </summary>
    AbilitySO                        preEmpterAbility;
    public bool                      preEmptiveSwap;
    public bool                      actsAfterEveryWizardMove;
    public bool                      cheatsDeath;
    /// <summary>
    /// Starting number of clones; StartOfLevel turns it into the DeathClone condition, which is
    /// what CheatDeath actually counts down.
    /// </summary>
    public int                       cheatDeathCount = 0;
    public GameObject                prefabForCheatDeath;
    public GameObject                prefabForFinalForm;
    public PredictedAbilitySO        reactiveAbility;
    public AbilitySO                 reactiveShotAbilityMaster;
    public bool                      takeCoverOnArrival;
    public MoveSelectorSO            takeCoverSelector;
    private bool                     dueToStandUp;
    private bool                     dueToSpawnEnemies;
    public bool wasKilled        { get; private set; }
    /// <summary>
    /// Text describing the last SetSwapTarget outcome, only used in log calls.
    /// </summary>
    string                           swapMarkerLog = "";
    public float                     deathSlowmoScale    = 0.05f;
    public float                     deathSlowmoDuration = 1.0f;
    public float deathSlowmoLeadout = 5;
    public float                     deathSlowmoDelay    = 0.01f;
    /// <summary>
    /// Copy of the name before any renaming, because SetLivName overwrites displayName with "Dead
    /// ..." and numbered clone names.
    /// </summary>
    string baseName;
    protected override void Awake()
    {
        baseName = displayName;
        base.Awake();

        wasKilled = false;
    }

    public override void StartOfLevel()
    {
        base.StartOfLevel();

        // Difficulty changes the clone count only for pre-emptive-swap bosses. For example, a
        // count of 2 becomes 3 DeathClone on hard and 1 on easy.
        if (cheatDeathCount > 0)
        {
            if (preEmptiveSwap)
            {
                if (Managers.Options.difficultyMode == Difficulty.Mode.hard)
                {
                    cheatDeathCount += 1;
                }
                else if (Managers.Options.difficultyMode == Difficulty.Mode.easy)
                {
                    cheatDeathCount -= 1;
                }
            }
            conditions.AddCondition("DeathClone", cheatDeathCount);
        }
    }

    /// <summary>
    /// Keeps whatever displayName holds, so names set by SetLivName survive.
    /// </summary>
    protected override string GetNewName()
    {
        return displayName;
    }

    protected override void CreateAbilities()
    {
        Dev.Log("LivFinalForm", "CreateAbilities called");
        base.CreateAbilities();

        if (preEmptiveSwap)
        {
            preEmpterAbility = AddAbilityFromMasterAsset(swapAbilityMaster);
        }

        if (actsAfterEveryWizardMove)
        {
            // The as cast leaves reactiveAbility null if the LivQuickshot ability is not a
            // PredictedAbilitySO.
            reactiveAbility = GetAbilityOfType<LivQuickshot>() as PredictedAbilitySO;
        }
    }

    protected override void Update()
    {
        base.Update();

        if (Alive())
        {
            // Refreshed every frame so the markers follow the boss and the wizards as they move.
            SetSwapTarget();
            
            if (dueToSpawnEnemies)
            {
                // Holds the turn briefly while the doors spawn.
                Managers.Turn.UnitIsActingFor(0.1f);
                
                // The flag is only cleared inside this check, so outside game mode the spawn waits
                // and is retried each frame.
                if (Mode.Game())
                {
                    foreach (EnemyDoor _door in Lists.EnemyDoors)
                    {
                         // Friendly doors and helicopters are left alone; every other door is
                         // unlocked and asked to spawn.
                         if (!_door.spawnFriendly && !(_door is Helicopter)){
                            _door.locked = false;
                            _door.SpawnEnemyIfPossible();

                        }
                    }

                    dueToSpawnEnemies = false;
                }
            }

            // Standing up waits until no unit is acting, so it never interrupts another action.
            if (!Managers.Turn.GetUnitIsActing())
            {
                if (dueToStandUp)
                {
                    Dev.Log("LivHide", gameObject.name, "no-one acting, stand", gridPosition);
                    StandUp();
                    dueToStandUp = false;
                }
            }
        }
    }

    /// <summary>
    /// Takes cover and holds the turn for 0.5 seconds, then leaves the stand-up to Update once no
    /// unit is acting.
    /// </summary>
    public         void DuckSeerOverwatch()
    {
        TakeCover(true);
        Managers.Message.SendMessage("LivDuckedPredictiveBolt", null);
        Dev.Log("LivHide", "ducking to avoid beam");
        dueToStandUp = true;
                       Managers.Turn.UnitIsActingFor(0.5f);
    }

    /// <summary>
    /// Outside overwatch the boss simply stands. Inside it, it stands only outside the wizard turn,
    /// after trying a swap away; during the wizard turn it stays in cover. base.StandUp still runs
    /// if SwapPreEmptively finds no marker.
    /// </summary>
    public override void StandUp()
    {
        if (Alive())
        {
            if (SeerOverwatch.PositionIsInOverwatch(gridPosition))
            {
                if (!Managers.Turn.IsWizardTurn())
                {
                    Dev.Log("LivHide", gameObject.name, "PositionIsInOverwatch and not wiz turn, swapping", gridPosition);
                    SwapPreEmptively();
                    base.StandUp();
                }
                else
                {
                    Dev.Log("LivHide", gameObject.name, "PositionIsInOverwatch but wiz turn, can't swap, not standing", gridPosition);
                }
            }
            else
            {
                Dev.Log("LivHide", gameObject.name, "Position not in Overwatch, safe to stand", gridPosition);
                base.StandUp();
            }
        }
    }

    

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        // Fall detection: leaving walkable ground after having stood on it counts as a death that
        // can be cheated.
        if (Dev.PositionIsWalkableGround(gridPosition))
        {
            Dev.Log("LivFall", gridPosition, "is walkable" );
            lastKnownGoodPosition = gridPosition;
        }
        else
        {
            if (lastKnownGoodPosition != GridPosition.NullGridPosition)
            {
                Dev.Log("LivFall", gridPosition, "not walkable, cheating");
                // Runs every fixed step while off the ground, but CheatDeath sets wasKilled in
                // both of its branches, so only the first call has any effect.
                CheatDeath(conditions.HasCondition("Shaken"), true);
            }
        }
    }

    public override void StartOfTurn()
    {
        base.StartOfTurn();
        // Both deferred cover flags reset each turn before the boss stands up again.
        takeCoverOnArrival = false;
        dueToStandUp = false;

        if (Alive())
        {
            Dev.Log("LivHide", gameObject.name, "startofturn, calling standup, bools set to false, state is:", physicalState, gridPosition);
            StandUp();
        }
    }

    

    /// <summary>
    /// Chooses between final death and cloning by the DeathClone count. For example, with 2 left
    /// the clone inherits 1; that clone's clone inherits 0, and when the zero-count boss dies it
    /// takes the first branch. The original is marked wasKilled either way, so no boss cheats death
    /// twice.
    /// </summary>
    private       void CheatDeath(bool _shaken, bool _fellOffLevel = false)
    {
        int _deathCloneCount = conditions.GetConditionCount("DeathClone");

        if (cheatsDeath && !wasKilled)
        {
            if (_deathCloneCount < 1)
            {
                // Slow motion is applied at most once per boss; final death passes a fixed 3 where
                // cloning uses deathSlowmoDuration.
                if (!slowmoTriggered)
                {
                    Managers.Time.ChangeTimeScale(deathSlowmoScale, 3, deathSlowmoLeadout, deathSlowmoDelay);
                    slowmoTriggered = true;
                }

                Managers.Speech.HandleMessage(GameSpeechManager.livDeadMessage);
                wasKilled = true;
                Dev.Log("LivDeathSlowmo", "no cheats left, longer slowmo tirggered");

                // The achievement is granted only when the death came from leaving walkable
                // ground.
                if (_fellOffLevel)
                {
                    Managers.Steam.SetAchievement("ACH_DEFEN_LIV");
                }

                EnemyDoor _doorToLaunchDoor = Lists.EnemyDoors.FirstOrDefault(_door => _door.spawnFriendly && _door.useBlinkOutOrder);

                // Granted when the friendly blink-out door still has enemies left to spawn at the
                // moment of death.
                if (_doorToLaunchDoor != null && _doorToLaunchDoor.AnyEnemiesLeftToSpawn)
                {
                    Managers.Steam.SetAchievement("ACH_LIV_FAST");
                }
                
                
                
            }
            else
            {
                
                Managers.Message.SendMessage("LivCheatDeath", null);
                Dev.Log("DeathMessage", "Liv sending msg");
                Managers.Speech.HandleMessage(GameSpeechManager.livCheatedDeath);
                Dev.Log("LivFall", "cheat checks passed");
                Dev.Log("ChangeTimeScale", "<color=red>Liv about to ChangeTimeScale</color>");
                if (!slowmoTriggered)
                {
                    Managers.Time.ChangeTimeScale(deathSlowmoScale, deathSlowmoDuration, deathSlowmoLeadout, deathSlowmoDelay);
                    slowmoTriggered = true;
                }
                
                
                
                // Counted before the clone is instantiated. With one boss in the list, this one is
                // renamed "Dead <base> 1" and the clone "<base> 2".
                int _iteration = Lists.Enemies.Where(enemy => enemy is LivKennedyBoss).Count();
                
                GameObject   _theChild       = Instantiate(prefabForCheatDeath);
                LivKennedyBoss _newKennedy      = _theChild.GetComponent<LivKennedyBoss>();
                Managers.Message.SendMessage("LivDeathClone", _newKennedy.gameObject);
                
                SetLivName("Dead " + baseName + " " + _iteration);
                wasKilled = true;
                // Cleared on the dying boss so the remaining count lives only on the clone.
                conditions.ClearCondition("DeathClone");

                _newKennedy.SetLivName(baseName + " " + (_iteration+1));
                _newKennedy.gameObject.CopyTransformFrom(transform);
                // Placing the clone on the last walkable cell keeps a clone made after a fall on
                // solid ground.
                _newKennedy.transform.position = lastKnownGoodPosition.AsVector3();
                _newKennedy.EnterGameplayMidTurn();
                // Marked as not done so the clone can still act this turn.
                _newKennedy.turnCompleted = false;
                Managers.Events.SetColour(classSO.signatureColour);
                Managers.Events.Log(displayName, "created a clone (?!) to cheat death");
                Managers.Sound.PlaySound(Managers.Sound.manaGainSound, SoundType.Gameplay);
                _newKennedy.MoveSomewhere();

                if (Managers.Turn.IsWizardTurn())
                {
                    // The clone ducks in OnArrive when it appears during the wizard turn.
                    _newKennedy.takeCoverOnArrival = true;
                }
                
                Dev.Log("LivHide", "created", _newKennedy.gameObject.name, "takeCoverOnArrival");
                _newKennedy.conditions.ChangeConditionCountTo("DeathClone", _deathCloneCount - 1 );
                // The parent's current max health is copied before any increase, so increases
                // stack down the chain. For example, base 10 with an increase of 2 gives 12, then
                // 14.
                _newKennedy.maxHealth = maxHealth;

                // A Shaken boss passes Shaken to its clone and blocks the health increase.
                if (_shaken)
                {
                    _newKennedy.conditions.AddCondition("Shaken", 1);
                    Managers.UI.ShowAnnotation(_newKennedy, "Shaken: failed to improve clone", Managers.StatusItems["Shaken"], Sentiment.positive);
                }
                else if (healthIncreaseForClones > 0)
                {
                    Managers.UI.ShowAnnotation(_newKennedy, "Tougher clone created", Managers.StatusItems["Health"], Sentiment.negative);
                    _newKennedy.maxHealth += healthIncreaseForClones;
                }
                else
                {
                    Managers.UI.ShowAnnotation(_newKennedy, "Clone created", Managers.StatusItems["Health"], Sentiment.negative);
                }

                _newKennedy.SetHealthToMax();

                Condition _attacksRemaining = _newKennedy.conditions.GetCondition("AttacksRemaining");

                if (_attacksRemaining != null)
                {
                    // The clone gets one attack fewer than the parent, never below 0. For example,
                    // 3 gives 2 and 0 gives 0.
                    int _attacksRemainingForCloneNumber = Mathf.Clamp(conditions.GetConditionCount("AttacksRemaining") - 1, 0, 99);
                    _attacksRemaining.SetCountTo(_attacksRemainingForCloneNumber);
                }
                Dev.Log("LivAct", "cheating death");
            }
        }
    }

    public override void TakeDamage(int _damage, Vector3 _sourcePosition, Person _damageDealer, bool _ignoreArmour = false)
    {
        // Read before base.TakeDamage, so whether the clone is shaken depends on the boss's state
        // when it was hit.
        bool wasShaken = conditions.HasCondition("Shaken");
        base.TakeDamage(_damage, _sourcePosition, _damageDealer, _ignoreArmour);
        
        if (Managers.Turn.IsWizardTurn())
        {
            if (Managers.Turn.GetLastUsedAbility().abilityName == "Swap")
            {
                Managers.Message.SendMessage("SwapLivDamage", null);
            }
        }

        // Any death by damage goes through CheatDeath, which decides between cloning and final
        // death.
        if (!Alive())
        {
            CheatDeath(wasShaken);
        }
    }

    private       void SetLivName(string _newName)
    {
        gameObject.name = _newName;
        displayName = _newName;
    }

    /// <summary>
    /// Grants one move use so the clone can always move, picks the cell with the cover selector,
    /// and drops any queued attack.
    /// </summary>
    public        void MoveSomewhere()
    {
        moveAbility.UsesRemaining = 1;
        GridPosition theTarget = takeCoverSelector.FindBestMoveOption(this);
        moveAbility.CommitAbility(theTarget);
        Dev.Log("LivAct", "MoveSomewhere", Managers.Turn.GetUnitIsActing());

        CancelAttack();
    }

    public                override void OnArrive()
    {
        base.OnArrive();
        
        CancelAttack();
        
        Dev.Log("LivAct", "OnArrive", Managers.Turn.GetUnitIsActing());
        Dev.Log("LivHide", gameObject.name, "arrived at", gridPosition);

        if (takeCoverOnArrival)
        {
            // Only the last clone, with no DeathClone left, calls in reinforcements; the spawn
            // itself runs later in Update through dueToSpawnEnemies.
            if (conditions.GetConditionCount("DeathClone") < 1)
            {
	            Managers.Speech.StartWithDelay(1);
	            Managers.Speech.Say(CharacterNames.Liv, "Fuck it. Kennedy to Gadden: send up the big guns.");
                dueToSpawnEnemies = true;
            }
            Dev.Log("LivHide", gameObject.name, "taking cover on arrival", gridPosition);
            UseTakeCoverIfWeHaveIt();
            takeCoverOnArrival = false;
        }
    }

    /// <summary>
    /// Creates both markers on first use under the level container, sets their owner, then puts one
    /// on the target and one on the boss.
    /// </summary>
    private       void SetSwapMarkerPosition(Vector3 targetPos)
    {
        Dev.Log("PreEmptUpdate", "swap available, has target at ", targetPos);

        if (swapMarkerInstance == null)
        {
            Dev.Log("PreEmpt", "swap available, has target at ", targetPos);
            Dev.Log("PreEmpt", "but marker didn't exist, creating");
            swapMarkerInstance = Instantiate(swapMarkerPrefab, Managers.Level.levelContainer);
            swapMarkerInstance.GetComponent<PreEmptiveSwapTarget>().owner = this;
        }

        if (selfSwapMarkerInstance == null)
        {
            selfSwapMarkerInstance = Instantiate(swapMarkerPrefab, Managers.Level.levelContainer);
            selfSwapMarkerInstance.GetComponent<PreEmptiveSwapTarget>().owner = this;
        }

        swapMarkerInstance.transform.position = targetPos;
        selfSwapMarkerInstance.transform.position = transform.position;
        Dev.Log("PreEmpt", "marker pos is", swapMarkerInstance.transform.position);
    }

    private List<TargetableObject> swapTargets = new List<TargetableObject>();

    /// <summary>
    /// Prefers living wizards other than the selected one, skipping illusions that have not
    /// finished their turn. Only if no wizard qualifies does it fall back to living targets with a
    /// solid target on their cell, away from the selected wizard's cell and the boss's own. The
    /// closest candidate wins. With no candidate, or the ability unavailable, both markers are
    /// destroyed.
    /// </summary>
    private       void SetSwapTarget()
    {
        bool canSwap = false;
        swapMarkerLog = "log not set";

        if (preEmptiveSwap && preEmpterAbility.IsAvailable())
        {
            swapMarkerLog = "swap available but no target";
            Dev.Log("PreEmptUpdate", "swap available, but is there a target?");
            swapTargets.Clear();
	        
            
            foreach (Wizard _target in Lists.Wizards)
            {
                if (_target != Managers.Control.GetSelectedWizard() && _target.Alive())
                { 
                    if (!_target.illusion || _target.illusionTurnCompleted)
                    {
                        swapMarkerLog = "swap found Wizard target" + _target.ToString();
                        Dev.Log("PreEmptUpdate", swapMarkerLog);
	                
                        swapTargets.Add(_target);
                        canSwap = true;
                    }
                }
            }

            if (!canSwap)
            {
                // Stays null when no wizard is selected, so the fallback then excludes no wizard
                // cell.
                GridPosition whereWizardIs = null;
                if (Managers.Control.GetSelectedWizard() != null)
                {
                    whereWizardIs = Managers.Control.GetSelectedWizard().gridPosition;
                }
                foreach (TargetableObject _target in Lists.Targets)
                {
                    if (_target.gridPosition != whereWizardIs && _target.gridPosition != gridPosition && _target.Alive() && Dev.SolidTargetAtPosition(_target.gridPosition) != null)
                    {
                        swapMarkerLog = "swap found obj target" + _target.ToString();
                        Dev.Log("PreEmptUpdate", swapMarkerLog);
	                
                        swapTargets.Add(_target);
                        canSwap = true;
                    }
                }
            }

            if (canSwap)
            {   
                TargetableObject _closestValidSwapTarget = Dev.GetClosestObjectInList(swapTargets, gridPosition);
                SetSwapMarkerPosition(_closestValidSwapTarget.transform.position);
            }
        }
        else
        {
            swapMarkerLog = "swap not available";
        }

        if (!canSwap)
        {
            if (swapMarkerInstance != null)
            {
                Destroy(swapMarkerInstance);
                swapMarkerInstance = null;
                Dev.Log("PreEmpt", "canSwap false but marker exists, destroying. it's now", swapMarkerInstance);
            }

            if (selfSwapMarkerInstance != null)
            {
                Destroy(selfSwapMarkerInstance);
                selfSwapMarkerInstance = null;
            }
        }
    }

    public override void OnBeingTargeted(Person _attacker)
    {
        base.OnBeingTargeted(_attacker);

        // Swapping in response is limited to the wizard turn; at other times the boss stays put.
        if (Managers.Turn.IsWizardTurn())
        {
            Dev.Log("PreEmpt", "wizard turn:", swapMarkerLog);
            Dev.Log("LivHide", gameObject.name, "OnBeingTargeted, is wiz turn, last swaplog was:", swapMarkerLog);
            SwapPreEmptively();
        }
        else
        {
            Dev.Log("LivHide", gameObject.name, "OnBeingTargeted, NOT wiz turn, not swapping.");
        }
    }

    /// <summary>
    /// Swaps onto the marked cell if a marker exists; otherwise it only logs why the ability is
    /// unavailable.
    /// </summary>
    private       void SwapPreEmptively()
    {
        if (preEmptiveSwap)
        {
            Dev.Log("LivHide", gameObject.name, "<color=red>SwapPreEmptively</color>");
            if (swapMarkerInstance != null)
            {
                Dev.Log("LivHide", gameObject.name, "has a swapmarker", swapMarkerInstance, "at", swapMarkerInstance.transform.position, "swapping");
                preEmpterAbility.CommitAbility(swapMarkerInstance.transform.position.AsGridPosition());
                Managers.Message.SendMessage("LivSwap", gameObject);
            }
            else
            {
                Dev.Log("LivHide", gameObject.name, "no swapmarker, log", swapMarkerLog);
                preEmpterAbility.LogWhyNotAvailable("LivHide");
            }
        }
    }

    /// <summary>
    /// Added to each clone's copied max health unless the dying boss was Shaken.
    /// </summary>
    public int healthIncreaseForClones;
    private bool slowmoTriggered;

    public    override void SaveData(IDataBlockRecorder writer)
    {
        base.SaveData(writer);
        // Kill state is not written in the level editor, so editor saves hold only the base data.
        if (!Managers.Save.inLevelEditor)
        {
            writer.WriteComment("LivBoss");
            writer.WriteData("WasKilled", wasKilled);
            writer.WriteData("slowmoTriggered", slowmoTriggered);

        }
    }

    public    override void LoadData(DataBlock data)
    {
        base.LoadData(data);
        // Both flags default to false when absent, matching a fresh boss.
        wasKilled = data.GetBoolValueOrDefault("WasKilled", false);
        slowmoTriggered = data.GetBoolValueOrDefault("slowmoTriggered", false);
        
    }

    public    override void FinishLoadingData()
    {
        base.FinishLoadingData();
        // Copies the loaded displayName onto the GameObject's name, as SetLivName keeps the two
        // equal.
        SetLivName(displayName);
    }
}
