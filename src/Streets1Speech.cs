/*
 * On the first update, queues a three-line exchange between WitchCop, NavySeer and NecroMedic with
 * a start delay of 1, then advances the stage. Stage 0 is the only stage handled, so the lines are
 * queued once and Update afterwards runs only the base update.
 */
using System;
using UnityEngine;
using TMPro;
using Wizards.Dialog.Speech;
using Wizards.Animation;
using Wizards.People;

public class Streets1Speech : GameSpeechScript
{
    

    public override string displayName
    {
        get
        {
            return "Streets1Speech";
        }
    }

    public override void Update()
    {
        base.Update();

    if(stage == 0)
    {
        
            Managers.Speech.StartWithDelay(1f);
            Managers.Speech.Say(CharacterNames.WitchCop, "We focused a lot on how to get on that train, maybe not enough on where we'd get off.");
            Managers.Speech.Say(CharacterNames.NavySeer, "I was kinda banking on an out of town supply depot.");
            Managers.Speech.Say(CharacterNames.NecroMedic, "Let's focus on achieving the 'out of town' part fairly immediately.");
            
            Progress();
        
    }
    }
}
