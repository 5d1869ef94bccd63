/*
 * Warns about reinforcements in three stages. Stage 0 selects the NavySeer wizard and advances at
 * once. Stage 1 waits in HandleMessage for reinforcementDoorMessage. Stage 2 waits in Update until
 * no unit is acting during a wizard turn, then queues the warning lines and advances.
 */
using System;
using UnityEngine;
using TMPro;
using Wizards.Dialog.Speech;
using Wizards.Animation;
using Wizards.People;

public class ReinforcementsSpeech : GameSpeechScript
{
    
    ManualTimer progressDelay = new ManualTimer(1);
    /// <summary>
    /// Stage numbers compared against stage; stage 0 is the unnamed selection step.
    /// </summary>
    int waitingForReinforcements = 1;
    int waitingToSpeak = 2;

    public override string displayName
    {
        get
        {
            return "ReinforcementsSpeech";
        }
    }

    public override void Update()
    {
        base.Update();

        if(stage == 0)
        {
            Managers.Control.SelectWizardByCharacterName(CharacterNames.NavySeer);
            Progress();
        }

        else if (stage == waitingToSpeak)
        {
            // Both conditions must hold, so a door message during an enemy turn is answered only
            // once the wizard turn has started and units are idle.
            if(Managers.Turn.GetUnitIsActing() == false && Managers.Turn.IsWizardTurn())
            {
                Managers.Speech.Say(CharacterNames.NavySeer, "Heads up, reinforcements!");
                Managers.Speech.Say(CharacterNames.WitchCop, "Shit, we should put a ward on that door.");
                
                Progress();
            }

            
        } 
        
        
    }

  

    public override void HandleMessage(Message message)
    {
        base.HandleMessage(message);

        if(stage == waitingForReinforcements)
        {
            if(message == Wizards.Dialog.Speech.GameSpeechManager.reinforcementDoorMessage)
            {
               Progress();
            }
        }
    }
}
