/*
 * Test dialogue: on the first update it sets a start delay of 5 and queues five lines across
 * NavySeer, NecroMedic and WitchCop, including one very long line. It then advances so the batch
 * is queued once.
 */
using System;
using UnityEngine;
using TMPro;
using Wizards.Dialog.Speech;
using Wizards.Animation;
using Wizards.People;

public class TestGameSpeech : GameSpeechScript
{
    

    public override string displayName
    {
        get
        {
            return "TestGameSpeech";
        }
    }

    
   
    public override void Update()
    {
        base.Update();

        // Stage 0 is the only stage handled; after Progress, the lines are not queued again.
        if (stage == 0)
        {
            Managers.Speech.StartWithDelay(5f);
            // The line texts describe what to check: the camera framing each speaker, and where
            // bubbles appear for speakers absent from the level.
            Managers.Speech.Say(CharacterNames.NavySeer, "Test Dialog, uses Zan, Jen, and Banks.");
            Managers.Speech.Say(CharacterNames.NecroMedic, "Place wizards at varying places in the level to test how the camera automatically makes them each visible when speaking.");
            Managers.Speech.Say(CharacterNames.WitchCop, "Speakers not present in the level should have their speech bubble appear center screen, maybe with UI to indicate it's a radio message?");
            Managers.Speech.Say(CharacterNames.NecroMedic, "This is an exceedingly long speech bubble. Lorem ipsum dolor sit amet, consectetur adipiscing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua. Ut enim ad minim veniam, quis nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo consequat. Duis aute irure dolor in reprehenderit in voluptate velit esse cillum dolore eu fugiat nulla pariatur. Excepteur sint occaecat cupidatat non proident, sunt in culpa qui officia deserunt mollit anim id est laborum.");
            Managers.Speech.Say(CharacterNames.NavySeer, "This is the last dialog line.");
            Progress();
        }

    }

    
}
