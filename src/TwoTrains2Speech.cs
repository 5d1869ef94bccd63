/*
 * On the first update, queues a five-line exchange between WitchCop, the Druid and TalkingCop with
 * a start delay of 2, then advances past stage 0, the only stage handled. moveCameraToSpeaker is
 * overridden to return false.
 */
using System;
using UnityEngine;
using TMPro;
using Wizards.Dialog.Speech;
using Wizards.Animation;
using Wizards.People;

public class TwoTrains2Speech : GameSpeechScript
{
    

    public override string displayName
    {
        get
        {
            return "TwoTrains2Speech";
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
            Managers.Speech.StartWithDelay(2f);
            Managers.Speech.Say(CharacterNames.WitchCop, "Guessing the glowing walls are bad news?");
            Managers.Speech.Say(CharacterNames.Druid, "Barrier Drone. Can't shoot in, but you can walk right through 'em.");
            Managers.Speech.Say(CharacterNames.TalkingCop, "Stop telling her how our shit works!");
            Managers.Speech.Say(CharacterNames.TalkingCop, "... Also that's wrong!");
            Managers.Speech.Say(CharacterNames.Druid, "Points for effort, mate.");

            // Without this call, stage 0 would hold and the same five lines would be queued again
            // every frame.
            Progress();
        }
    }
}
