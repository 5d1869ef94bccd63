/*
 * On the first update, queues a five-line WitchCop–Druid exchange with a start delay of 1, then
 * advances past stage 0, the only stage handled. moveCameraToSpeaker is overridden to return false
 * for this script.
 */
using System;
using UnityEngine;
using TMPro;
using Wizards.Dialog.Speech;
using Wizards.Animation;
using Wizards.People;

public class TwoTrains1Speech : GameSpeechScript
{
    

    public override string displayName
    {
        get
        {
            return "TwoTrains1Speech";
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

        if (stage == 0)
        {
            Managers.Speech.StartWithDelay(1f);
            Managers.Speech.Say(CharacterNames.WitchCop, "We should head uptrain, regroup.");
            Managers.Speech.Say(CharacterNames.Druid, "If you wanna take the sport out of it.");
            Managers.Speech.Say(CharacterNames.WitchCop, "I do!");
            Managers.Speech.Say(CharacterNames.Druid, "You might wanna cross - you push, I pull.");
            Managers.Speech.Say(CharacterNames.WitchCop, "We'll play it by ear.");
            
            // Advancing here means the next frame matches no branch, so the exchange is queued a
            // single time.
            Progress();
        }
    }
}
