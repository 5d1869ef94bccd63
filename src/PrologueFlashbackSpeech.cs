/*
 * Replays the abduction for the flashback. At stage 0, Update spawns a Person at the abductor
 * marker with a teleport-in effect and pauses instructions. livSnaredMessage starts a delay timer;
 * when it completes, a NavySeer line plays, instructions resume and the stage advances. Stage 1
 * sets gameplayHasBegun and waits for a LivRewindInstruction to become current. Stage 2 advances
 * on the instruction manager's rewindMessage.
 */
using System.Linq;
using System;
using UnityEngine;
using TMPro;
using Wizards.Dialog.Speech;
using Wizards.Animation;
using Wizards.People;
using Wizards.Instructions;
public class PrologueFlashbackSpeech : GameSpeechScript
{
    ManualTimer delayTimer = new ManualTimer(1.5f);
   
    public override bool skipEndScreen
    {
        get
        {
            return true;
        }
    }

    public override string displayName
    {
        get
        {
            return "PrologueFlashbackSpeech";
        }
    }
    public override void Update()
    {
        
        Dev.Log("FlashbackStage", "stage is", stage);
        base.Update();
        if(stage == 0)
        {
            
            // The marker is destroyed after spawning, so this block runs once even though stage 0
            // lasts many frames.
            ScriptingMarker its = Lists.Markers.FirstOrDefault(_marker => _marker.type == "Abductor Placeholder");
            if(its != null)
            {
                Dev.Log("FlashbackStage", "abductorMarker found");
                Person p = its.SpawnSomething().GetComponent<Person>();
                Managers.Effects.CreateTeleportInEffect(p.gridPosition);
                p.myAnimator.SetTrigger("teleportIn");
                p.EnterGameplayMidTurn();

                GameObject.Destroy(its.gameObject);
                Managers.Instructions.PauseInstructions = true;

            }
            
            // The speech, the unpause and Progress wait on the timer that HandleMessage starts
            // when livSnaredMessage arrives.
            if(delayTimer.Complete)
            {
                Managers.Speech.Say(CharacterNames.NavySeer, "I was there, Liv. I saved that kid.");
                Managers.Instructions.PauseInstructions = false;
                Progress();
            }
            
        }
        else if (stage == 1)
        {
            gameplayHasBegun = true;
            if(Managers.Instructions.CurrentInstruction is LivRewindInstruction)
            {
                Progress();
            }
        }
    }
    
    public override void HandleMessage(Message message)
    {
        base.HandleMessage(message);
        // Logged at any stage for tracing; only stage 2 acts on this message.
        if(message == InstructionManager.rewindMessage)
        {
            Dev.Log("rewindMessage", "rewindMessage, stage is", stage);
        }
        if(stage == 0)
        {
            if(message == GameSpeechManager.livSnaredMessage)
            {
                delayTimer.Start();
            }
        }
        else if (stage == 2)
        {
            Dev.Log("rewindMessage", "stage 2, message is", message);
            if(message == InstructionManager.rewindMessage)
            {
                Progress();
            }
        }
        
    }
}
