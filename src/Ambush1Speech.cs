 
/*
 * Drives a scripted conversation for an ambush level as a stage machine: Update queues lines when
 * a stage is reached, and HandleMessage advances the stages that wait on game events. Stage 0
 * queues the opening exchange and moves to stage 1, where HandleMessage waits for
 * GameSpeechManager.livCheatedDeath. Stage 2 plays a reaction from the last wizard to act. Stage 3
 * waits for the same message again. Stage 4 plays a closing exchange and leaves the script at
 * stage 5.
 */
using Wizards.People;
using Wizards.Dialog.Speech;
 
public class Ambush1Speech : GameSpeechScript
{
    /// <summary>
    /// These are the stages at which HandleMessage waits for the cheated-death message; Update
    /// treats the stage one above each as the moment to speak.
    /// </summary>
    int waitForDeathStage = 1;
    int secondWaitForDeathStage = 3;
    public override string displayName{ get { return "Ambush1Speech"; } }
 
    public override void Update ()
    {
        base.Update();
        if(stage == 0)
        {
            Managers.Speech.StartWithDelay(0.5f);
            Managers.Speech.Say(CharacterNames.Druid, "Looks like the rats found your tunnels, Dall.");
            Managers.Speech.Say(CharacterNames.RiotPriest, "Not just rats - recon says Kennedy's here.");
            Managers.Speech.Say(CharacterNames.WitchCop, "Oh shit.");
            Managers.Speech.Say(CharacterNames.NecroMedic, "If only any of us saw this coming.");
 
            Progress();
        }
        else if(stage == waitForDeathStage + 1)
        {
            Dev.Log("DeathMessage",  "progressed", "stage", stage);
            // If no wizard has acted yet, the stage is not advanced, so this branch retries every
            // frame until one is found.
            Wizard witch = Managers.Turn.lastWizardToAct;
            if(witch != null)
            {
                Dev.Log("CenterFast", "start with delay called");
                Dev.Log("DeathMessage",  "witch found" , stage);
                Managers.Speech.StartWithDelay(1.0f);
                // Only the four listed characters get a reaction line; any other acting wizard
                // goes straight to the shared follow-up line.
                if(witch.classSO.character == CharacterNames.WitchCop)
                {
                    Managers.Speech.Say(witch.classSO.character, "What the fuck was that?!");
                }
                else if(witch.classSO.character == CharacterNames.NecroMedic)
                {
                    Managers.Speech.Say(witch.classSO.character, "Oh that's fun, she's immune to death now.");
                }
                else if(witch.classSO.character == CharacterNames.Druid)
                {
                    Managers.Speech.Say(witch.classSO.character, "Ah for fuck's sake. Kennedy might be immortal.");
                }
                else if(witch.classSO.character == CharacterNames.RiotPriest)
                {
                    Managers.Speech.Say(witch.classSO.character, "Heads up, Kennedy doesn't die right.");
                }

                Managers.Speech.Say(CharacterNames.Liv, "Little trick I learned from Zan, perfected.");
                // The closing line of this stage is queued only while that character is still in
                // play.
                if(Managers.Characters.FindCharacterInGameplay(CharacterNames.WitchCop) != null)
                {
                    Managers.Speech.Say(CharacterNames.WitchCop, "OK screw this, we need to run.");
                }
                Progress();
            }
        }
        else if(stage == secondWaitForDeathStage)
        {
        }
        else if(stage == secondWaitForDeathStage + 1)
        {
            if(Managers.Characters.FindCharacterInGameplay(CharacterNames.WitchCop) != null)
            {
                Managers.Speech.StartWithDelay(1.0f);

                Managers.Speech.Say(CharacterNames.WitchCop, "So you learned False Prophet? What do you call yours?");
                Managers.Speech.Say(CharacterNames.Liv, "I'm not five, I don't name my spells.");
                Managers.Speech.Say(CharacterNames.WitchCop, "You didn't wanna call it Liv & Let Die?");
                Managers.Speech.Say(CharacterNames.Liv, "... God dammit.");
            }
            Progress();
        }
    }
 
    public override void HandleMessage(Message message)
    {
        base.HandleMessage(message);
        Dev.Log("DeathMessage", "handle message", message, "stage", stage);
        // Messages that arrive at any other stage are ignored, so a cheated-death message during
        // the stage-2 reaction does not skip ahead.
        if(stage == waitForDeathStage || stage == secondWaitForDeathStage)
        {
            Dev.Log("DeathMessage",  "stage == ", waitForDeathStage);
            if(message == GameSpeechManager.livCheatedDeath)
            {
                Dev.Log("DeathMessage",  "cheated death msg, progressing");
                Progress();
            }
        }
    }
}
