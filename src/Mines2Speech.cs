/*
 * Plays an argument between the Pyromancer and the Druid once the Druid has spotted the
 * Pyromancer. HandleMessage moves stage 0 to 1 when druidSeesPyro arrives. At stage 1, Update
 * waits until both characters are alive, turns the Pyromancer toward the Druid, and queues the
 * lines after a start delay of 2. It then advances so the lines are queued once.
 * moveCameraToSpeaker is overridden to return false.
 */
using System;
using UnityEngine;
using TMPro;
using Wizards.Dialog.Speech;
using Wizards.Animation;
using Wizards.People;

public class Mines2Speech : GameSpeechScript
{
    

    public override string displayName
    {
        get
        {
            return "Mines2Speech";
        }
    }

    public override bool moveCameraToSpeaker
    {
        get
        {
            return false;
        }
    }

    public override void Update()
    {
        base.Update();
        if(stage == 1)
        {
          
            Dev.Log("Mines2Speech", "stage 1");
            // If either character is dead, the stage stays at 1 and this check runs again on the
            // next frame, so the lines play as soon as both are alive together.
            if(CharacterIsAlive(CharacterNames.Druid) && CharacterIsAlive(CharacterNames.Pyromancer))
            {
                Person druid = Managers.Characters.FindCharacterInGameplay(CharacterNames.Druid);
                Person pyromancer = Managers.Characters.FindCharacterInGameplay(CharacterNames.Pyromancer);
                Person necroMedic = Managers.Characters.FindCharacterInGameplay(CharacterNames.NecroMedic);
                Dev.Log("Mines2Speech", "Say");
                pyromancer.TurnToFacePosition(druid.gridPosition);
                Managers.Speech.StartWithDelay(2);
                Managers.Speech.Say(CharacterNames.Pyromancer, "The traitor! Bad dog!");
                Managers.Speech.Say(CharacterNames.Druid, "Come on Bori mate, you know Liv's mad as a bag of spanners.");
                Managers.Speech.Say(CharacterNames.Druid, "You can still walk away - I did.");
                Managers.Speech.Say(CharacterNames.Pyromancer, "Then she killed you?");
                Managers.Speech.Say(CharacterNames.Druid, "... He's got me there.");
                // NecroMedic's two-line aside is added only when that character is alive; the
                // closing Druid line plays either way.
                if(CharacterIsAlive(CharacterNames.NecroMedic))
                {
                    Managers.Speech.Say(CharacterNames.NecroMedic, "This is pointless, just turn him."); 
                    Managers.Speech.Say(CharacterNames.Pyromancer, "No? Prefer not?");
                }
                Managers.Speech.Say(CharacterNames.Druid, "Well, you've had the bark. Just leaves the bite.");
                Progress();
            }


          
        }
    }

    public override void HandleMessage(Message message)
    {
        base.HandleMessage(message);

        // The stage == 0 guard stops a repeated druidSeesPyro message at stage 1 from advancing
        // past the stage-1 dialogue before it has played.
        if(message == GameSpeechManager.druidSeesPyro && stage == 0)
        {
            Dev.Log("Mines2Speech", "druidSeesPyro msg received");
             Progress();
        }
    }
}
