/*
 * Plays an exchange about reviving the Druid. Stage 0 picks the path: if the Druid is already
 * alive, three Progress calls jump past all dialogue. Otherwise it waits until surviveTurnCount is
 * above zero. Stage 1 queues the NecroMedic–WitchCop lines once both are in gameplay. Stage 2
 * waits for the Druid to be alive before his lines, and adds a WitchCop follow-up only if that
 * character is present.
 */
using System;
using UnityEngine;
using TMPro;
using Wizards.Dialog.Speech;
using Wizards.Animation;
using Wizards.People;
using Wizards.Instructions;

public class SiegeCleric1Speech : GameSpeechScript
{
    

    public override string displayName
    {
        get
        {
            return "SiegeCleric1Speech";
        }
    }

    public override void Update()
    {
        base.Update();

        if(stage == 0)
        {
            
            if(CharacterIsAlive(CharacterNames.Druid) == true)
            {
                // Three calls in one frame take stage from 0 to 3, which no branch handles, so
                // none of the lines play when the Druid starts alive.
                Progress();
                Progress();
                Progress();
                // skip stages
            }
            else
            {
                if(Managers.Turn.surviveTurnCount > 0)
                {
                    Progress();
                }
            }
        }
        else if (stage == 1)
        {
            
                // Presence here is checked with FindCharacterInGameplay rather than
                // CharacterIsAlive; if either character is missing, the stage waits and checks
                // again next frame.
                if(Managers.Characters.FindCharacterInGameplay(CharacterNames.WitchCop) != null && Managers.Characters.FindCharacterInGameplay(CharacterNames.NecroMedic) != null )
                {
                    Managers.Speech.StartWithDelay(1);
                    Managers.Speech.Say(CharacterNames.NecroMedic, "Fuck it, I'm rezzing their guy.");
                    Managers.Speech.Say(CharacterNames.WitchCop, "The Druid?! He's not on our side!");
                    Managers.Speech.Say(CharacterNames.NecroMedic, "You think he's still on Liv's?");
                    Progress();
                }
        }
        else if (stage == 2)
        {
            if(CharacterIsAlive(CharacterNames.Druid))
            {
                Managers.Speech.StartWithDelay(2);
                Managers.Speech.Say(CharacterNames.Druid, "<i>Christ on a bike</i>, how did that not kill me?");
                Managers.Speech.Say(CharacterNames.NecroMedic, "It did. New job: big mech. Kill it?");
                Managers.Speech.Say(CharacterNames.Druid, "Fuck it, I'm game.");
                if(Managers.Characters.FindCharacterInGameplay(CharacterNames.WitchCop) != null)
                {
                    Managers.Speech.Say(CharacterNames.WitchCop, "I can't believe that worked.");
                    Managers.Speech.Say(CharacterNames.NecroMedic, "I'm a people person.");
                }
                Progress();
            }
        }
    }

    public override void HandleMessage(Message message)
    {
        base.HandleMessage(message);
    }

    
}
