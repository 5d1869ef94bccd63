/*
 * Stages a three-step beat around the attackedShrublord message. HandleMessage advances from stage
 * 0 when that message arrives after at least one completed turn. Update then advances straight
 * away and pauses instructions. At stage 2 it waits until no unit is acting, queues the exchange,
 * unpauses and stands Liv up if she is alive.
 */
using System.Linq;
using System;
using UnityEngine;
using TMPro;
using Wizards.Dialog.Speech;
using Wizards.Animation;
using Wizards.People;
using Wizards.Instructions;

public class Prologue3Speech : GameSpeechScript
{
    

    public override string displayName
    {
        get
        {
            return "Prologue3Speech";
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
        LivKennedyNPC liv = Managers.Characters.FindCharacterInGameplay(CharacterNames.Liv) as LivKennedyNPC;
        if(stage == 1)
        {

            // Progress runs before the pause is set, so stage 1 lasts a single frame and the pause
            // is applied once.
            Progress();

            Managers.Instructions.PauseInstructions = true;

        }
        else if(stage == 2)
        {
            if(!Managers.Turn.GetUnitIsActing())
            {
                Managers.Speech.Say(CharacterNames.NavySeer, "Can't take him - can you dodge this?");
                Managers.Speech.Say(CharacterNames.Liv, "You're the one with Foresight, you tell me!");
                Managers.Instructions.PauseInstructions = false;
                if(liv != null && liv.Alive())
                {
                    liv.StandUp();
                }
                Progress();
                Dev.Log("MurderMode", "progress from 2");
            }
        }
      
    }

 
      public override void HandleMessage(Message message)
    {
        base.HandleMessage(message);

        // The turnsCompleted > 0 test ignores an attackedShrublord message during the first turn.
        if(stage == 0 && message == GameSpeechManager.attackedShrublord && Managers.Turn.turnsCompleted > 0)
        {
            Progress();
        }
    }
}
