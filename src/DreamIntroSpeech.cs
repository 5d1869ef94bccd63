/*
 * Waits until the level's objectives are complete, then queues a three-line exchange once and
 * advances past stage 0 so it does not repeat.
 */
using UnityEngine;
using Wizards.Dialog.Speech; 

using Wizards;
using Wizards.People;

public class DreamIntroSpeech : GameSpeechScript
{
    public override string displayName{ get { return "DreamIntroSpeech"; } }
 
    public override void Update ()
    {
        base.Update();
        // The stage stays at 0 until the objectives are done, so this check runs every frame.
        if(stage == 0 && Managers.Level.ObjectivesComplete)
        {
            Managers.Speech.Say(CharacterNames.WitchCop, "That was brief!");
            Managers.Speech.Say(CharacterNames.NavySeer, "Yeah, there's usually a bit more to 'em than that.");
            Managers.Speech.Say(CharacterNames.NavySeer, "Wanna do another?");
            Progress();
        }
    }
}
