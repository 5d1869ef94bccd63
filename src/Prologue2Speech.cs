/*
 * Pauses instructions from the first update until livArriveMessage arrives. The message then
 * queues a NavySeer–Liv exchange, unpauses and advances the stage, so Update stops setting the
 * pause. skipEndScreen returns true for this script.
 */
using System;
using UnityEngine;
using TMPro;
using Wizards.Dialog.Speech;
using Wizards.Animation;
using Wizards.People;
using Wizards.Instructions;

public class Prologue2Speech : GameSpeechScript
{
    

    public override string displayName
    {
        get
        {
            return "Prologue2Speech";
        }
    }

    public override bool skipEndScreen
     {
         get{
             return true;
         }
     }

    public override void Update()
    {
        base.Update();
        if(stage == 0 && !Managers.Instructions.PauseInstructions)
        {
            Managers.Instructions.PauseInstructions = true;
        }
    }
    

    public override void HandleMessage(Message message)
    {
        base.HandleMessage(message);

        // Only the first arrival message at stage 0 triggers the lines; after Progress, repeats
        // fail the stage check.
        if(stage == 0&& message == GameSpeechManager.livArriveMessage)
        {
            Managers.Speech.Say(CharacterNames.NavySeer, "That was only two!");
            Managers.Speech.Say(CharacterNames.Liv, "I'm letting you blossom!");
            Managers.Instructions.PauseInstructions = false;
            Progress();
        }
    
    }
}
