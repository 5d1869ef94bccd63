/*
 * Holds the prologue's instructions until Liv arrives. While the stage is 0, Update keeps
 * PauseInstructions set. When livArriveMessage arrives, a two-line exchange is queued, the pause
 * is released and the stage advances, which also stops Update from pausing again.
 */
using System;
using UnityEngine;
using TMPro;
using Wizards.Dialog.Speech;
using Wizards.Animation;
using Wizards.People;
using Wizards.Instructions;

public class Prologue1Speech : GameSpeechScript
{
    

    public override string displayName
    {
        get
        {
            return "Prologue1Speech";
        }
    }


    // for cutscenes!
     public override bool skipEndScreen
     {
         get{
             return true;
         }
     }
     
          public override void Update()
    {
        base.Update();

        // This runs on every stage-0 frame, so the pause is set again if anything clears it before
        // the arrival message.
        if(stage == 0 && !Managers.Instructions.PauseInstructions)
        {
            Managers.Instructions.PauseInstructions = true;
        }
    }
    

    public override void HandleMessage(Message message)
    {
        base.HandleMessage(message);

        if(stage == 0&& message == GameSpeechManager.livArriveMessage)
        {
            Managers.Speech.Say(CharacterNames.Liv, "Left you an easy one, Zan.");
            Managers.Speech.Say(CharacterNames.NavySeer, "Wow, patronising.");
            Managers.Instructions.PauseInstructions = false;
            Progress();
        }
    
    }
}
