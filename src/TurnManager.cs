/*
 * Runs a level's turn cycle as a state machine that FixedUpdate advances through TurnSequence each
 * fixed tick. The cycle goes from the start of the wizard turn, to the wizard turn where the
 * player gives orders and previews them, to a foresee phase that plays predicted actions from a
 * queue, to the enemy turn that runs doors and then unpredicted enemy actions, and back. A
 * reaction state can interrupt the wizard turn or the foresee phase and then returns to it. Units
 * report that they are acting by raising one shared countdown, queues advance only once it has run
 * out, and when it runs out the code checks for reactions and asks Update to rebuild enemy plans.
 * Player input arrives as public signal flags that are cleared at the end of every tick, while
 * saving, rewinding and previews go through Managers.Save.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using System.Linq;
using Wizards.AI;
using Wizards.People;
using Wizards.Interactive;
using Wizards.SaveSystem;

public class TurnManager : SingletonSaveBehaviour {
  /// <summary>
  /// notReady is the starting value and stays until StartOfLevel or GoToWizardTurn sets another
  /// state; reactiveActions always hands control back to the state stored in
  /// reactionStateToRestore.
  /// </summary>
  public enum States { startOfWizardTurn, wizardTurn, predictedActions, unpredictedEnemyTurn, notReady, reactiveActions }
  public States state { get; private set; } = States.notReady;
  /// <summary>
  /// Set by the three methods that start a reaction phase, to wizardTurn or predictedActions, and
  /// restored once the reaction queue is empty.
  /// </summary>
  private States reactionStateToRestore = States.notReady;
  /// <summary>
  /// Shared countdown in seconds, where a value above zero means some unit is acting. The signal
  /// methods only ever raise it through Mathf.Max, TurnSequence lowers it by fixedDeltaTime, and
  /// the tick on which it reaches zero triggers the reaction check and the plan update.
  /// </summary>
  private float secondsUntilUnitsFinishActing = 0;
  /// <summary>
  /// Entries are peeked and their PerformAction is called once per tick until it returns true, and
  /// only then are they dequeued, so one entry can span many ticks.
  /// </summary>
  private Queue<IActionQueueEntry> actionQueue, reactionQueue;
  /// <summary>
  /// One-tick input flags: the handler for the current state reads them and ResetSignals clears all
  /// five at the end of every TurnSequence, so a flag that the current state does not read is
  /// dropped.
  /// </summary>
  public bool resetTurnSignal;
  public bool rewindSignal;
  public bool repeatSignal;
  public bool foreseeSignal;
  public bool endTurnSignal;
  /// <summary>
  /// Raised when acting ends or a preview changes or clears, and consumed by Update during the
  /// wizard or reaction state to rebuild every enemy plan.
  /// </summary>
  private bool updatePlanSignal;
  private bool pauseAfterPredictedActions;
  /// <summary>
  /// While true, the end-of-acting check in TurnSequence does not look for reactions; it is cleared
  /// at the start of each wizard turn and on every tick of the reaction state.
  /// </summary>
  public bool pendingReactionPhase = false;
  /// <summary>
  /// Caps chained reaction rounds: with a limit of 1, the first empty reaction queue bumps the
  /// count to 1 and signals acting so another round can start, and the next empty queue resets the
  /// count and cancels all pending reactions.
  /// </summary>
  private static readonly int maxReactionRecurses = 1;
  private int reactionRecurseCount = 0;
  /// <summary>
  /// frame counts Update calls; framesSinceLastUnitActed counts consecutive frames with nothing
  /// acting and is reset to 0 on any frame where a unit acts.
  /// </summary>
  public int frame;
  public int framesSinceLastUnitActed;
  public bool gameOver;

  /// <summary>
  /// Unity loads data serialized under the name turnCount into this field. It goes up by one at the
  /// end of each enemy turn and is saved under the key "TurnCount".
  /// </summary>
  [FormerlySerializedAs("turnCount")]
  public int turnsCompleted;
  /// <summary>
  /// Counts enemy turns that end while at least one wizard is SeenByAI.
  /// </summary>
  public int surviveTurnCount;
  /// <summary>
  /// Holds the turnsCompleted value at which the finale dialog last started, so that dialog starts
  /// at most once per turn.
  /// </summary>
  private int dialogTurnsCompleted = 0;

  /// <summary>
  /// The action being hovered for preview; it stays active only while SetPreview keeps refreshing
  /// its frame count.
  /// </summary>
  private PreviewActionTuple currentPreview = null;

  /// <summary>
  /// Rebuilt from the save system's previous usage strings, in index order 0 to RewindCount-1, and
  /// read from its end by GetLastUsedAbility.
  /// </summary>
  public List<string> abilityUsageList { get; private set; } = new List<string>();
  /// <summary>
  /// Pipe-separated usage string that needs at least three fields: field 0 is parsed as a person's
  /// instance ID and field 1 is an ability class name.
  /// </summary>
  public string repeatAbilityString;
  /// <summary>
  /// Built by MakePredictedActorsList; its count plus the people with foreseeable conditions gives
  /// GetPredictedActionCount.
  /// </summary>
  public List<ActiveObject> predictedActorsList = new List<ActiveObject>();

  /// <summary>
  /// Re-armed to ordersDelayFrameCount on every frame that orders are blocked, so orders are
  /// accepted only after 4 unblocked Update frames in a row.
  /// </summary>
  private int readyForOrdersDelay = 0;
  private const int ordersDelayFrameCount = 4;

  /// <summary>
  /// Person and ability class name pair returned by GetLastUsedAbility.
  /// </summary>
  public class AbilityUsage {

    public readonly Person owner;
    public readonly string abilityName;

    public AbilityUsage(Person _owner, string _abilityName) {
      owner = _owner;
      abilityName = _abilityName;
    }
  }

  public Wizard lastWizardToAct;
  public Person lastPersonToAct;
  public override string SaveName { get { return "TurnManager"; } }
  public override SingletonSaveBehaviour.SaveModes SaveMode { get { return SingletonSaveBehaviour.SaveModes.TurnStateOnly; } }

  public GameObject styleFanfare;

  /// <summary>
  /// One-based turn number: with 0 turns completed this is turn 1.
  /// </summary>
  public int ThisTurnNumber { get { return turnsCompleted + 1; } }
  public bool FirstTurn { get { return turnsCompleted == 0; } }

  /// <summary>
  /// Set from the count of Lists.Wizards in StartOfLevel; AnyWizardIsDown compares living real
  /// wizards plus blinked-out wizards against it.
  /// </summary>
  public int wizardsPresentAtStartOfLevel;
  public int wizardsBlinkedOut;
  /// <summary>
  /// Snapshot of wizardsBlinkedOut taken at the start of each wizard turn, used by
  /// AnyWizardBlinkedOutThisTurn.
  /// </summary>
  public int wizardsBlinkedOutBeforeTurn;
  public bool banksDeathsDoored;
  /// <summary>
  /// Latches to true once WizardsEnteredLevel holds during a wizard turn, so commit is not blocked
  /// again for the rest of the level; StartOfLevel and LoadData set it again.
  /// </summary>
  private bool wizardsEnteredLevelAtLeastOnce = false;
  public int cachesDestroyed = 0;


  public bool foreseeButtonHover = false; // Make it true when the foresee turn in bottom right corner is hovered over.

  public MinesManaStash minesManaStash;

  /// <summary>
  /// Recomputed on each plan update: true when any wizard has a preview position set.
  /// </summary>
  public bool EnemyPlansUsingWizardPreview { get; private set; }

  /// <summary>
  /// Creates both queues, so base.Awake and this setup must run before any TurnSequence tick
  /// touches them.
  /// </summary>
  void Awake() {
    base.Awake();
    actionQueue = new Queue<IActionQueueEntry>();
    reactionQueue = new Queue<IActionQueueEntry>();
    turnsCompleted = 0;
    surviveTurnCount = 0;
    readyForOrdersDelay = 0;
    dialogTurnsCompleted = 0;

    foreseeButtonHover = false;

    wizardsEnteredLevelAtLeastOnce = false;
  }

  /// <summary>
  /// Runs the handler for the current state first and then ticks the acting countdown, so whatever
  /// a handler signals on this tick is included before the countdown is checked.
  /// </summary>
  void TurnSequence() {

    Dev.LogSingle(state.ToString(), "EnemyPlans");

    if (state == States.startOfWizardTurn) {
      StartOfWizardTurn();
    } else if (state == States.wizardTurn) {
      WizardTurn();
    } else if (state == States.predictedActions) {
      PredictedActions();
    } else if (state == States.unpredictedEnemyTurn) {
      UnpredictedEnemyTurn();
    } else if (state == States.reactiveActions) {
      ReactiveActions();
    }

    // The countdown ticks only while positive, and the tick that takes it to zero or below is the
    // moment every unit has finished acting.
    if (secondsUntilUnitsFinishActing > 0) {
      secondsUntilUnitsFinishActing -= Time.fixedDeltaTime;
      if (secondsUntilUnitsFinishActing <= 0) {
        Dev.Log("ReactiveFirst", "noone acting");
        // Check for the need to react before proceeding:

        IEnumerable<Person> peopleNeedingReaction = Enumerable.Empty<Person>();
        // Reactions are gathered only in the wizard turn or the foresee phase; in every other
        // state the set stays empty and control falls to the cleanup branch. Union lists wizards
        // before enemies and drops duplicates.
        if ((state == States.wizardTurn || state == States.predictedActions) && !pendingReactionPhase) {
          Lists.ReorderEnemies(); //shengarth,bomberwhatever, need to do their ranged attack before anything moves
          peopleNeedingReaction = Lists.Wizards.Union<Person>(Lists.Enemies).Where(p => p.NeedsToReact());
        }
        // When anyone needs to react, this switches to reactiveActions; updatePlanSignal is still
        // raised below.
        if (peopleNeedingReaction.Any()) {
          StartReactionAbilities(peopleNeedingReaction);
        } else {
          // With no reactions pending, context abilities are rebuilt and danger tiles cleared.
          // Outside the reaction state the chain counter also resets and enemy reactions are
          // cancelled.
          Lists.Wizards.ForEach(_wizard => _wizard.SetUpContextAbilitiesForCurrentPosition());
          Managers.DangerGrid.ClearDangerousTiles();
          // exited last moving state
          if (state != States.reactiveActions) {
            reactionRecurseCount = 0;
            // at top level, unpredict trample enemies
            foreach (Enemy enemy in Lists.Enemies.Where(e => e.HasReactionAbility())) {
              enemy.CancelReaction();
            }
          }
        }
        // Raised in both branches, so every end of acting leads to a plan rebuild in the next
        // Update during the wizard or reaction state.
        updatePlanSignal = true;
      }
    } else if (state == States.wizardTurn && !pendingReactionPhase) {
      //  Nothing active in this mode - reactable abilities in wizard mode without an actor should be ignored. make sure they are unpredicted
      foreach (Person p in Lists.Wizards.Union<Person>(Lists.Enemies).Where(p => p.NeedsToReact())) {
        Dev.LogError("ReactiveActions", p.displayName, "needs to react, but not triggered during reaction window. Cancelling reactions");
        p.CancelReaction();
      }

      // Checked only while nothing is acting in the wizard turn; once true it is not recomputed.
      if (!wizardsEnteredLevelAtLeastOnce) {
        wizardsEnteredLevelAtLeastOnce = WizardsEnteredLevel();
      }


    }

    // Runs on every tick in every state, including notReady and startOfWizardTurn.
    ResetSignals();

    Dev.Log("UnitIsActing", "Unit is acting: ", GetUnitIsActing());

  }

  /// <summary>
  /// Resets the per-level counters and initializes every level object. It then clears both planners
  /// and has each enemy plan its predicted ability in reordered order, and finally enters
  /// startOfWizardTurn.
  /// </summary>
  public void StartOfLevel() {
    turnsCompleted = 0;
    surviveTurnCount = 0;
    wizardsBlinkedOut = 0;
    wizardsBlinkedOutBeforeTurn = 0;
    cachesDestroyed = 0;
    wizardsPresentAtStartOfLevel = Lists.Wizards.Count();

    wizardsEnteredLevelAtLeastOnce = false;

    Turret.AssignTerminals();
    // Security doors get terminals only when more than one door-control terminal exists.
    if (Lists.ControlTerminals.Where(terminal => terminal is DoorControlsTerminal).Count() > 1) {
      SecurityDoor.AssignTerminals();
    }

    foreach (ActiveObject ao in Lists.ActiveObjects) {
      ao.StartOfLevel();
      ao.transform.position = ao.transform.position.WithChangedY(0); // Level objects ALWAYS start at Y = 0, suck it unity
    }
    foreach (Person p in Lists.People) {
      p.StartOfLevelActions();
    }
    foreach (EnemyDoor door in Lists.EnemyDoors) {
      door.StartOfLevel();
    }
    foreach (Interactible i in Lists.Interactibles) {
      i.StartOfLevel();
    }
    // Plans are cleared after the reorder and before any enemy plans, so each enemy plans against
    // the plans made earlier in this pass only.
    Lists.ReorderEnemies();
    Managers.DamagePlanner.ClearPlans();
    Managers.ResurrectionPlanner.ClearPlans();
    foreach (Enemy e in Lists.Enemies) {
      e.PlanPredictedAbilityIfPossible();
    }
    foreach (ShieldGenerator shield in Lists.ShieldGenerators) {
      shield.StartOfLevel();
    }
    Managers.UI.InitializeInstructionsPanel();
    Managers.Level.ResetConfidenceGoals();

    RecreateAbilityUsageList();

    //characterText
    HashSet<CharacterNames> costumedNames = new HashSet<CharacterNames>();
    // Counts distinct characters whose assigned costume differs from the default, skipping wizards
    // with ignoreCostume; two wizards of the same character count once, and five or more distinct
    // characters set the achievement.
    foreach (Wizard w in Lists.Wizards) {
      CharacterNames names = w.classSO.character;
      if (!costumedNames.Contains(names) && !w.ignoreCostume) {
        if (Managers.Characters.GetAssignedCostume(names) != Managers.Characters.GetDefaultCostume(names)) {
          costumedNames.Add(names);
        }
      }
    }
    if (costumedNames.Count >= 5) {
      Managers.Steam.SetAchievement("ACH_MULTI_COSTUME");
    }



    // Set last, so the first tick after this runs StartOfWizardTurn on a fully prepared level.
    state = States.startOfWizardTurn;
  }

  void StartOfWizardTurn() {
    Dev.Log("TurnState", "startOfWizardTurn");

    // Trace: on the first turn both values are 0, so no dialog runs; after the first enemy turn
    // turnsCompleted is 1, the dialog starts and dialogTurnsCompleted becomes 1.
    if (Managers.Level.HasFinaleDialog && dialogTurnsCompleted < turnsCompleted) {
      Managers.Level.StartFinaleTurnDialog();
      dialogTurnsCompleted = turnsCompleted;
    }

    // While dialogue mode is on, the whole start-of-turn block is skipped and the state stays
    // startOfWizardTurn, so it is retried on every tick until dialogue ends.
    if (Mode.Dialogue() == false) { //dialogueless tutorial hack - ideally the tutorial should be doing stuff in a non blocking way to avoid this issue in the first place
      Managers.DangerGrid.ClearDangerousTiles();
      Managers.Events.AddGapToLog();
      Managers.Events.SetColour(Color.green);
      Managers.Events.Log("Start of player turn", ThisTurnNumber);
      foreach (ThrowableCover cover in Lists.ThrowableCover) {
        cover.StartOfTurn();
      }
      foreach (Wizard w in Lists.Wizards) {
        w.StartOfTurn();
      }
      Managers.Control.SelectLastUsedWizard();

      // When all wizards are down the state is left at startOfWizardTurn with gameOver set.
      // Otherwise the turn state is saved before entering wizardTurn, and that saved state is what
      // ResetTurn later restores.
      if (AllWizardsAreDown()) {
        gameOver = true;
      } else {
        Dev.Log("TurnCounter", "Turn count:", turnsCompleted);
        Managers.Save.SaveTurnState();
        state = States.wizardTurn;
      }

      Managers.UI.ShowTurnNumberPanel(turnsCompleted + 1);
      Managers.UI.turnButtonArea.SlideOn();
      Managers.UI.instructionPanel.PlaySlideUpAnimation();

      // Taken here so AnyWizardBlinkedOutThisTurn measures only blink-outs after this point.
      wizardsBlinkedOutBeforeTurn = wizardsBlinkedOut;
      pendingReactionPhase = false;
      // Starts a three-tick countdown so the end-of-acting logic, the reaction check and the plan
      // rebuild, runs at the start of every turn.
      UnitIsActingSignal();
    }
  }

  /// <summary>
  /// UpdatePreview runs first so a stale preview is cleared before any signal is handled.
  /// </summary>
  private void WizardTurn() {
    UpdatePreview();
    Dev.Log("TurnState", "wizardTurn");

    // With something to foresee, only foreseeSignal advances and endTurnSignal is ignored. With
    // nothing to foresee, endTurnSignal enters the foresee phase, which ends at once and moves to
    // the enemy turn or to level completion.
    if (AnythingToForesee()) {
      if (foreseeSignal) {
        if (ActivePreview()) {
          // The preview is cleared first so the move state saved next is the unpreviewed one,
          // since ClearPreview loads the pre-preview state.
          ClearPreview();
          Lists.People.ForEach(p => p.ClearPredictions());
        }
        Managers.Save.SaveMoveState("Foreseeing");
        StartPredictedActions();
      }
    } else if (endTurnSignal) {
      if (ActivePreview()) {
        ClearPreview();
      }
      Dev.Log("Preview", "nextTurnSignal received in wizard tutrn");
      if (LevelIsStillCompletable()) {
        Managers.Save.SaveMoveState("Foreseeing");
        StartPredictedActions();
      }
    }
    // Reset and rewind return at once; repeat falls through to the end of the handler.
    if (resetTurnSignal) {
      ResetTurn();
      return;
    } else if (rewindSignal) {
      Rewind();
      return;
    } else if (repeatSignal) {
      RepeatAction();
    }
  }

  /// <summary>
  /// The head entry stays queued and is called again on later ticks until PerformAction returns
  /// true; a null head is dropped with an error.
  /// </summary>
  private void InvokeActionQueue() {
    IActionQueueEntry entry = actionQueue.Peek();

    if (entry == null) {
      Dev.LogError("action queue entry not found");
      actionQueue.Dequeue();
      return;
    }

    if (entry.PerformAction()) {
      actionQueue.Dequeue();
    }
  }

  /// <summary>
  /// Same peek-perform-dequeue pattern as InvokeActionQueue, applied to the reaction queue.
  /// </summary>
  private void InvokeReactionQueue() {
    if (reactionQueue.Peek().PerformAction()) {
      reactionQueue.Dequeue();
    }
  }

  /// <summary>
  /// Ends the wizard turn for every wizard, enters predictedActions and refills actionQueue in a
  /// fixed order. The order is the mines stash if it is due, cover, grenades, drones, enemies after
  /// a reorder, each person's condition entry, then illusion disappear actions.
  /// </summary>
  private void StartPredictedActions() { //Entering foresee phase
    Dev.Log("Preview", "StartPredictedActions");
    foreach (Wizard w in Lists.Wizards) {
      w.EndOfTurn();
    }
    Managers.DangerGrid.ClearDangerousTiles();
    state = States.predictedActions;
    actionQueue.Clear();

    Dev.Log("PoisonDMG", "TM StartPredictedActions");
    Dev.Log("PoisonDMG", "GetPredictedActionCount", GetPredictedActionCount());


    // Uses the same condition as GetPredictedActionCount, so a due stash alone makes
    // AnythingToForesee true.
    if (minesManaStash != null && turnsCompleted == minesManaStash.fallAfterTurn) {
      actionQueue.Enqueue(minesManaStash);
    }

    // With nothing to foresee, the phase ends in this same call, moving to the enemy turn or to
    // level completion.
    if (AnythingToForesee() == false) {
      if (pauseAfterPredictedActions == false) {
        EndPredictedActions(); // Fix for zero predicted actions
      }
    }
    else {
      foreach (ThrowableCover cover in Lists.ThrowableCover.Where(c => c.ShouldActInForeseePhase())) {
        actionQueue.Enqueue(cover);
      }
      foreach (Grenade grenade in Lists.Grenades) {
        if (grenade.ShouldExplodeInForeseePhase()) {
          actionQueue.Enqueue(grenade);
        }
      }
      foreach (ShieldDrone drone in Lists.ShieldDrones) {
        actionQueue.Enqueue(drone.GetPredictedAction());
      }
      Lists.ReorderEnemies(); //shengarth,bomberwhatever, need to do their ranged attack before anything moves
      foreach (Enemy e in Lists.Enemies) {
        actionQueue.Enqueue(e.GetPredictedAction());
      }
      Dev.Log("PoisonDMG", "TM about to tick conditions");
      foreach (Person p in Lists.People) {
        actionQueue.Enqueue(p.GetForeseeableConditionQueueEntry());
      }
      foreach (Wizard w in Lists.Wizards) {
        if(w.illusion) {
          actionQueue.Enqueue(w.GetFalseProphetDisappearAction());
        }
      }
    }

    Managers.UI.ClearAllAbilityButtons(); // Clear the ability buttons
    // WizardTurn still checks its reset, rewind and repeat flags after this method returns, and
    // clearing them here keeps those flags from acting on this tick.
    ResetSignals();
  }

  /// <summary>
  /// Plays queued entries one at a time, each waiting for the acting countdown. Once the queue is
  /// empty and nothing acts, the phase still waits for endTurnSignal, a completable level and
  /// instructions that allow commit, and rewind is accepted at any point.
  /// </summary>
  private void PredictedActions() {
    Dev.Log("TurnState", "predictedActions");

    if (!GetUnitIsActing() && actionQueue.Count > 0) {
      InvokeActionQueue();
    }
    if (!GetUnitIsActing() && actionQueue.Count == 0 && LevelIsStillCompletable() && Managers.Instructions.AllowCommit() && endTurnSignal) {
      EndPredictedActions();
    }
    if (rewindSignal) {
      Rewind();
    }
  }

  /// <summary>
  /// Tells the instructions that the turn was committed before checking for level completion, so an
  /// instruction completed by committing can finish the level here.
  /// </summary>
  private void EndPredictedActions() {
    Managers.Instructions.HandleMessage(InstructionManager.commitTurnMessage);
    Managers.Control.DeselectWizard();
    if (Managers.Instructions.LevelComplete()) {
      CompleteLevel();
    } else {
      StartEnemyTurn();
    }
  }

  /// <summary>
  /// Entered when the player commits. The queue is refilled with enemy doors and then one deferred
  /// entry that queues enemy actions, and every current enemy gets StartOfTurn.
  /// </summary>
  private void StartEnemyTurn() { //called at the point the player confirms their turn
    Managers.DangerGrid.ClearDangerousTiles();
    Managers.Rooms.RecalculateSealedRooms();
    Managers.Events.SetColour(Color.green);
    Managers.Events.Log("Player ended their turn, starting enemy turn", ThisTurnNumber);

    actionQueue.Clear();

    // OrderBy on a bool puts doors with spawnFriendly false before those with true.
    foreach (EnemyDoor door in Lists.EnemyDoors.OrderBy(_door => _door.spawnFriendly)) {
      door.ResetSpawnFlag();
      actionQueue.Enqueue(door);
    }

    // Enemy actions are queued only when this entry runs, after every door, so enemies spawned by
    // doors this turn are in the reordered list. It enqueues behind itself, returns true to be
    // dequeued, and signals acting so the next entry waits three ticks.
    actionQueue.Enqueue(ActionQueueItemEntry.From(() => {
      Lists.ReorderEnemies(); //shengarth,bomberwhatever, need to do their ranged attack before anything moves
      foreach (Enemy e in Lists.Enemies) {
        actionQueue.Enqueue(e.GetUnpredictedAction());
      }
      Managers.Turn.UnitIsActingSignal();
      return true;
    }));

    // Only enemies present now get StartOfTurn here; enemies spawned during this state get it
    // through PrepareSpawnedEnemy.
    Lists.ReorderEnemies();
    foreach (Enemy e in Lists.Enemies) {
      e.StartOfTurn();
    }

    state = States.unpredictedEnemyTurn;
  }

  /// <summary>
  /// Runs queued door and enemy entries; completability is checked on every tick, and while
  /// gameOver is set only rewind is acted on.
  /// </summary>
  private void UnpredictedEnemyTurn() { //No player input allowed
    Dev.Log("TurnState", "enemyPlanningAndMovement");
    if (!GetUnitIsActing() && actionQueue.Count > 0) {
      Dev.LogSingle("GetUnitIsActing false", "EnemyPlans");
      InvokeActionQueue();
    }
    if (LevelIsStillCompletable() == false) {
      SetGameOver();
    }
    if (gameOver && rewindSignal) {
      Rewind();
    }
    // Reached once the queue has drained, nothing is acting and the game is not over.
    if (!GetUnitIsActing() && actionQueue.Count == 0 && !gameOver) {
      foreach (Enemy enemy in Lists.Enemies) {
        enemy.EndOfTurn();
      }
      foreach (ShieldGenerator shield in Lists.ShieldGenerators) {
        shield.OnEndOfEnemyTurn();
      }
      Managers.Events.SetColour(Color.green);
      Managers.Events.Log("End of enemy turn", ThisTurnNumber);
      // The increment comes before the state change, so the next StartOfWizardTurn sees the new
      // count for its dialog check and turn log.
      turnsCompleted++;
      if (Lists.Wizards.Any(_wiz => _wiz.SeenByAI)) {
        surviveTurnCount++;
      }

      state = States.startOfWizardTurn;
    }
  }

  /// <summary>
  /// Accepted only from wizardTurn or predictedActions; the state being left is stored so
  /// ReactiveActions can return to it.
  /// </summary>
  public void StartReactionAbilities(IEnumerable<Person> _needToReact) {
    if (state != States.wizardTurn && state != States.predictedActions) {
      Dev.LogError("ReactiveActions", "Cannot start Reactive Turn outside of Wizards turn, currently:", state);
      return;
    }
    reactionStateToRestore = state;

    reactionQueue.Clear();
    // Reaction actions are queued in the order of the given sequence; TurnSequence passes wizards
    // first, then enemies in reordered order.
    foreach (Person p in _needToReact) {
      reactionQueue.Enqueue(p.GetReactionAction());
    }

    state = States.reactiveActions;
  }

  /// <summary>
  /// Accepted only from wizardTurn. Each enemy's predicted action is queued as a reaction with an
  /// optional target override, and the overrides are cleared when the reaction queue drains.
  /// </summary>
  public void StartReactiveActionsWithEnemies(IEnumerable<Enemy> _enemies, Person _targetOverride = null) {
    if (state != States.wizardTurn) {
      Dev.LogError("ReactiveActions", "Cannot start Reactive Turn outside of Wizards turn, currently:", state);
      return;
    }
    reactionStateToRestore = state;

    reactionQueue.Clear();
    foreach (Enemy e in _enemies) {
      e.reactionTargetOverride = _targetOverride;
      reactionQueue.Enqueue(e.GetPredictedAction());
    }

    state = States.reactiveActions;
  }



  /// <summary>
  /// Accepted only from wizardTurn; the saved preview state is cleared before the prophet's single
  /// turn action is queued.
  /// </summary>
  public void StartReactiveActionsForFalseProphet(Wizard _prophet) {
    if (state != States.wizardTurn) {
      Dev.LogError("ReactiveActions", "Cannot start Reactive Turn outside of Wizards turn, currently:", state);
      return;
    }
    reactionStateToRestore = state;

    Managers.Save.ClearPreview();
    reactionQueue.Clear();
    reactionQueue.Enqueue(_prophet.GetFalseProphetTurnAction());

    state = States.reactiveActions;
  }

  /// <summary>
  /// Plays reaction entries one at a time while nothing acts; once the queue is empty it clears
  /// target overrides, restores the stored state and either allows one more chained round or
  /// cancels all reactions.
  /// </summary>
  private void ReactiveActions() {
    Dev.Log("TurnState", "reactiveActions");

    pendingReactionPhase = false;
    if (GetUnitIsActing() == false) {
      if (reactionQueue.Count > 0) {
        InvokeReactionQueue();
      } else {
        foreach (Enemy e in Lists.Enemies) {
          e.reactionTargetOverride = null;
        }
        state = reactionStateToRestore;
        if (reactionRecurseCount < TurnManager.maxReactionRecurses) {
          reactionRecurseCount += 1;
          UnitIsActingSignal();
        } else {
          reactionRecurseCount = 0;
          // cancel reactions in any predicted abilities, so they don't execute again
          foreach (Person p in Lists.People.Where(p => p.HasReactionAbility())) {
            p.CancelReaction();
          }
        }
      }
    }
  }

  /// <summary>
  /// During the enemy turn a spawned enemy gets StartOfTurn. In other states it enters gameplay
  /// mid-turn only when the named character is present; otherwise an error is logged and the enemy
  /// is left unprepared.
  /// </summary>
  public void PrepareSpawnedEnemy(Enemy _enemy) {
    if (state != States.unpredictedEnemyTurn) {
      if (Managers.Characters.FindCharacterInGameplay(CharacterNames.Liv) == null) { // The tutorial can call this function while the turn manager is still in its default notReady state
        Dev.LogError("Tried to add enemy to action Queue outside of unpredicted enemy turn", _enemy.name, state.ToString());
        return;
      } else {
        _enemy.EnterGameplayMidTurn();
      }
    } else {
      _enemy.StartOfTurn();
    }
  }

  /// <summary>
  /// True only in the foresee phase while nothing is acting.
  /// </summary>
  public bool ShouldShowOutcomePanel() {
    return state == States.predictedActions && !GetUnitIsActing();
  }

  /// <summary>
  /// yield return null defers CompleteLevel by one frame.
  /// </summary>
  public void CompleteLevelNextFrame() {
    StartCoroutine(CompleteLevelNextFrameRoutine());
  }

  private System.Collections.IEnumerator CompleteLevelNextFrameRoutine() {
    yield return null;
    CompleteLevel();
  }

  /// <summary>
  /// Adds the level time rounded to whole units, records a skip or a completion, saves logs, and
  /// moves to the next level last.
  /// </summary>
  public void CompleteLevel(bool _skipped = false) {
    Managers.Sound.PlaySound(Managers.Sound.levelComplete, SoundType.Gameplay);

    Managers.TotalTime.totalLevelTime += Mathf.RoundToInt(Managers.Level.stats.totalLevelTime);

    if (_skipped) {
      Managers.Analytics.LevelSkipEvent();
    } else {
      Managers.Analytics.LevelCompleteEvent();
    }



    Managers.Music.StopCommentary();
    Managers.TutorialBox.ClearAll();
    Managers.Events.SaveLogToDisk();
    Managers.Save.SaveEventLog();
    Managers.CasualSpeech.RecordCompletedScripts();
    Managers.Message.SendMessage("LevelComplete");
    // Achievements are only set for non-skipped completions; each is queued without syncing and
    // then synced once together.
    if (_skipped ==false) {
      if(Managers.Options.difficultyMode == Difficulty.Mode.custom) {
        Managers.Steam.SetAchievementNoSync("ACH_CUSTOM_DIFF");
      }
      if(Managers.Level.returnMode == LevelManager.ReturnMode.Workshop) {
        Managers.Steam.SetAchievementNoSync("ACH_PLAYER_LEVEL");
      }
      // Sums prevented reinforcements over hostile doors only, so doors with 6 and 4 reach the
      // threshold of 10.
      if (Lists.EnemyDoors.Where(_door => !_door.spawnFriendly).Sum(_door => _door.reinforcementsPreventedCount) >= 10) {
        Managers.Steam.SetAchievementNoSync("ACH_REINFORCE");
      }
      Managers.Steam.SyncPendingAchievements();
    }

    Managers.Level.GoToNextLevel(false, _skipped);
  }

  /// <summary>
  /// Rebuilt on each plan update. Unlike StartPredictedActions, it keeps only active drones and
  /// enemies that WillDoSomethingOnPredictedTurn, and this filtered list is what AnythingToForesee
  /// counts.
  /// </summary>
  private void MakePredictedActorsList() {
    predictedActorsList.Clear();
    // The as-cast with a null check drops grenade list entries that are not Grenade instances.
    predictedActorsList.AddRange(Lists.Grenades.Select(_grenade => _grenade as Grenade).Where(_grenade => _grenade != null && _grenade.ShouldExplodeInForeseePhase()));
    predictedActorsList.AddRange(Lists.ShieldDrones.Where(_drone => _drone != null && _drone.active));

    Dev.Log("CoverAct", "MakePredictedActorsList");
    foreach (ThrowableCover cover in Lists.ThrowableCover.Where(_cover=>_cover.ShouldActInForeseePhase())) {
      Dev.Log("CoverAct", "_cover", cover);
      predictedActorsList.Add(cover);
    }
    Lists.ReorderEnemies(); //shengarth,bomberwhatever, need to do their ranged attack before anything moves
    foreach (Enemy e in Lists.Enemies.Where(_enemy => _enemy.WillDoSomethingOnPredictedTurn())) {
      predictedActorsList.Add(e);
    }

    foreach(Wizard w in Lists.Wizards.Where(_wizard=>_wizard.illusion)) {
      predictedActorsList.Add(w);
    }
  }

  /// <summary>
  /// Trace: 2 predicted actors, 1 person with foreseeable conditions and a stash due on this turn
  /// give 4.
  /// </summary>
  public int GetPredictedActionCount() {
    int count = predictedActorsList.Count() + Lists.People.Count(_person => _person.AnyForeseeableConditions());

    if (minesManaStash != null && minesManaStash.fallAfterTurn == turnsCompleted) {
      count++;
    }
    return count;
  }
  
  /// <summary>
  /// Only real wizards are checked, so illusions never keep a level alive.
  /// </summary>
  public bool AllWizardsAreDown() {
    foreach (Wizard w in Lists.RealWizards) { // The wait must not consider illusions
      if (w.Alive() == true) {
        return false;
      }
    }
    // Reached with no living real wizard; still false while any wizard is blinked out, since that
    // wizard is counted as not down.
    return wizardsBlinkedOut <= 0;
  }

  public bool AnyWizardIsDown() {
    int aliveWizards = Lists.RealWizards.Count(_wizard=>_wizard.Alive());
    // Trace: 4 wizards at the start, 2 alive and 1 blinked out gives 3 < 4, so true.
    return (aliveWizards + wizardsBlinkedOut) < wizardsPresentAtStartOfLevel;
  }

  public bool LevelIsStillCompletable() {
    // All wizards being down is ignored when the current instruction allows it; a missing
    // instruction counts as not allowing it.
    var allWizardsDown = AllWizardsAreDown() && !(Managers.Instructions.CurrentInstruction?.allowAllWizardsDown ?? false);
    return (allWizardsDown == false) && Managers.Level.ObjectivesBlockCommit == false;
  }
  /// <summary>
  /// Requires instruction completion, permission to commit, and CanCommit's turn state,
  /// completability and entry checks.
  /// </summary>
  public bool LevelIsComplete() {
    return Managers.Instructions.LevelComplete() && Managers.Instructions.AllowCommit() && CanCommit();
  }

  /// <summary>
  /// Sends "LevelFailed" and sets gameOver; it is called on every enemy-turn tick in which the
  /// level is not completable.
  /// </summary>
  private void SetGameOver() {
    Managers.Message.SendMessage("LevelFailed");
    gameOver = true;
  }


  public void UnitIsActingSignal() {
    // Guarantees at least three fixed ticks of acting without ever shortening a longer countdown
    // already running.
    secondsUntilUnitsFinishActing = Mathf.Max(secondsUntilUnitsFinishActing, Time.fixedDeltaTime * 3);
  }

  private float actionDuration = 1.5f;

  public void ActionStartedSignal() {
    secondsUntilUnitsFinishActing = Mathf.Max(secondsUntilUnitsFinishActing, actionDuration); // Give the play some margin so the action can start (it must start within 1.5 seconds otherwise the action will kick off early and when the action eventually starts running, whos signal is growing failling out of sync)
  }

  /// <summary>
  /// Like the other signals, this only extends the countdown and never shortens it.
  /// </summary>
  public void UnitIsActingFor(float _duration) {
    secondsUntilUnitsFinishActing = Mathf.Max(secondsUntilUnitsFinishActing, _duration);
  }

  public bool GetUnitIsActing() {
    return secondsUntilUnitsFinishActing > 0;
  }

  public bool NooneActing() {
    return GetUnitIsActing() == false;
  }

  /// <summary>
  /// Clears exactly the five public input flags; updatePlanSignal and pendingReactionPhase are left
  /// alone.
  /// </summary>
  private void ResetSignals() {
    resetTurnSignal = false;
    rewindSignal = false;
    repeatSignal = false;
    foreseeSignal = false;
    endTurnSignal = false;
  }


  /// <summary>
  /// Restores the turn state saved at the start of this wizard turn, returns to wizardTurn and
  /// rebuilds the usage list from the restored save.
  /// </summary>
  private void ResetTurn() {
    Managers.Save.LoadTurnState();
    Managers.Control.SelectLastUsedWizard();
    GoToWizardTurn();
    RecreateAbilityUsageList();
  }

  /// <summary>
  /// Needs a loadable move state and the foresee phase, the wizard turn or a game over.
  /// </summary>
  private void Rewind() {
    Dev.Log("CanRewind", "Rewind called");
    if (CanRewind()) {
      Managers.Effects.PlayRewindEffect();
      Dev.Log("CanRewind", "CanRewind");

      // After a game over, the rewind goes to the start of the last wizard turn instead of the
      // last move.
      if (gameOver) {
        Dev.Log("CanRewind", "Mode is gameover");
        gameOver = false;
        Managers.Save.LoadStartOfLastWizardTurn();
      } else {
        Dev.Log("CanRewind", "Mode is not gameover");
        // Auto-selection is read before loading, because loading and deselecting change the
        // selection.
        bool autoSelected = Managers.Control.AbilityIsAutoSelected();
        AbilitySO selectedAbility = null;
        Managers.Save.LoadLastMoveState();
        if (autoSelected) {
          selectedAbility = GetAbilityToRepeat();
        }
        Managers.Control.DeselectWizard(); //ability auto selected would otherwise get carried over if the wizard that was selected is not the wizard that performed the ability to be repeated
        Managers.Control.SelectLastUsedWizard();
        // The ability is reselected only when the option is on, it was auto-selected, it resolved,
        // and the newly selected wizard has an ability with the same class name.
        if (ControlManager.RewindKeepSelectedAbility && autoSelected && selectedAbility != null && Managers.Control.GetSelectedWizard().GetAbilityByClassName(selectedAbility.AbilityClassName) != null) {
          Managers.Control.GetSelectedWizard().SetSelectedAbilityClassName(selectedAbility);
          Managers.Control.ClearLastSelectedAbility();
        }
        GoToWizardTurn();
        Managers.Message.SendMessage("Rewind");
      }
      // The countdown is zeroed and then raised to three ticks, so the reaction check and plan
      // rebuild run against the restored state.
      secondsUntilUnitsFinishActing = 0;
      Managers.Turn.UnitIsActingSignal();
      RecreateAbilityUsageList();
    }
  }

  private void RepeatAction() {
    RepeatLastAbility();
  }

  /// <summary>
  /// Also rebuilds each wizard's context abilities for its current position, and shows the turn UI
  /// only when asked.
  /// </summary>
  public void GoToWizardTurn(bool _showTurnUI = false) {
    state = States.wizardTurn;
    Lists.Wizards.ForEach(_wizard => _wizard.SetUpContextAbilitiesForCurrentPosition());
    if (_showTurnUI) {
      Managers.UI.ShowTurnNumberPanel(turnsCompleted + 1);
      Managers.UI.turnButtonArea.SlideOn();
    }
  }

  public void SetNotReady() {
    state = States.notReady;
  }

  /// <summary>
  /// Trace: "42|SomeAbility|x" gives instance 42 and class name SomeAbility. The result is null
  /// when the string is empty, has fewer than three fields, has a non-numeric ID, the person is not
  /// found, or the person lacks the ability.
  /// </summary>
  private AbilitySO GetAbilityToRepeat() {
    if (string.IsNullOrEmpty(repeatAbilityString) == false) {
      string[] array = repeatAbilityString.Split('|');
      if (array.Length >= 3) {

        int instanceID;
        try {
          instanceID = int.Parse(array[0]);
        }
        catch (System.Exception) {
          Dev.LogError("AbilityUsageString", "Could not parse Instance ID from Ability Usage String:", array[0]);
          return null;
        }

        Person person = Lists.GetPersonByInstanceID(instanceID);
        if (person != null) {
          AbilitySO ability = person.GetAbilityByClassName(array[1]);
          if (ability != null) {
            return ability;
          }
        }
      }

    }
    return null;
  }
  /// <summary>
  /// The ability commits only when it accepts the whole usage string as valid.
  /// </summary>
  public void RepeatLastAbility() {

    AbilitySO ability = GetAbilityToRepeat();
    if (ability != null && ability.UsageStringIsValid(repeatAbilityString) == true) {
      ability.CommitFromUsageString(repeatAbilityString);
    }
  }

  /// <summary>
  /// Each call clears and rebuilds the list, so it reflects the save's rewind history after loads
  /// and rewinds.
  /// </summary>
  public void RecreateAbilityUsageList() {
    abilityUsageList.Clear();
    for (int i = 0; i < Managers.Save.RewindCount; i++) {
      abilityUsageList.Add(Managers.Save.ReadPreviousAbilityUsageString(i));
    }
  }

  public AbilityUsage GetLastUsedAbility(int _num = 0) {
    // _num counts back from the newest entry: with 5 entries, 0 gives index 4 and 5 gives -1,
    // which returns null.
    int index = abilityUsageList.Count - _num - 1;
    if (index >= 0 && index < abilityUsageList.Count && string.IsNullOrEmpty(abilityUsageList[index]) == false) {
      string[] array = abilityUsageList[index].Split('|');

      if (array.Length >= 3) {
        int instanceID;
        try {
          instanceID = int.Parse(array[0]);
        }
        catch (System.Exception) {
          Dev.LogError("AbilityUsageString", "Could not parse Instance ID from Ability Usage String:", array[0]);
          return null;
        }

        Person person = Lists.GetPersonByInstanceID(instanceID);
        if (person != null) {
          return new AbilityUsage(person, array[1]);
        }
      }
    }
    return null;
  }

  /// <summary>
  /// Identifies a preview by actor, ability class name and target; frameCount is left out of
  /// equality so that setting the same preview again only refreshes its frame.
  /// </summary>
  private class PreviewActionTuple : System.IEquatable<PreviewActionTuple> {

    public readonly Person actor;
    public readonly string abilityClassName;
    public readonly GridPosition targetPosition;
    public int frameCount { get; private set; }

    public PreviewActionTuple(Person _actor, AbilitySO _ability, GridPosition _targetPosition) {
      actor = _actor;
      abilityClassName = _ability.AbilityClassName;
      targetPosition = _targetPosition;
      UpdateFrameCount();
    }
    public void UpdateFrameCount() {
      frameCount = Time.frameCount;
    }

    public override bool Equals(object obj) {
      return Equals(obj as PreviewActionTuple);
    }

    /// <summary>
    /// Null other yields false; the three identity fields are compared with default equality.
    /// </summary>
    public bool Equals(PreviewActionTuple other) {
      return other != null &&
             EqualityComparer<Person>.Default.Equals(actor, other.actor) &&
             abilityClassName == other.abilityClassName &&
             EqualityComparer<GridPosition>.Default.Equals(targetPosition, other.targetPosition);
    }

    /// <summary>
    /// Casting to object compares references to null without calling this operator again.
    /// </summary>
    public static bool operator ==(PreviewActionTuple a, PreviewActionTuple b) {
      if ((object)a == null) return (object)b == null;
      return a.Equals(b);
    }

    public static bool operator !=(PreviewActionTuple a, PreviewActionTuple b) {
      return !(a == b);
    }

    /// <summary>
    /// Combines the same three fields used by Equals, so equal tuples hash the same.
    /// </summary>
    public override int GetHashCode() {
      int hashCode = 1853214126;
      hashCode = hashCode * -1521134295 + EqualityComparer<Person>.Default.GetHashCode(actor);
      hashCode = hashCode * -1521134295 + abilityClassName.GetHashCode();
      hashCode = hashCode * -1521134295 + targetPosition.GetHashCode();
      return hashCode;
    }
  }
  /// <summary>
  /// Every frame updates the acting counters and the orders delay; in game mode during the wizard
  /// or reaction state it rebuilds enemy plans when asked and lets wizards update their plans every
  /// frame.
  /// </summary>
  void Update() {
    frame++;


    if (GetUnitIsActing() == false) {
      framesSinceLastUnitActed++;
    } else {
      framesSinceLastUnitActed = 0;
    }

    // Blocked frames keep the delay at 4, and the countdown starts only after orders are
    // unblocked.
    if (WizardOrdersBlocked() == true) {
      readyForOrdersDelay = ordersDelayFrameCount;
    } else if (readyForOrdersDelay > 0) {
      readyForOrdersDelay--;
    }

    if (Mode.Game() == true) {
      if (IsWizardTurn() == true) {
        if (updatePlanSignal) {
          // Enemy preview positions are reset before replanning, and the wizard preview flag is
          // captured beforehand.
          EnemyPlansUsingWizardPreview = Lists.Wizards.Any(_wiz => _wiz.PreviewPositionSet);
          foreach (Enemy e in Lists.Enemies) {
            e.SetPreviewPosition(Dev.nullVector);
          }
          Lists.ReorderEnemies(); // Enemy update of their plans must be ordered (the otherwise the plan of another unit might be co-dependent on another unit, which causes bugs)
          Managers.DamagePlanner.ClearPlans();
          Managers.ResurrectionPlanner.ClearPlans();
          // Each enemy hears that acting finished before it replans, in reordered order against
          // planners cleared just above.
          foreach (Enemy e in Lists.Enemies) {
            e.AllUnitsCompletedActing();
            e.UpdatePlanIfAble();
          }
          foreach (Wizard w in Lists.Wizards) {
            w.AllUnitsCompletedActing();
          }
          // Rebuilt after all plans are updated, since it asks enemies whether they will act on
          // the predicted turn.
          MakePredictedActorsList();
          updatePlanSignal = false;
        }
        foreach (Wizard w in Lists.Wizards) { // This CANNOT exist inside the updatePlanSignal, because on certain frames, the plan signal does not get set to true
          w.UpdatePlanIfAble();
        }
      }
    }

  }

  /// <summary>
  /// The turn sequence runs only in game or level-intro mode, on the fixed timestep.
  /// </summary>
  void FixedUpdate() {
    if (Mode.Game() || Mode.LevelIntro()) {
      TurnSequence();
    }
  }

  /// <summary>
  /// True only after orders have been unblocked for the full delay.
  /// </summary>
  public bool ReadyToReceiveWizardOrders() {
    return WizardOrdersBlocked() == false && readyForOrdersDelay <= 0;
  }

  /// <summary>
  /// Blocked outside the wizard turn, while any unit acts, or outside game mode.
  /// </summary>
  private bool WizardOrdersBlocked() {
    return state != States.wizardTurn || GetUnitIsActing() || Mode.Game() == false;
  }

  /// <summary>
  /// False while the turn button area is transitioning, even in an allowed state.
  /// </summary>
  public bool CanShowMainGameplayUIElements() {
    if (state == States.wizardTurn || state == States.predictedActions || state == States.reactiveActions) { // reaction state has to be here because it fades out instructions BEFORE enemies attack in the planning phase
      if (Managers.UI.turnButtonArea.Transitioning == false) {
        return Mode.Game() || Mode.TutorialPopup();
      }
    }
    return false;
  }

  public bool CanShowInstructionPanel() {
    return CanShowMainGameplayUIElements();
  }

  // Use to differentiate logic required on the player's first turn after placing their characters
  private bool WizardsDeployedAndReady { get { return state == States.wizardTurn && (FirstTurn == false || AllWizardsAreDeployed()); } }
  /// <summary>
  /// Commit is allowed in the foresee phase, or in a ready wizard turn with nothing to foresee, and
  /// only while nothing acts.
  /// </summary>
  public bool TurnStateAllowsCommit() {
    return (state == States.predictedActions || (WizardsDeployedAndReady && CanForesee() == false)) && GetUnitIsActing() == false;
  }
  public bool CanCommit() {
    return TurnStateAllowsCommit() && LevelIsStillCompletable() && WizardsEnteredLevel();
  }
  public bool WizardsEnteredLevel() {
    // After the first turn or once latched, entry is assumed.
    if (wizardsEnteredLevelAtLeastOnce || turnsCompleted > 0) {
      return true;
    } else if(Managers.Level != null && Managers.Level.requireWizardsToEnterRoom == false) { //if no wind, then wizards will drift down the ice. No need to check for any corridors.
      foreach (Wizard wizard in Lists.Wizards) {
        if (wizard.AliveAndReal() && (!Dev.PositionIsInCorridor(wizard.gridPosition) || Dev.PositionIsGreenZone(wizard.gridPosition))) {
          return true;
        }
      }
      return false;
    } else {
      // With the requirement, any living real wizard still in a corridor outside a green zone
      // blocks entry; an empty list passes.
      foreach (Wizard wizard in Lists.Wizards) {
        if (wizard.AliveAndReal() && Dev.PositionIsInCorridor(wizard.gridPosition) && ! Dev.PositionIsGreenZone(wizard.gridPosition)) {//this level has wind - all wizards must exit the corridor
          return false;
        }
      }
      return true;
    }
  }

  public bool AnythingToForesee() {
    return GetPredictedActionCount() > 0;
  }
  /// <summary>
  /// Requires a ready wizard turn, predicted actions and wizards that have entered the level.
  /// </summary>
  public bool CanForesee() {
    return WizardsDeployedAndReady && AnythingToForesee() && WizardsEnteredLevel();
  }

  /// <summary>
  /// True once the foresee queue has finished, or whenever foreseeing is not possible.
  /// </summary>
  public bool NothingLeftToForesee() {
    return ActionsForeseen() || CanForesee() == false;
  }

  public bool CanShowTurnButtons() {
    return Mode.Game();
  }

  public bool CanPreview() {
    return ReadyToReceiveWizardOrders() && GetUnitIsActing() == false;
  }


  /// <summary>
  /// Needs both a loadable move state and a state from which a rewind is allowed.
  /// </summary>
  public bool CanRewind() {
    return Managers.Save.CanLoadLatestMoveState() && CouldRewindIfAnythingToRewind();
  }

  public bool CouldRewindIfAnythingToRewind() {
    return state == States.predictedActions || state == States.wizardTurn || gameOver == true;
  }

  /// <summary>
  /// Dead wizards count as deployed, and an empty list gives true.
  /// </summary>
  public bool AllWizardsAreDeployed() {
    return Lists.Wizards.All(_wiz => _wiz.IsDeployed || _wiz.Alive() == false);
  }

  /// <summary>
  /// The reaction state counts as part of the wizard turn, so planning in Update keeps running
  /// during reactions.
  /// </summary>
  public bool IsWizardTurn() {
    return state == States.wizardTurn || state == States.reactiveActions;
  }
  public bool IsForeseePhase() {
    return state == States.predictedActions;
  }

  public bool IsDeployTurn() {
    return IsWizardTurn() && FirstTurn;
  }
  public bool IsPredictedTurn() {
    return state == States.predictedActions; // Or is foreseeing
  }
  public bool IsEnemyTurn() {
    return state == States.unpredictedEnemyTurn;
  }

  /// <summary>
  /// True only once the foresee queue is empty and nothing is acting.
  /// </summary>
  public bool ActionsForeseen() {
    return state == States.predictedActions && GetUnitIsActing() == false && actionQueue.Count == 0;
  }

  public bool EnemyOverwatchActive() {
    return state == States.wizardTurn || state == States.reactiveActions;
  }

  public bool WizardOverwatchActive() {
    Dev.Log("OverwatchNo", "Turnstate", state);
    return state == States.unpredictedEnemyTurn || state == States.predictedActions || state == States.wizardTurn || state == States.reactiveActions;
  }

  /// <summary>
  /// Compares against the snapshot taken at the start of the wizard turn.
  /// </summary>
  public bool AnyWizardBlinkedOutThisTurn() {
    return wizardsBlinkedOut > wizardsBlinkedOutBeforeTurn;
  }

  /// <summary>
  /// The new tuple records the current frame, which keeps the preview active for this frame and the
  /// next.
  /// </summary>
  public void SetPreview(Person _actor, AbilitySO _ability, GridPosition _targetPosition) {
    PreviewActionTuple previewDetails = new PreviewActionTuple(_actor, _ability, _targetPosition);
    SetPreview(previewDetails);
  }

  /// <summary>
  /// A different preview first restores the saved base state, or saves one if none exists, so each
  /// preview starts from the unpreviewed state; the same preview only refreshes its frame.
  /// </summary>
  void SetPreview(PreviewActionTuple _details) {
    if (_details != currentPreview) {
      if (Managers.Save.PreviewStateExists() == true) {
        Managers.Save.LoadPreviewState();
      } else {
        Managers.Save.SavePreviewState();
      }
      currentPreview = _details;
      updatePlanSignal = true;
    } else if (currentPreview != null) {
      currentPreview.UpdateFrameCount();
    }
  }

  /// <summary>
  /// Trace: set on frame 100, it is active on frames 100 and 101 and stale from frame 102.
  /// </summary>
  public bool ActivePreview() {
    return currentPreview != null && currentPreview.frameCount >= (Time.frameCount - 1);
  }

  void UpdatePreview() {
    if (currentPreview != null && currentPreview.frameCount < (Time.frameCount - 1)) { //preview clearing to greatly simplify wayward preview issues. Although rapid preview changing over turns may be awkward to look at, there's no reliable way to determine the turn that started the preview otherwise. This method may not be perfect, but means many UI display issues are gracefully handled.
      ClearPreview();
    }
  }

  /// <summary>
  /// Restores the base state and asks for a replan only if a preview state exists; the actor's
  /// preview position is then reset.
  /// </summary>
  public void ClearPreview() {
    if (Managers.Save.PreviewStateExists() == true) {
      Managers.Save.LoadPreviewState();
      updatePlanSignal = true;
    }
    currentPreview?.actor.SetPreviewPosition(Dev.nullVector); // the hover ended: plans are made against where the mover stands
    currentPreview = null;
  }

  /// <summary>
  /// Writes the per-level counters; turnsCompleted goes under the key "TurnCount".
  /// </summary>
  public override void SaveData(IDataBlockRecorder _writer) {
    base.SaveData(_writer);

    _writer.WriteData("TurnCount", turnsCompleted);
    _writer.WriteData("SurviveTurnCount", surviveTurnCount);
    
    _writer.WriteData("wizardsPresentAtStartOfLevel", wizardsPresentAtStartOfLevel);
    _writer.WriteData("wizardsBlinkedOut", wizardsBlinkedOut);
    _writer.WriteData("wizardsBlinkedOutBeforeTurn", wizardsBlinkedOutBeforeTurn);
    _writer.WriteData("cachesDestroyed", cachesDestroyed);
    _writer.WriteData("banksDeathsDoored", banksDeathsDoored);
    _writer.WriteData("dialogTurnsCompleted", dialogTurnsCompleted);
    _writer.WriteData("wizardsEnteredLevelAtLeastOnce", wizardsEnteredLevelAtLeastOnce);

  }

  /// <summary>
  /// Keys must match SaveData; a missing key falls back to 0 or false.
  /// </summary>
  public override void LoadData(DataBlock _data) {
    base.LoadData(_data);
    turnsCompleted = _data.GetIntValueOrDefault("TurnCount", 0);
    surviveTurnCount = _data.GetIntValueOrDefault("SurviveTurnCount", 0);
    wizardsPresentAtStartOfLevel = _data.GetIntValueOrDefault("wizardsPresentAtStartOfLevel", 0);
    wizardsBlinkedOut = _data.GetIntValueOrDefault("wizardsBlinkedOut", 0);
    wizardsBlinkedOutBeforeTurn = _data.GetIntValueOrDefault("wizardsBlinkedOutBeforeTurn", 0);
    cachesDestroyed = _data.GetIntValueOrDefault("cachesDestroyed", 0);
    banksDeathsDoored = _data.GetBoolValueOrDefault("banksDeathsDoored", false);
    dialogTurnsCompleted = _data.GetIntValueOrDefault("dialogTurnsCompleted", 0);
    wizardsEnteredLevelAtLeastOnce = _data.GetBoolValueOrDefault("wizardsEnteredLevelAtLeastOnce", false);


  }
}
