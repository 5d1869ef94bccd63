/*
 * Runs scripted tutorials as a queue of instruction objects. Awake builds a fixed catalogue of
 * named tutorials, each an ordered list of instruction types; loading one creates fresh instances
 * into the queue and starts its head. Each frame the head updates, along with the first incomplete
 * instruction if that differs, and a panel alpha fades while the head shows completed. Completion
 * moves through InstructionComplete, which starts the next entry and removes the finished one.
 * Progress is saved with level and turn state and rebuilt on load by reloading the tutorial by
 * name and dropping completed entries.
 */
using UnityEngine;
using System.Linq;
using System;
using System.Collections.Generic;
using Wizards;
using Wizards.SaveSystem;
using Wizards.Instructions;

public class InstructionManager : SingletonSaveBehaviour
{
    // SINGLETON
    public override string SaveName => "InstructionManager";
    /// <summary>
    /// Saved with both level and turn state, so loading turn state alone, as on a rewind, also
    /// reaches LoadData.
    /// </summary>
    public override SaveModes SaveMode => SaveModes.LevelAndTurnState;

    /// <summary>
    /// Cleared in every LateUpdate, so it stays true only for the frame in which other code sets
    /// it.
    /// </summary>
    [NonSerialized]
    public bool highlightInstructionsBlockingCommit;

    /// <summary>
    /// Shared static Message objects that other code hands to HandleMessage, which passes each one
    /// to every queued instruction.
    /// </summary>
    public static Message nextToObjectiveMessage = new Message();
    public static Message usedObjectiveMessage = new Message();
    public static Message commitTurnMessage = new Message();
    public static Message zanRepositionBreachMessage = new Message();             // sent when Zan Repositions and breaches
    public static Message targetedOverCoverMessage = new Message();               // special condition for ShootInstruction
    public static Message targetedWithoutCoverMessage = new Message();            // special condition for ShootInstruction
    public static Message breachMessage = new Message();                          // reloading the level because a tutorial criterion is now failed
    public static Message fadeOutFinishedMessage = new Message();                 // instructionPanel faded out, triggers next instruction
    public static Message readingConfidenceGoalsPanel = new Message();            // fired when mouseover board and right click, or  when clickThroughMode toggles
    public static Message knockbackTakenMessage = new Message();                  // fire this message when the player continues from a knockback end turn 
    public static Message tutorialPopupDismissed = new Message();                 // fired when the player dismisses a tutorial popup and tutorial needs resuming
    public static Message falseProphetShot = new Message();                       // fired when player shot false prophet during red zone simulation
    public static Message jenResurrected = new Message();
    public static Message broomBreach = new Message();
    public static Message rewindMessage = new Message();                          // fired when player rewinds
    public static Message instructionCompletedMessage = new Message();
    
    public static string defenestrateDescription = "Defenestrate, verb: 1. throw out of a window.";

    /// <summary>
    /// Index 0 is the current instruction, and finished entries are removed from the front.
    /// </summary>
    public List<Instruction> instructionQueue = new List<Instruction>();

    // TUTORIALS
    public List<Tutorial> tutorials = new List<Tutorial>();
    public string currentTutorialName = "";
    /// <summary>
    /// Counts instructions removed through InstructionComplete. It is saved, and on load that many
    /// entries are dropped from the front of the rebuilt queue.
    /// </summary>
    int instructionsCompleted;
    public bool PauseInstructions
    {
        get => pauseInstructions;
        // Only the change from paused to unpaused plays the slide-up animation; pausing, or
        // setting the same value again, does not.
        set
        {
            if (pauseInstructions && !value)
            {
                Managers.UI.instructionPanel.PlaySlideUpAnimation();
            }

            pauseInstructions = value;
        }
    }
    bool pauseInstructions;

    public Instruction CurrentInstruction
    {
        get
        {
            if (instructionQueue.Count > 0)
            {
                return instructionQueue[0];
            }

            return null;
        }
    }
    /// <summary>
    /// False when the queue is empty.
    /// </summary>
    public bool FailureMode => CurrentInstruction != null && CurrentInstruction.failureMode;

