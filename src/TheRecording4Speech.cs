/*
 * Announces that blink-out is ready. Stage 0 waits for a BlinkOutInstruction to become current,
 * signals that a unit is acting and advances. Stage 1 keeps sending that signal each frame until
 * the instruction panel is fully visible. It then queues a chain of lines in which each later
 * speaker talks only if the one before is alive, and advances.
 */
using System;
using UnityEngine;
using TMPro;
using Wizards.Dialog.Speech;
using Wizards.Animation;
using Wizards.People;
using Wizards.Instructions;
using Wizards;

public class TheRecording4Speech : GameSpeechScript
{
    

    public override string displayName
    {
        get
        {
            return "TheRecording4Speech";
        }
    }

   
   
    public override void Update()
    {
        base.Update();
        if(stage == 0)
        {
            if(Managers.Instructions.CurrentInstruction is BlinkOutInstruction)
            {
                Managers.Turn.UnitIsActingSignal();
                Progress();
            }
        }
        else if (stage == 1)
        {
            if(Managers.UI.instructionPanel.IsFullyVisible())
            {
                if(CharacterIsAlive(CharacterNames.NavySeer))
                {
                Managers.Speech.Say(CharacterNames.NavySeer, "Blink out's ready! Let's go.");
                if(CharacterIsAlive(CharacterNames.RiotPriest))
                {
                    Managers.Speech.Say(CharacterNames.RiotPriest, "Or we could keep pounding them til our fists bleed.");
                    if(CharacterIsAlive(CharacterNames.WitchCop))
                    {
                        Managers.Speech.Say(CharacterNames.WitchCop, "Two valid choices!");
                    }
                }
                }
                // Progress sits outside the NavySeer check, so the stage ends even when no lines
                // are queued.
                Progress();
            } 
            else
            {
                Managers.Turn.UnitIsActingSignal();
            }
             
        }
    }

    public override void HandleMessage(Message message)
    {
        base.HandleMessage(message);
    }
}
