/*
 * Runs the scripted tutorial and objective steps. Each step's Update is called every frame. When
 * the step is the manager's current or next incomplete instruction, and the game mode and turn
 * manager allow it, Update polls CheckIfCompleted, which subclasses use to set `completed` from
 * game state; other subclasses set it from messages routed into HandleMessage. For the current
 * step only, Update then runs a timed completion sequence: OnComplete, then ShowCompletion, then
 * AfterCompletionShown hands the step back to the manager. Overridable flags such as
 * MustBeCompletedThisTurn, ignoreRewind and allowAllWizardsDown tell other systems how to treat
 * the step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Wizards;
using Wizards.Interactive;
using Wizards.LevelBuilding;
using Wizards.People;

namespace Wizards.Instructions
{
    /// <summary>
    /// Completes on the commit-turn message only while it is the manager's current instruction, so
    /// a commit sent during an earlier step does not complete it early. It does not call the base
    /// handler.
    /// </summary>
    public class CommitInstruction2 : CommitInstruction
    {
        public override void HandleMessage(Message _message)
        {
            if (Managers.Instructions.CurrentInstruction == this &&
                _message == InstructionManager.commitTurnMessage)
            {
                completed = true;
            }
        }
    }

    /// <summary>
    /// Unlike the class above, it accepts the commit-turn message whether or not it is current.
    /// </summary>
    public class CommitWhenReadyInstruction : Instruction
    {
        protected override string Text => "Handle the rest of your turn however you like";
        public override string Description => "When you're done, end your turn.";
        public override void HandleMessage(Message _message)
        {
            if (_message == InstructionManager.commitTurnMessage)
                completed = true;
        }
    }

    public class CompleteLevelInstruction : Instruction
    {
        protected override string Text => "Objectives complete! Click 'Done' to proceed";
        /// <summary>
        /// Marks itself complete on the first poll, so it finishes once it becomes current and the
        /// completion timers run out.
        /// </summary>
        public override void CheckIfCompleted()
        {
            base.CheckIfCompleted();

            completed = true;
        }
    }
    /// <summary>
    /// Passes only if the Navy Seer is taking cover and no targeting message arrived between two
    /// consecutive polls.
    /// </summary>
    public class CoverInstruction : Instruction
    {
        /// <summary>
        /// Counts the targeting messages received while this step is current. CheckIfCompleted
        /// resets it to zero.
        /// </summary>
        int targetCount = 0;
        protected override string Text => "Use the <color=green>Take Cover</color> ability, or you'll be shot at the end of your turn";
        public override bool MustBeCompletedThisTurn => true;



        public override void HandleMessage(Message _message)
        {
            base.HandleMessage(_message);

            // Over-cover and no-cover targeting both count, so any targeting since the last poll
            // blocks completion.
            if (_message == InstructionManager.targetedOverCoverMessage || _message == InstructionManager.targetedWithoutCoverMessage)
            {
                if (Managers.Instructions.CurrentInstruction == this)
                {
                    Dev.Log("TrackerTarget", "<color=yellow>trackerTargetMessage received</color>");
                    targetCount++;
                }
            }
        }
        public override void CheckIfCompleted()
        {
            Wizard seer = Lists.RealWizards.FirstOrDefault(_wiz => _wiz.classSO.character == CharacterNames.NavySeer);

            if (seer != null)
            {
                // Example: two targeting messages in one frame give a count of 2, so completed is
                // false. The reset below brings it to 0, and the next poll can pass. If no seer is
                // found, completed keeps its old value.
                completed = seer.IsTakingCover() && targetCount == 0;
            }

            // Resetting on every poll makes the count cover only the frames since the last check.
            targetCount = 0;
        }
    }

    public class DeathsDoorBanksInstruction : Instruction
    {
        public override bool allowAllWizardsDown => true;
        public override bool showHintButton => true;
        public override bool MustBeCompletedThisTurn => true;
        protected override string Text => "Find a way to ensure Banks will survive";
        public override string Description => "There's no way to stop Liv from killing everyone here,\nand there's no conventional way to escape. Good luck!";
        public override void CheckIfCompleted()
        {
            // The turn manager's flag decides this; the step has no state of its own.
            completed = Managers.Turn.banksDeathsDoored;
        }
    }

    public class DefenestrateBadZanInstruction : Instruction
    {
        protected override string Text => "Defenestrate the worst Zan";

        Person FindBadZan => Managers.Characters.FindCharacterInGameplay(CharacterNames.DreamZan);

        /// <summary>
        /// The spawning below runs on every Update call, outside the base class's current-step
        /// gating.
        /// </summary>
        public override void Update()
        {
            base.Update();
            // While no WitchCop is in gameplay, a friendly door whose next spawn is a WitchCop is
            // unlocked and asked to spawn. This is repeated each frame until one appears.
            if (Managers.Characters.FindCharacterInGameplay(CharacterNames.WitchCop) == null)
            {
                foreach (EnemyDoor door in Lists.EnemyDoors)
                {
                    if (door.spawnFriendly && door.NextSpawn != null && door.NextSpawn.classSO.character == CharacterNames.WitchCop)
                    {
                        door.locked = false;
                        door.SpawnEnemyIfPossible();
                    }
                }
            }
        }
        public override void CheckIfCompleted()
        {
            base.CheckIfCompleted();

            // Complete once no DreamZan can be found in gameplay.
            completed = FindBadZan == null;
        }
    }



    public class DoSomethingBadInstruction : Instruction
    {
        protected override string Text => "We need to teach you about Rewind. Try to have the worst turn possible";
        public override string Description => "<color=yellow>Move</color> anywhere, <color=orange>Shoot</color> something other than the enemy, and leave yourself <color=red>Targeted</color>.";
        public override bool MustBeCompletedThisTurn => true;

        /// <summary>
        /// All three conditions must hold together: the seer has spent all action points, a living
        /// enemy plans to target the seer, and no unit is mid-action. The last check keeps
        /// completion from being judged during an animation.
        /// </summary>
        public override void CheckIfCompleted()
        {
            Person seer = Managers.Characters.FindCharacterInGameplay(CharacterNames.NavySeer);

            if (seer != null)
            {
                completed = seer.actionPointsRemaining == 0 && PersonIsTargeted(seer) && !Managers.Turn.GetUnitIsActing();
            }
            else
            {
                // With no seer the step stays incomplete. Because CanUndoCompletion is false, a
                // true result is never polled again.
                completed = false;
            }
        }
    }

    public class ExtractHostageInstruction : Instruction
    {
        protected override string Text => "Move next to the hostage and use Blink Out to extract them";
        public override bool MustBeCompletedThisTurn => true;
        public override void HandleMessage(Message _message)
        {
            base.HandleMessage(_message);
            // The fade-out message completes the step even when it is not current, because there
            // is no current-instruction check.
            if (_message == InstructionManager.fadeOutFinishedMessage)
            {
                Dev.Log("FadeOutTooSoon", "fadeout msg received");

                completed = true;
            }
        }
    }

    /// <summary>
    /// Failure-mode step. It shows three scripted checklist items and completes only after a
    /// two-second timer, which runs while the seer is exhausted and the actions have been foreseen.
    /// </summary>
    public class FailFlashbackInstruction : Instruction
    {
        public override bool failureMode => true;

        public override bool MustBeCompletedThisTurn => true;

        public override void OnStart()
        {
            base.OnStart();
        }

        bool SeerExhausted()
        {
            // Looks only at the first wizard in Lists.Wizards. The seer counts as exhausted when
            // that wizard is a FlashbackNavySeer with no abilities available.
            FlashbackNavySeer seer = Lists.Wizards.Select(_wiz => _wiz as FlashbackNavySeer).FirstOrDefault();
            return seer != null && !seer.AnyAbilitiesAvailable();
        }

        protected override void ShowText()
        {
            ShowObjectiveItem("Feel everything", SeerExhausted());
            // This item is always shown as done.
            ShowObjectiveItem("Accomplish nothing", true);
            ShowObjectiveItem("Foresee your failure", completed);

            // Forces the panel visible every frame this text is shown.
            Managers.UI.instructionPanel.AppearInstantly();
        }

        ManualTimer speechTimer = new ManualTimer(2);

        public override void Update()
        {
            base.Update();

            // When the timer set up in CheckIfCompleted finishes, Liv's two lines are queued and
            // the step is marked complete. Stopping the timer first keeps the lines from repeating
            // on later frames.
            if (speechTimer.Complete)
            {
                speechTimer.Stop();
                {
                    Managers.Speech.Say(CharacterNames.Liv, "You let me get taken, and you let that kid die.");
                    Managers.Speech.Say(CharacterNames.Liv, "You did nothing.");
                    completed = true;
                }
            }
        }
        public override void CheckIfCompleted()
        {
            // The timer is started only once while both conditions hold. If either lapses, it is
            // stopped.
            if (Managers.Turn.ActionsForeseen() && SeerExhausted())
            {
                if (!speechTimer.started)
                    speechTimer.Start();
            }
            else
                speechTimer.Stop();
        }

        public override void OnComplete()
        {
            base.OnComplete();
        }
    }

    public class ForeseeMistakeInstruction : Instruction
    {
        public override bool ignoreRewind => true;
        protected override string Text => "Use the <color=green>Foresee</color> button to find out whether Liv can dodge this shot";
        public override string Description => "If she's not being targeted, Rewind until she is.";
        public override bool MustBeCompletedThisTurn => true;
        public override void CheckIfCompleted()
        {
            // Complete once the actions are foreseen and Liv is not both alive and untargeted,
            // meaning she is targeted, dead or absent.
            completed = Managers.Turn.ActionsForeseen() && !PersonOfTypeIsAliveAndUntargeted<LivKennedyNPC>();
        }
    }
    /// <summary>
    /// The text changes with the forecast state. The step completes when nothing is left to foresee
    /// and every enemy is neutralised.
    /// </summary>
    public class ForeseeTilClearInstruction : Instruction
    {
        /// <summary>
        /// True if any enemy will act on the predicted turn.
        /// </summary>
        bool MeleeWillAttack() => Lists.Enemies.Any(e => e.WillDoSomethingOnPredictedTurn());
        protected override string Text
        {
            get
            {
                // An empty text makes ShowText add no entry, which hides the step while a unit
                // acts.
                if (Managers.Turn.GetUnitIsActing())
                    return "";
                // Example: nothing foreseen and no enemy planning to act gives "Get someone close
                // enough…". Foreseen with still no enemy acting gives "Rewind to try again".
                if (MeleeWillAttack() || completed)
                    return "Click Foresee to see if this works out. Rewind if not";
                else
                    if (Managers.Turn.ActionsForeseen())
                    return "Rewind to try again";
                else
                    return "Get someone close enough that he plans to charge at them";
            }
        }

        public override string Description
        {
            get
            {
                // The hint is shown only before anything is foreseen and while no enemy plans to
                // act.
                if (MeleeWillAttack() || completed || Managers.Turn.ActionsForeseen())
                    return "";
                else
                    return "If you can't, rewind until you can. You don't need to shoot him with regular attacks";
            }
        }

        public override bool MustBeCompletedThisTurn => true;
        public override void CheckIfCompleted()
        {
            completed = Managers.Turn.NothingLeftToForesee() && AllEnemiesNeutralised();
        }
    }

    public class GetEveryoneKilledInstruction : Instruction
    {
        /// <summary>
        /// Marks every wizard being down as acceptable during this step, which is the goal it
        /// checks for.
        /// </summary>
        public override bool allowAllWizardsDown => true;
        protected override string Text => "Get everyone else killed";
        public override string Description => "It's fine. It should be fine.";
        public override void CheckIfCompleted()
        {
            completed = Managers.Turn.AllWizardsAreDown();
        }
    }

    public class HackTurretInstruction : Instruction
    {
        protected override string Text
        {
            get
            {
                return "Hack the turret";
            }
        }
        public override bool MustBeCompletedThisTurn => false;
        public override bool ignoreRewind => true;

        public override void CheckIfCompleted()
        {
            IEnumerable<Interactible> interactible = Lists.Interactibles.Where(inter => inter is TurretControlsTerminal);
            // The Any check makes a scene with no turret terminals count as incomplete; All alone
            // would return true on an empty sequence.
            completed = interactible.Any() && interactible.All(term => term.used);
        }
    }

    /// <summary>
    /// Base class for a single instruction step. Subclasses override Text and Description, the
    /// flags, CheckIfCompleted or HandleMessage. Update and the completion timers are shared.
    /// </summary>
    public class Instruction
    {
        /// <summary>
        /// Runs after ShowCompletion. When it finishes, the step is handed back to the manager, and
        /// GetFadeProgress reads its remaining fraction.
        /// </summary>
        protected ManualTimer showCompletionTimer = new ManualTimer(1);
        /// <summary>
        /// Short pause between OnComplete and ShowCompletion.
        /// </summary>
        protected ManualTimer completionDelayTimer = new ManualTimer(0.25f);

        public bool completed;
        /// <summary>
        /// Decides whether entries added through AddEntry(text, description) are drawn as complete.
        /// </summary>
        public bool showAsCompleted;
        /// <summary>
        /// Makes sure OnComplete runs only once, even though the `completed` branch in Update runs
        /// every frame.
        /// </summary>
        bool alreadyCompleted;
        public virtual bool ignoreRewind => false;
        public virtual bool allowAllWizardsDown => false;
        public virtual bool showHintButton => false;
        public virtual BlinkOutSurvive.Mode canBlinkOut => BlinkOutSurvive.Mode.None;
        public virtual bool MustBeCompletedThisTurn => false;
        /// <summary>
        /// When true, CheckIfCompleted keeps being polled after completion, so `completed` can go
        /// back to false.
        /// </summary>
        protected virtual bool CanUndoCompletion => false;
        protected virtual string Text => "";
        public virtual string Description => "";

        public virtual bool failureMode => false;
        public virtual void OnStart()
        {
        }

        public virtual void Update()
        {
            // Only the current instruction and the next incomplete one are updated, and only in
            // game or tutorial-popup mode.
            if ((Managers.Instructions.CurrentInstruction == this || Managers.Instructions.NextIncomplete == this) && (Mode.Game() || Mode.TutorialPopup()))
            {

                if (Managers.Turn.CanShowInstructionPanel())
                {
                    // A completed step stops polling unless it allows undoing.
                    if (!completed || CanUndoCompletion)
                    {
                        CheckIfCompleted();
                    }

                    // The next incomplete step only polls, so it can already be complete when it
                    // becomes current. The completion sequence and text are limited to the current
                    // step.
                    if (Managers.Instructions.CurrentInstruction == this)
                    {
                        if (completed)
                        {
                            if (!alreadyCompleted)
                                OnComplete();
                            // Timeline: OnComplete starts the 0.25 s timer. When that finishes,
                            // ShowCompletion plays the sound and starts the 1 s timer. When that
                            // finishes, AfterCompletionShown hands the step to the manager, about
                            // 1.25 s after completion.
                            if (completionDelayTimer.Complete)
                            {
                                completionDelayTimer.Stop();
                                ShowCompletion();
                            }
                            if (showCompletionTimer.Complete)
                            {
                                showCompletionTimer.Stop();
                                AfterCompletionShown();
                            }
                            alreadyCompleted = true;
                        }

                        // Entries are added on every frame that this step is current.
                        ShowText();
                    }
                }
            }
        }
        /// <summary>
        /// Subclasses that override this without calling base skip both the delay-timer start and
        /// the completion message to the manager.
        /// </summary>
        public virtual void OnComplete()
        {
            completionDelayTimer.Start();
            Managers.Instructions.HandleMessage(InstructionManager.instructionCompletedMessage);
        }
        /// <summary>
        /// Plays the objective sound, focuses the panel and starts the display timer.
        /// LevelObjectiveInstruction also calls it directly whenever its objective counts change.
        /// </summary>
        public virtual void ShowCompletion()
        {
            showAsCompleted = true;
            Managers.Sound.PlaySound(Managers.Sound.objectiveComplete, 0.5f, SoundType.Gameplay);
            Managers.UI.instructionPanel.SetFocusTimed();
            showCompletionTimer.Start();
        }

        /// <summary>
        /// Default hand-off to the manager once the completion display has run.
        /// </summary>
        protected virtual void AfterCompletionShown()
        {
            Managers.Instructions.InstructionComplete(this);
        }

        /// <summary>
        /// Runs OnComplete if it has not run yet, then stops the delay timer so ShowCompletion does
        /// not fire later. It reports completion to the manager straight away.
        /// </summary>
        public void CompleteInstantly()
        {
            //skip to end state for whatever reason
            if (!alreadyCompleted)
            {
                OnComplete();
                completionDelayTimer.Stop();
            }

            showAsCompleted = true;
            Managers.Instructions.InstructionComplete(this);
        }

        /// <summary>
        /// Default does nothing. Polling subclasses set `completed` here.
        /// </summary>
        public virtual void CheckIfCompleted()
        {

        }

        public string GetText()
        {
            return Text;
        }

        /// <summary>
        /// Steps with empty Text add no entry.
        /// </summary>
        protected virtual void ShowText()
        {
            if (Text != "")
            {
                AddEntry(Text, Description);
            }
        }

        /// <summary>
        /// Adds a checklist line with no description, drawn complete when `complete` is true.
        /// </summary>
        protected InstructionPanelEntry ShowObjectiveItem(string text, bool complete)
        {
            InstructionPanelEntry.Status status = InstructionPanelEntry.Status.incomplete;
            if (complete)
                status = InstructionPanelEntry.Status.complete;

            return AddEntry(text, null, status);
        }

        protected InstructionPanelEntry AddEntry(string _text, string _description)
        {
            // The status comes from showAsCompleted, so the main entry turns complete only after
            // ShowCompletion.
            InstructionPanelEntry entry = Managers.UI.instructionPanel.AddEntry(_text, _description, showAsCompleted ? InstructionPanelEntry.Status.complete : InstructionPanelEntry.Status.incomplete);

            // The hint button follows the step's showHintButton flag on every entry.
            entry.hintButton.SetActive(showHintButton);

            return entry;
        }

        protected InstructionPanelEntry AddEntry(string _text, string _description, InstructionPanelEntry.Status _status)
        {
            // The caller's status is used as given, whatever showAsCompleted is.
            InstructionPanelEntry entry = Managers.UI.instructionPanel.AddEntry(_text, _description, _status);

            entry.hintButton.SetActive(showHintButton);

            return entry;
        }

        public virtual void HandleMessage(Message _message)
        {

        }

        public virtual float GetFadeProgress()
        {
            Dev.Log("InstFade", "GetFadeProgress");
            // Before the display timer starts, the step reports full opacity, 1.
            if (showCompletionTimer.started)
            {
                Dev.Log("InstFade", "started", showCompletionTimer.FractionRemaining());
                return showCompletionTimer.FractionRemaining();
            }
            else
            {
                Dev.Log("InstFade", "not started: 1");
                return 1;
            }
        }

        /*
* Returns True if all enemies in the scene are neutralised, else returns False.
* 
*/
        protected bool AllEnemiesNeutralised()
        {
            return Lists.AllEnemiesNeutralised();
        }
        /// <summary>
        /// Returns true when there are no control terminals, because the loop body never runs.
        /// </summary>
        protected bool AllControlTerminalsUsed()
        {
            foreach (ControlTerminal term in Lists.ControlTerminals)
            {
                Dev.Log("TerminalsUsed", term, term.used);
                if (!term.used)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// False if any living enemy's predicted ability targets a T, if no T is among the people,
        /// or if the first T found is dead. The enemy loop scans every enemy without stopping
        /// early.
        /// </summary>
        protected bool PersonOfTypeIsAliveAndUntargeted<T>()
        {
            bool result = true;

            foreach (Enemy enemy in Lists.Enemies)
            {
                if (enemy.Alive() && enemy.predictedAbility != null && enemy.predictedAbility.plannedTarget is T)
                {
                    result = false;
                }
            }
            Person seer = Lists.People.FirstOrDefault(person => person is T);
            if (seer == null || !seer.Alive())
            {
                result = false;
            }

            return result;
        }
        /// <summary>
        /// Compares the planned target with the given person by reference, and returns on the first
        /// living enemy that matches.
        /// </summary>
        protected bool PersonIsTargeted(Person person)
        {
            foreach (Enemy enemy in Lists.Enemies)
            {
                if (enemy.Alive() && enemy.predictedAbility != null && enemy.predictedAbility.plannedTarget == person)
                {
                    return true;
                }
            }
            return false;
        }


    }

    public class JenKilledInstruction : Instruction
    {
        protected override string Text => "Let Jen get killed";

        public override bool MustBeCompletedThisTurn => true;

        public override void CheckIfCompleted()
        {
            // Complete when any WitchCop among the wizards is no longer alive.
            completed = Lists.Wizards.Any(_wiz => _wiz.classSO.character == CharacterNames.WitchCop && !_wiz.Alive());
        }
    }

    /// <summary>
    /// Shows the level's objectives as panel entries and follows Managers.Level.ObjectivesComplete.
    /// Because CanUndoCompletion is true, the step can become incomplete again.
    /// </summary>
    public class LevelObjectiveInstruction : Instruction
    {
        /// <summary>
        /// The complete and failed counts from the previous ShowText, used to spot changes.
        /// </summary>
        protected int lastCompletedCount;
        protected int lastFailedCount;

        protected override bool CanUndoCompletion => true;

        /// <summary>
        /// Overwritten before each entry is added, so each entry's hint button follows its own
        /// objective.
        /// </summary>
        bool showHintButtonSignal = false;
        public override bool showHintButton => showHintButtonSignal;
        public LevelObjectiveInstruction()
        {
            lastCompletedCount = 0;
            lastFailedCount = 0;
        }
        public override bool MustBeCompletedThisTurn
        {
            get
            {
                // Any objective that blocks commit makes this step required this turn.
                return Managers.Level.objectives.Any(o => o.isBlockingCommit);
            }
        }

        protected override void ShowText()
        {



            int completedItemCount = 0;
            int failedItemCount = 0;

            // Hidden objectives are listed only once no visible objective is left incomplete.
            bool nonHiddenItemsRemain = Managers.Level.objectives.Any(o => !o.IsObjectiveComplete() && !o.hidden);

            foreach (LevelObjective objective in Managers.Level.objectives)
            {
                InstructionPanelEntry.Status status;
                // Hidden is checked first, so hidden objectives never count as completed or
                // failed. Failure is checked before completion.
                if (objective.hidden)
                    status = InstructionPanelEntry.Status.hidden;
                else if (objective.IsObjectiveFailed())
                {
                    status = InstructionPanelEntry.Status.failed;
                    failedItemCount++;
                }
                else if (objective.IsObjectiveComplete())
                {
                    status = InstructionPanelEntry.Status.complete;
                    completedItemCount++;
                }
                else
                    status = InstructionPanelEntry.Status.incomplete;

                if (status != InstructionPanelEntry.Status.hidden || !nonHiddenItemsRemain)
                {
                    showHintButtonSignal = objective.showHintButton;
                    InstructionPanelEntry entry = AddEntry(objective.Name, objective.Description, status);

                    // Highlighting for blocking objectives takes precedence over the flashing
                    // background.
                    if (Managers.Instructions.highlightInstructionsBlockingCommit && objective.isBlockingCommit)
                    {
                        entry.HighlightText();
                    }
                    else if (objective.ShouldHighlight())
                    {
                        entry.FlashBackground(true);
                    }
                }
            }





            // Example: counts go from 0 complete to 1 complete. The mismatch plays the completion
            // sound, and 1 is stored. A new failure triggers the same way. Unchanged counts do
            // nothing.
            if (completedItemCount != lastCompletedCount || failedItemCount != lastFailedCount)
            {
                ShowCompletion();
                lastCompletedCount = completedItemCount;
                lastFailedCount = failedItemCount;
                showAsCompleted = completed;
            }
        }

        /// <summary>
        /// Empty on purpose here: no delay timer is started and no completion message is sent.
        /// </summary>
        public override void OnComplete()
        {
        }

        public override float GetFadeProgress()
        {
            // Always reports full opacity, so these entries never fade out.
            return 1;
        }

        public override void CheckIfCompleted()
        {
            completed = Managers.Level.ObjectivesComplete;
        }
    }



    public class LivCommitInstruction : Instruction
    {
        protected override string Text => "End your career";
        public override void OnStart()
        {
            base.OnStart();
        }

        /// <summary>
        /// Any message at all completes the step once more than one turn has been completed. Before
        /// that, only the commit-turn message does.
        /// </summary>
        public override void HandleMessage(Message _message)
        {
            if (_message == InstructionManager.commitTurnMessage)
                completed = true;

            if (Managers.Turn.turnsCompleted > 1)
                completed = true;
        }
    }

    /// <summary>
    /// Tutorial state machine. The player must try saving Liv and try saving the hostage, each time
    /// foreseeing the outcome, before the final "hostage must survive" objective appears.
    /// </summary>
    public class LivDilemmaInstruction : Instruction
    {
        /// <summary>
        /// Set on the frame after the player has foreseen a board where that option holds.
        /// </summary>
        public bool livSaveComplete = false;
        public bool packageSaveComplete = false;
        /// <summary>
        /// Set once both options have been tried and the board is not mid-forecast.
        /// </summary>
        public bool bothComplete = false;
        /// <summary>
        /// Rewind is ignored only during the first turn.
        /// </summary>
        public override bool ignoreRewind => Managers.Turn.turnsCompleted == 0;
        /// <summary>
        /// True while the board has one threat handled; ShowText then prompts a foresee.
        /// </summary>
        bool showForsee = false;
        /// <summary>
        /// True after a foresee on such a board; ShowText then prompts a rewind.
        /// </summary>
        bool showRewind = false;
        /// <summary>
        /// Required this turn until Liv's option has been tried and the board has the hostage saved
        /// and reachable.
        /// </summary>
        public override bool MustBeCompletedThisTurn => !livSaveComplete || !PackageSavedAndSeerCanReach();

        public override void Update()
        {
            base.Update();
            if (!Managers.Turn.GetUnitIsActing())
            {
                // After the first turn, all flags are forced true, which ends the dilemma.
                if (Managers.Turn.turnsCompleted > 0)
                {
                    completed = true;
                    livSaveComplete = true;
                    packageSaveComplete = true;
                    bothComplete = true;
                }
                // The hostage option is checked before Liv's, so a board that satisfies both
                // counts as the hostage attempt.
                if (PackageSavedAndSeerCanReach())
                {
                    // Trace: saving the hostage sets showForsee. Foreseeing sets showRewind below.
                    // On the next frame packageSaveComplete becomes true. A rewind to a board with
                    // neither option clears both flags below.
                    if (!packageSaveComplete && showRewind)
                        packageSaveComplete = true;
                    showForsee = true;
                }
                else if (LivSaved())
                {
                    if (!livSaveComplete && showRewind)
                        livSaveComplete = true;
                    showForsee = true;
                }
                else
                {
                    showForsee = false;
                    showRewind = false;
                }

                if (livSaveComplete && packageSaveComplete && !bothComplete)
                {
                    // Both options are done once the board has the hostage saved and reachable, or
                    // no forecast is pending.
                    if (PackageSavedAndSeerCanReach() || !showRewind)
                        bothComplete = true;
                }

                if (showForsee && Managers.Turn.ActionsForeseen())
                {
                    showRewind = true;
                }
            }
        }
        protected override void ShowText()
        {
            bool livOk = LivSaved();
            bool packageOk = PackageSaved();
            bool seerCanReach = PackageSavedAndSeerCanReach();
            // True while the current board handles one threat and the dilemma is not yet resolved.
            bool oneThreatHandled = (livOk || seerCanReach) && !bothComplete;
            bool awaitingForesee = !bothComplete && showForsee;

            string reachHint = null;
            // Shown when the hostage is untargeted but the seer is out of move range of them.
            if (!livOk && packageOk && !seerCanReach)
                reachHint = "You'll need to be close enough to the hostage to reach them next turn";

            if (!awaitingForesee)
            {
                if (bothComplete)
                    AddEntry("You only have time to save one person", null, InstructionPanelEntry.Status.incomplete);
                else
                    AddEntry("You only have time to deal with one threat", null, InstructionPanelEntry.Status.incomplete);

                // Once one threat is handled, only the option in play, or an option already tried,
                // is listed.
                if (livSaveComplete || livOk || !oneThreatHandled)
                    AddEntry("Try saving Liv, and see if they shoot the hostage", null, livSaveComplete ? InstructionPanelEntry.Status.complete : InstructionPanelEntry.Status.incomplete);
                if (packageSaveComplete || packageOk || !oneThreatHandled)
                    AddEntry("Try saving the hostage, and see if Liv can save herself", !packageSaveComplete ? reachHint : null, packageSaveComplete ? InstructionPanelEntry.Status.complete : InstructionPanelEntry.Status.incomplete);
            }

            if (bothComplete)
            {
                bool complete = HostageIsAlive();
                // Status is complete if the step is done, incomplete while the hostage lives, and
                // failed otherwise.
                InstructionPanelEntry.Status status = completed ? InstructionPanelEntry.Status.complete : (complete ? InstructionPanelEntry.Status.incomplete : InstructionPanelEntry.Status.failed);
                string objectiveText = "The hostage must survive";
                AddEntry(objectiveText, complete ? reachHint : null, status);
                Managers.UI.instructionPanel.AppearInstantly();
            }
            else if (!oneThreatHandled)
            {
                Managers.UI.instructionPanel.AppearInstantly();
            }

            if (bothComplete)
            {
                // After both trials, the end-turn prompt appears only once a foresee shows the
                // hostage safe.
                if (packageOk && showForsee && Managers.Turn.ActionsForeseen())
                {
                    AddEntry("The hostage is safe. End your turn", null, InstructionPanelEntry.Status.incomplete);
                    Managers.UI.instructionPanel.AppearInstantly();
                }
            }
            else
            {
                if (showForsee && !showRewind)
                {
                    AddEntry("Click foresee to see how this plays out", null, InstructionPanelEntry.Status.incomplete);
                    Managers.UI.instructionPanel.AppearInstantly();
                }
                if (showRewind)
                {
                    AddEntry("Rewind and try your other objectives", null, InstructionPanelEntry.Status.incomplete);
                    Managers.UI.instructionPanel.AppearInstantly();
                }
            }
        }

        public override void HandleMessage(Message _message)
        {
            // Committing the turn completes the step.
            if (_message == InstructionManager.commitTurnMessage)
                completed = true;
        }

        bool LivSaved()
        {
            // Needs fewer than two living enemies, so with two alive Liv is never counted as
            // saved. It also needs no unit acting, gameplay begun, and Liv alive and untargeted.
            return Mode.Game() && !Managers.Turn.GetUnitIsActing() && Lists.LivingPeopleOfAllegiance(Allegiance.Enemies).Count() < 2 && Managers.Speech.currentScript.gameplayHasBegun && PersonOfTypeIsAliveAndUntargeted<LivKennedyNPC>();
        }

        bool PackageSaved()
        {
            // The hostage must be alive and untargeted. The same game-mode, idle and
            // gameplay-begun checks apply.
            return Mode.Game() && !Managers.Turn.GetUnitIsActing() && PersonOfTypeIsAliveAndUntargeted<PrologueHostageNPC>() && Managers.Speech.currentScript.gameplayHasBegun;
        }

        bool PackageSavedAndSeerCanReach()
        {
            return PackageSaved() && SeerCanReachHostage();
        }

        bool SeerCanReachHostage()
        {
            Person seer = Managers.Characters.FindCharacterInGameplay(CharacterNames.NavySeer);
            Person hostage = Managers.Characters.FindCharacterInGameplay(CharacterNames.Hostage);

            if (seer != null && hostage != null && hostage.Alive())
            {
                float dist = Dev.FindNavDistanceFromAndTo(seer.gridPosition, hostage.gridPosition, true, true, false);
                // Example: a nav distance of 5 with a move range of 6 counts as reachable. With a
                // range of 4 it does not.
                if (dist <= seer.moveAbility.range)
                {
                    return true;
                }
            }
            return false;
        }

        bool HostageIsAlive()
        {
            // False when the hostage is missing as well as when they are dead.
            Person hostage = Managers.Characters.FindCharacterInGameplay(CharacterNames.Hostage);

            if (hostage != null && hostage.Alive())
            {
                return true;
            }
            return false;
        }
    }

    public class LivForeseeInstruction : Instruction
    {
        protected override string Text => "Foresee the consequences.";
        public override bool MustBeCompletedThisTurn => true;
        public override void CheckIfCompleted()
        {
            completed = Managers.Turn.ActionsForeseen();
        }
    }
    public class LivRewindInstruction : Instruction
    {
        public override bool ignoreRewind => true;
        protected override string Text => "This isn't right, rewind";
        public override bool MustBeCompletedThisTurn => true;
        public override void CheckIfCompleted()
        {
            // Completes when the save manager reports it cannot load the latest move state.
            completed = !Managers.Save.CanLoadLatestMoveState();
        }

        /// <summary>
        /// After the base completion, Liv's lines are queued and a rewind message is sent through
        /// the manager.
        /// </summary>
        public override void OnComplete()
        {
            base.OnComplete();

            SayLines();

            Managers.Instructions.HandleMessage(InstructionManager.rewindMessage);
        }

        /// <summary>
        /// Hook for the lines and the conversation tag. Subclasses replace both.
        /// </summary>
        protected virtual void SayLines()
        {
            Managers.Speech.Say(CharacterNames.Liv, "I'm sure you SAW yourself save him.");
            Managers.Speech.Say(CharacterNames.Liv, "I'm sure you played it out in your head every way you could.");

            Managers.Conversation.HandleTag("flashback1");
        }
    }

    public class LivRewindInstruction2 : LivRewindInstruction
    {
        protected override void SayLines()
        {
            Managers.Speech.Say(CharacterNames.Liv, "But when it came to it, you just froze.");

            // Also switches the first wizard, as a FlashbackNavySeer, into failure mode.
            Lists.Wizards.Select(_wiz => _wiz as FlashbackNavySeer).FirstOrDefault().SwitchToFailureMode();

            Managers.Conversation.HandleTag("flashback2");
        }
    }

    public class LookAtConfidenceGoalsInstruction : Instruction
    {
        protected override string Text => "Mouse over the names below and read the tip on the right about confidence goals";
        public override string Description => "Press Space when you've read it.";
        public override bool ignoreRewind => true;
        public override bool MustBeCompletedThisTurn => true;

        float secondsConfGoalsHovered = 0; float secondsNeededToDismiss = 1;
        float secondsActive = 0; float secondsUntilPopup = 3;
        public override void Update()
        {
            base.Update();
            // Completes on a Space press. The key check runs outside the base gating, and the null
            // check covers the case where no keyboard is present.
            if (Keyboard.current != null && Keyboard.current.spaceKey.wasPressedThisFrame)
            {
                completed = true;
            }
        }
    }

    public class LookAtControlsInstruction : Instruction
    {
        /// <summary>
        /// Completes when the MenuOpen or Escape control is pressed.
        /// </summary>
        protected override string Text => "Press Escape to see the full controls - and change them if you like";
        public override bool ignoreRewind => true;
        public override bool MustBeCompletedThisTurn => true;

        public override void Update()
        {
            base.Update();
            // A click mode changed from the default preset also counts, so a player who has
            // already changed the controls is not kept on this step.
            if (Managers.Input.ControlDown("MenuOpen") || Managers.Input.ControlDown("Escape") || Managers.Input.GetClickMode() != Wizards.Controls.InputManager.ClickMode.rightOrders)
            {
                completed = true;
            }
        }
    }

    public class MeleeInstruction : Instruction
    {
        protected override string Text => "Set a trap for the Enforcer";
        public override string Description => "Read the description of Predictive Bolt and use it to set a trap the Enforcer will walk into.";
        public override bool MustBeCompletedThisTurn => true;
        public override void CheckIfCompleted()
        {
            // Completes once the Navy Seer has a predicted ability. The null-conditional operator
            // makes an absent seer count as not done.
            if (Managers.Characters.NavySeer?.predictedAbility != null)
                completed = true;
        }
    }

    public class MineFinaleBlinkOutInstruction : Instruction
    {
        /// <summary>
        /// The text becomes a warning once any wizard is down.
        /// </summary>
        protected override string Text => Managers.Turn.AnyWizardIsDown() ? "<color=orange>Don't let any team member die</color> before they blink out" : "Use Blink Out to extract one wizard per turn, to join the final fight on the roof";

        public override string Description => "All team members must Blink Out before they die. You've survived " + Managers.Turn.surviveTurnCount + " turns";
        public override BlinkOutSurvive.Mode canBlinkOut => BlinkOutSurvive.Mode.Sequential;
        /// <summary>
        /// Required this turn until some wizard has blinked out during it.
        /// </summary>
        public override bool MustBeCompletedThisTurn => !Managers.Turn.AnyWizardBlinkedOutThisTurn();
        public override void CheckIfCompleted()
        {
            Dev.Log("BlinkedOutCount", "Blinked", Managers.Turn.wizardsBlinkedOut, "At start", Managers.Turn.wizardsPresentAtStartOfLevel);

            // Example: 4 wizards present at the start means completion once 4 have blinked out.
            completed = Managers.Turn.wizardsBlinkedOut >= Managers.Turn.wizardsPresentAtStartOfLevel;
        }
        public override void Update()
        {
            base.Update();
        }
    }
}
