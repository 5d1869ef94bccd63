/*
 * A speech script with no dialogue. On its first update at stage 0 it selects the NavySeer wizard
 * through the control manager, then advances the stage so the selection runs once.
 */
using System;
using UnityEngine;
using TMPro;
using Wizards.Dialog.Speech;
using Wizards.Animation;
using Wizards.People;

public class MeleeEnemySpeech : GameSpeechScript
{
    

    public override string displayName
    {
        get
        {
            return "MeleeEnemySpeech";
        }
    }

    public override void Update()
    {
        base.Update();
        var i = 0;
        var navySeer = Managers.Characters.FindCharacterInGameplay(Wizards.People.CharacterNames.NavySeer);
        
        // The i++ counter makes 0 the only stage handled here; after Progress, Update just runs
        // the base update.
        if (stage == i++)
        {
            Managers.Control.SelectWizardByCharacterName(Wizards.People.CharacterNames.NavySeer);
            Progress();
        }
    }

    public override void HandleMessage(Message message)
    {
        base.HandleMessage(message);
    }
}
