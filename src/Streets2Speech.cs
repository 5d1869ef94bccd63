/*
 * Scripts the meeting with the RiotPriest across five stages numbered by the i++ counter. Stage 0
 * queues the opening lines. Stage 1 waits until the RiotPriest is in gameplay. Stage 2 turns the
 * three characters to face each other and queues their exchange once all are present. Stage 3
 * keeps them facing until Mode.Game() is true. Stage 4 sends DallArrives with the RiotPriest once
 * units have been idle for more than five frames.
 */
using System;
using UnityEngine;
using TMPro;
using Wizards.Dialog.Speech;
using Wizards.Animation;
using Wizards.People;

public class Streets2Speech : GameSpeechScript
{
    

    public override string displayName
    {
        get
        {
            return "Streets2Speech";
        }
    }

    
   
    public override void Update()
    {
        base.Update();
        // Each i++ comparison uses the next value, so the branches test stages 0 through 4 in
        // order; inserting a branch renumbers every later stage.
        var i = 0;

        // Looked up every frame. Each may be null when that character is not in gameplay, and the
        // branches check for that before use.
        Person dallas = Managers.Characters.FindCharacterInGameplay(CharacterNames.RiotPriest);
        Person wiz = Managers.Characters.FindCharacterInGameplay(CharacterNames.NavySeer);
        Person cop = Managers.Characters.FindCharacterInGameplay(CharacterNames.WitchCop);
        
        if(stage == i++)
        {
           
            Managers.Speech.StartWithDelay(1f);
            Managers.Speech.Say(CharacterNames.WitchCop, "Fuuck, I don't know if we can take four of those things.");
            Managers.Speech.Say(CharacterNames.NavySeer, "I had no idea Chapel street presence was this heavy.");
            Managers.Speech.Say(CharacterNames.WitchCop, "Feels like we walked into the tail end of a clash.");
            
            Progress();
           
        }
        else if (stage == i++)
        {
            if(dallas != null)
            {
                
                Progress();
            }
        }
        else if (stage == i++)
        {
            if(wiz != null && dallas != null && cop != null)
            {
                dallas.TurnToFacePosition(wiz.gridPosition);
                wiz.TurnToFacePosition(dallas.gridPosition);
                cop.TurnToFacePosition(dallas.gridPosition);
                Managers.Speech.StartWithDelay(1f);
                Managers.Speech.Say(CharacterNames.RiotPriest, "Get inside! I've got this.");
                Managers.Speech.Say(CharacterNames.NavySeer, "Appreciated, but we don't really have an 'inside' yet.");
                Managers.Speech.Say(CharacterNames.RiotPriest, "Then get out of the curfew zone.");
                Managers.Speech.Say(CharacterNames.WitchCop, "OK, but we're gonna help you first!");
                Managers.Speech.Say(CharacterNames.WitchCop, "Sorry!");
                Progress();
            }  
        }
        else if (stage == i++)
        {
            
            // Facing is set again each frame while the three are present, but advancing depends
            // only on Mode.Game().
            if(wiz != null && dallas != null && cop != null)
            {
                dallas.TurnToFacePosition(wiz.gridPosition);
                wiz.TurnToFacePosition(dallas.gridPosition);
                cop.TurnToFacePosition(dallas.gridPosition);
            }

            if(Mode.Game())
            {
                Progress();
            }
        }
        else if (stage == i++)
        {
            // Stage 4 never calls Progress, so DallArrives is sent again on every frame that meets
            // these conditions.
            if (Mode.Game() && Managers.Turn.framesSinceLastUnitActed > 5)
            {
                if(dallas != null)
                {
                    Managers.Message.SendMessage("DallArrives", dallas);
                }
                    
               
            }
        }

        
        
    }

    
    public override void HandleMessage(Message message)
    {
        base.HandleMessage(message);
    }

    
}
