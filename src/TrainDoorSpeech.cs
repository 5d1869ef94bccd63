/*
 * On the first update, queues a four-line NavySeer–WitchCop exchange about the security door with
 * a start delay of 1. It then advances past stage 0, the only stage this script handles.
 */
using System.Linq;
using System;
using UnityEngine;
using TMPro;
using Wizards.Dialog.Speech;
using Wizards.Animation;
using Wizards.People;

public class TrainDoorSpeech : GameSpeechScript
{
    

    public override string displayName
    {
        get
        {
            return "TrainDoorSpeech";
        }
    }

    public override void Update()
    {
        base.Update();

        if (stage == 0)
        {
            Managers.Speech.StartWithDelay(1f);
           
            Managers.Speech.Say(CharacterNames.NavySeer, "Jen, we've hit a security door. Any chance you can open it from the control room?");
            Managers.Speech.Say(CharacterNames.WitchCop, "No, but there's a console two cars uptrain that'll probably do it.");
            Managers.Speech.Say(CharacterNames.NavySeer, "That's not much use to us from the other side.");
            Managers.Speech.Say(CharacterNames.WitchCop, "Then it's all down to your cool witch friend who's bad at waiting and already went to there!");


            // Without this Progress, stage 0 would match on every frame and queue the four lines
            // again each time.
            Progress();
        }
    }
}