    /// <summary>
    /// Scans from the front, so this can be the head itself. It returns null when every queued
    /// instruction is completed or the queue is empty.
    /// </summary>
    public Instruction NextIncomplete
    {
        get
        {
            foreach (var instruction in instructionQueue)
            {
                if (!instruction.completed)
                {
                    return instruction;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// 1 means fully shown. Update lowers it toward 0 while the head shows completed with more
    /// entries behind it.
    /// </summary>
    public float panelFadeOutAlpha = 1;

    /// <summary>
    /// The names here are the keys saved as tutorialName and matched exactly by
    /// LoadTutorialsByName. "None" is also the fallback when a save has no name.
    /// </summary>
    void CreateTutorialList()
    {
        CreateTutorial("None", new Type[]
        {
            typeof(LevelObjectiveInstruction),
        });

        CreateTutorial("Move and shoot", new Type[]
        {
            typeof(ShootInstruction),
            typeof(MoveAnyTimeInstruction),
            typeof(UseObjectiveInstruction),
            typeof(CompleteLevelInstruction),
        });

        CreateTutorial("Shoot Barrel", new Type[]
        {
            typeof(ShootBarrelInstruction),
            typeof(LevelObjectiveInstruction),
            typeof(CompleteLevelInstruction),
        });

        CreateTutorial("Teach Rewind", new Type[]
        {
            typeof(MoveInstruction),
            typeof(UseObjectiveInstruction),
            typeof(ClearAllEnemiesInstruction),
            typeof(CommitInstruction),
            typeof(AttackEnemyInstruction),
            typeof(ForeseeMistakeInstruction),
            typeof(TryRewindInstruction),
            typeof(TakeHitForLivInstruction),
            typeof(TakeHitAndClearAllEnemiesInstruction),
            typeof(CommitInstruction2),
        });

        CreateTutorial("Trackers", new Type[]
        {
            typeof(MoveInstruction),
            typeof(TrackerShootInstruction),
            typeof(CoverInstruction),
            typeof(CommitInstruction),
            typeof(LevelObjectiveInstruction),
            typeof(CompleteLevelInstruction),
        });

        CreateTutorial("Liv Dilemma", new Type[]
        {
            typeof(LivDilemmaInstruction),
            typeof(ExtractHostageInstruction),
        });

        CreateTutorial("Prologue Flashback", new Type[]
        {
            typeof(SaveHostageInstruction),
            typeof(LivRewindInstruction),
            typeof(SaveLivInstruction),
            typeof(LivRewindInstruction2),
            typeof(FailFlashbackInstruction),
            typeof(EndCareerInstruction),
        });

        CreateTutorial("Pyromancer", new Type[]
        {
            typeof(WitchIntroPyromancerInstruction),
        });

        CreateTutorial("SaveSeer", new Type[]
        {
            typeof(SaveSeerInstruction),
            typeof(LevelObjectiveInstruction),
        });

        CreateTutorial("Reflex", new Type[]
        {
            typeof(MeleeInstruction),
            typeof(ForeseeTilClearInstruction),
            typeof(CommitInstruction),
            typeof(LevelObjectiveInstruction),
        });

        CreateTutorial("ReflexBoost", new Type[]
        {
            typeof(ReflexActionBoostInstruction),
            typeof(LevelObjectiveInstruction),
        });

        CreateTutorial("Reposition", new Type[]
        {
            typeof(RepositionInstruction),
            typeof(LevelObjectiveInstruction),
        });

        CreateTutorial("Chain Shock", new Type[]
        {
            typeof(ChainShockInstruction),
            typeof(UseObjectiveInstruction),
            typeof(LevelObjectiveInstruction),
        });

        CreateTutorial("Read Confidence Goals", new Type[]
        {
            typeof(LookAtConfidenceGoalsInstruction),
            typeof(LevelObjectiveInstruction),
        });

        CreateTutorial("False Prophet then Turret", new Type[]
        {
            typeof(UseFalseProphetInstruction),
            typeof(HackTurretInstruction),
            typeof(LevelObjectiveInstruction),
        });

        CreateTutorial("Resurrect Jen", new Type[]
        {
            typeof(JenKilledInstruction),
            typeof(ResurrectJenInstruction),
            typeof(LevelObjectiveInstruction),
        });

        CreateTutorial("Broom Breach", new Type[]
        {
            typeof(BroomBreachInstruction),
            typeof(LevelObjectiveInstruction),
        });

        CreateTutorial("Siege Cleric", new Type[]
        {
            typeof(LevelObjectiveInstruction),
            typeof(ClearEnemiesAndDoorsInstruction),
        });

        CreateTutorial("Survive Then Blink Out", new Type[]
        {
            typeof(LevelObjectiveInstruction),
            typeof(BlinkOutInstruction),
        });

        CreateTutorial("Survive Then Fake Death", new Type[]
        {
            typeof(DeathsDoorBanksInstruction),
            typeof(GetEveryoneKilledInstruction),
        });

        CreateTutorial("Resurrect Necromedic", new Type[]
        {
            typeof(ResurrectNecromedicInstruction),
        });

        CreateTutorial("Vault Finale", new Type[]
        {
            typeof(VaultFinaleInscribeGlyphsInstruction),
            typeof(VaultFinaleReachGreenZoneInstruction),
            typeof(VaultFinaleDetonateGlyphsInstruction),
        });

        CreateTutorial("Pyro Burn Mana Finale", new Type[]
        {
            typeof(MineFinaleBurnManaInstruction),
            typeof(MineFinaleBlinkOutInstruction),
        });

        CreateTutorial("Move then objectives", new Type[]
        {
            typeof(MoveInstruction),
            typeof(LevelObjectiveInstruction),
            typeof(CompleteLevelInstruction),
        });

        CreateTutorial("ZanDream3", new Type[]
        {
            typeof(LevelObjectiveInstruction),
            typeof(DefenestrateBadZanInstruction),
        });
    }

    public Instruction LastInstruction()
    {
        return instructionQueue.LastItem();
    }

    protected override void Awake()
    {
        base.Awake();

        CreateTutorialList();
    }

    public bool AllowCommit()
    {
        // Commit is blocked only when the first incomplete instruction must be completed this
        // turn. An empty queue, or one where all instructions are complete, allows it.
        bool allowCommit = true;
        if (NextIncomplete != null)
        {
            if (NextIncomplete.MustBeCompletedThisTurn)
            {
                allowCommit = false;
            }
        }

        return allowCommit;
    }

    public BlinkOutSurvive.Mode CanBlinkOut()
    {
        // With no current instruction the result is Mode.None.
        if (CurrentInstruction == null) return BlinkOutSurvive.Mode.None;

        return CurrentInstruction.canBlinkOut;
    }

    public void LoadInstructionsForLevel(string _levelName)
    {
        // Logs and returns without touching the queue.
        Dev.Log("TutorialSkipping", "load instructions for level called, but does nothing");
        return;
    }

    public void HandleMessage(Message _message)
    {
        Dev.Log("TutMessage", "InstructionManager handling message");
        // Every queued instruction gets the message, not only the current one, and null entries
        // are skipped.
        foreach (var instruction in instructionQueue)
        {
            if (instruction != null)
            {
                instruction.HandleMessage(_message);
            }
        }
    }

    public float GetPanelFadeOutAlpha()
    {
        // Gives the head's own fade progress when another instruction waits behind it, 1 for a
        // single instruction and 0 for an empty queue. It does not read panelFadeOutAlpha.
        if (instructionQueue.Count > 1)
        {
            Dev.Log("InstFade", "more than one");
            return CurrentInstruction.GetFadeProgress();
        }
        else if (instructionQueue.Count == 1)
        {
            Dev.Log("InstFade", "one");
            return 1;
        }
        Dev.Log("InstFade", "none");
        return 0;
    }

    void Update()
    {
        // The panel is reset every frame, even when paused or the queue is empty.
        Managers.UI.instructionPanel.ResetForNextFrame();

        if (!pauseInstructions && CurrentInstruction != null)
        {
            CurrentInstruction.Update();

            // if we have more than one instruction queued up and the first one is completed, then fade out the instructions panel
            if (instructionQueue.Count > 1 && CurrentInstruction.showAsCompleted)
            {
                // Drops 1 per second, so a full fade takes about one second; at 60 fps that is
                // about 0.0167 per frame. The clamp holds it at 0, and any frame that fails the
                // condition restores it to 1.
                panelFadeOutAlpha -= 1.0f * Time.deltaTime;
                panelFadeOutAlpha = Mathf.Clamp(panelFadeOutAlpha, 0f, 1f);
            }
            else
            {
                panelFadeOutAlpha = 1;
            }

            // update any requirements of the NextIncomplete instruction - it is used to make sure that subsequent uncompleted instructions can't be bypassed
            if (NextIncomplete != CurrentInstruction && NextIncomplete != null)
            {
                NextIncomplete.Update();
            }
        }

        Dev.Log("InstructionComplete", "Instruction queue on frame", Time.frameCount);
        // Logs the text of every queued instruction each frame.
        foreach (var v in instructionQueue)
        {
            Dev.Log("InstructionComplete", v.GetText());
        }
    }

    // call this after you complete an instruction
    public void FlushCompletedInstructions()
    {
        // Only the head is checked, so a completed instruction further back is not finished here.
        if ( CurrentInstruction != null && CurrentInstruction.completed)
        {
            CurrentInstruction.CompleteInstantly();
        }
    }

    void LateUpdate()
    {
        // LateUpdate runs after all Update calls, so the flag lasts only for the frame in which it
        // was set.
        highlightInstructionsBlockingCommit = false;
    }

    public void InstructionComplete(Instruction _instruction)
    {
        // The last instruction is never removed or counted. It stays as the final entry that
        // LevelComplete checks for showing as completed.
        if (Managers.Instructions.LastInstruction() != _instruction)
        {
            Dev.Log("TutorialSkipping", "InstructionComplete", _instruction);

            Managers.Instructions.ClearInstruction(_instruction);
            instructionsCompleted++;

            Managers.UI.instructionPanel.PlaySlideUpAnimation();
        }
    }

    public void ClearInstruction(Instruction _instruction)
    {
        // Reads CurrentInstruction without a null check, so the queue must not be empty.
        Dev.Log("InstructionComplete", "Clearing instruction", CurrentInstruction.GetText());

        if (instructionQueue.Count > 1)
        {
            Dev.Log("InstructionComplete", "Next is", instructionQueue[1].GetText());
            // Starts whatever sits at index 1 before removing the argument, so the argument is
            // expected to be the head. List.Remove drops only its first occurrence.
            instructionQueue[1].OnStart();
        }
        else
        {
            Dev.Log("InstructionComplete", "No more in queue");
        }
        instructionQueue.Remove(_instruction);

    }


    public bool LevelComplete()
    {
        // `&&` binds tighter than `||`: this is true for an empty queue, or when exactly one
        // instruction is left and it shows as completed.
        return instructionQueue.Count == 1 && CurrentInstruction.showAsCompleted || instructionQueue.Count == 0;
    }


    public override void SaveData(IDataBlockRecorder writer)
    {
        base.SaveData(writer);

        // Only logs an error, and saving goes on, when progress would be written outside a
        // turn-state save, such as into the level data itself.
        if(!Managers.Save.savingTurnState && instructionsCompleted > 0)
        {
            Dev.LogError("Instructionmanager is about to save its instructions completed count of", instructionsCompleted, "but save manager is not just saving turn state - might be saving it to the level itself!");
        }

        writer.WriteData("tutorialName", currentTutorialName);

        // In the level editor only the tutorial name is written, so the saved level starts from
        // the beginning of its tutorial.
        if (!Managers.Save.inLevelEditor)
        {
            writer.WriteData("instructionsCompleted", instructionsCompleted);


            foreach (var instruction in instructionQueue)
            {
                // The key comes from the type name, so two entries of the same type would share
                // one key.
                writer.WriteData("instruction" + instruction.GetType().Name + "Completed", instruction.completed);
            }
        }
    }

    public override void LoadData(DataBlock data)
    {
        base.LoadData(data);

        // RE RECORDING:
        // load them at the beginning and clear the tutorial without getting rid of it in queue

        // BUT if you have a tutorial instruction that needs to reload. then it will go through the instructions 
        // completely, requiring you to redo the whole tutorial over again for them to come up:

        if (CurrentInstruction != null && Managers.Save.loadingTurnStateOnly && CurrentInstruction.ignoreRewind)
        {
            Dev.Log("TutorialSkipping", "skipped loading");
            return;
        }

        instructionQueue.Clear();

        // A missing name falls back to "None". LoadTutorialsByName refills the queue and starts
        // the new head; an unknown name leaves the queue empty.
        currentTutorialName = data.GetValueOrDefault("tutorialName", "None");
        LoadTutorialsByName(currentTutorialName);

        instructionsCompleted = data.GetIntValueOrDefault("instructionsCompleted", 0);

        Dev.Log("TutorialSkipping", "instructionsCompleted loaded, was", instructionsCompleted);

        // Remembers the head that LoadTutorial already started, so it is not started a second time
        // below.
        var startedInstruction = CurrentInstruction;

        // Drops that many entries from the front: with 2 completed in a 4-entry tutorial, entries
        // 3 and 4 remain. The saved count must not exceed the queue length, or RemoveAt(0) is
        // called on an empty list.
        for (int i = 0; i < instructionsCompleted; ++i)
        {
            Dev.Log("TutorialSkipping", "removing completed instruction", instructionQueue[0]);
            instructionQueue.RemoveAt(0);
        }

        foreach (var instruction in instructionQueue)
        {
            var completedKey = "instruction" + instruction.GetType().Name + "Completed";
            // Only keys present in the save overwrite `completed`; any others keep the value of
            // the fresh instance.
            if (data.ContainsKey(completedKey))
            {
                instruction.completed = data.GetBoolValueOrDefault(completedKey, false);
            }
        }

        // Then drops completed heads, but always leaves at least one entry, so a completed final
        // instruction stays for LevelComplete.
        while (instructionQueue.Count > 1 && CurrentInstruction != null && CurrentInstruction.completed)
        {
            instructionQueue.RemoveAt(0);
        }

        // Only a head different from the one LoadTutorial started gets OnStart.
        if (CurrentInstruction != null && CurrentInstruction != startedInstruction)
        {
            CurrentInstruction.OnStart();
        }
    }

    void CreateTutorial(string _name, params Type[] _instructions)
    {
        // The explicit Type[] arrays from CreateTutorialList bind straight to the params
        // parameter.
        var tutorial = new Tutorial(_name, _instructions);
        tutorials.Add(tutorial);
    }

    public void LoadTutorial(Tutorial _tutorial)
    {
        // Any running tutorial is discarded, and each load builds fresh instances, so no earlier
        // completion state carries over.
        instructionQueue.Clear();

        foreach (var instructionType in _tutorial.instructionTypes)
        {
            Dev.Log("TutorialSkipping", "loading", instructionType);

            // Each type needs a public parameterless constructor and must derive from Instruction,
            // or creation or the cast throws.
            instructionQueue.Add((Instruction)Activator.CreateInstance(instructionType));
        }

        // The display name is what SaveData writes as tutorialName.
        currentTutorialName = _tutorial.displayName;

        if (instructionQueue.Count > 0)
        {
            CurrentInstruction.OnStart();
        }

        Dev.Log("TutorialLoad", "Loaded tutorial", instructionQueue);
    }

    public void LoadTutorialsByName(string _name)
    {
        foreach (var tutorial in tutorials)
        {
            if (tutorial.displayName == _name)
            {
                LoadTutorial(tutorial);
                return;
            }
        }
        // The queue is left as it was. LoadData clears it beforehand, so an unknown saved name
        // leaves no instructions.
        Debug.LogError("Tutorial name not found: " + _name);
    }

}
