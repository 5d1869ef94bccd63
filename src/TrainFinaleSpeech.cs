/*
 * On the first update, queues a three-line exchange between NavySeer, NecroMedic and WitchCop with
 * a start delay of 1, then advances past stage 0.
 */
using System;
using UnityEngine;
using TMPro;
using Wizards.Dialog.Speech;
using Wizards.Animation;
using Wizards.People;
using Wizards.Interactive;

public class TrainFinaleSpeech : GameSpeechScript
{
    

    public override string displayName
    {
        get
        {
            return "TrainFinaleSpeech";
        }
    }

    public override void Update()
    {
        base.Update();

        if (stage == 0)
        {
            Managers.Speech.StartWithDelay(1f);
           
            Managers.Speech.Say(CharacterNames.NavySeer, "Uh, if you're in the next car anyway Jen, we could actually use a hand in here.");
            Managers.Speech.Say(CharacterNames.NecroMedic, "Ignore him, we're fine.");
            Managers.Speech.Say(CharacterNames.WitchCop, "There in a sec, save me a Time Boost!");


            // Moving past stage 0 here keeps the lines from being queued again on later frames.
            Progress();
        }
    }
}
