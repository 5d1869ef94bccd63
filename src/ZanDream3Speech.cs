/*
 * Holds at stage 0 until the jenEntersZansDream message arrives, then queues the dream
 * confrontation on the next Update and moves past stage 1. HandleMessage makes the only move out
 * of stage 0; Update just returns there.
 */
using Wizards.Dialog.Speech;
using Wizards.Interactive;
using Wizards.People;

public class ZanDream3Speech : GameSpeechScript
{
    public override string displayName { get { return "ZanDream3Speech";  } }

    public override void Update()
    {
        base.Update();
        if (stage == 0)
        {
            return;
        }
        else if (stage == 1)
        {
            Managers.Speech.Say(CharacterNames.NavySeer, "Jen?!");
            Managers.Speech.Say(CharacterNames.WitchCop, "Sorry Zan, but your evil twin sucks. We gotta put him through a window.");
            Managers.Speech.Say(CharacterNames.NavySeer, "But we were just starting to work together!");
            Managers.Speech.Say(CharacterNames.DreamZan, "Listening to women makes you weak!");
            Managers.Speech.Say(CharacterNames.NavySeer, "Alright yeah, we can punt him.");
            Progress();
        }
    }

    public override void HandleMessage(Message message)
    {
        base.HandleMessage(message);
        // A message that arrives in a later stage is ignored, so a repeat cannot queue the lines
        // again.
        if (stage == 0 && message == GameSpeechManager.jenEntersZansDream)
            Progress();
    }
}
