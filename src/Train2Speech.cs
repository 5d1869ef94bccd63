/*
 * On the first update, queues a NavySeer–WitchCop exchange with a start delay of 1 and advances
 * past stage 0, the only stage handled, so the lines are queued once.
 */
using System;
using UnityEngine;
using TMPro;
using Wizards.Dialog.Speech;
using Wizards.Animation;
using Wizards.People;

public class Train2Speech : GameSpeechScript
{
    

    public override string displayName
    {
        get
        {
            return "Train2Speech";
        }
    }

    public override void Update()
    {
        base.Update();

        if (stage == 0)
        {
            Managers.Speech.StartWithDelay(1f);
            Managers.Speech.Say(CharacterNames.NavySeer, "One car down - sit tight til we get there, don't engage alone.");
            Managers.Speech.Say(CharacterNames.WitchCop, "Right! Yeah, that would have made a lot of sense!");
            Progress();
        }
    }
}
