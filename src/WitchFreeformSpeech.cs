/*
 * Queues a three-line exchange the first time Update runs at stage 0, then advances so it is not
 * queued again; it asks for no delay.
 */
using Wizards.People;

public class WitchFreeformSpeech : GameSpeechScript
{
    public override string displayName { get { return "WitchFreeformSpeech";  } }

    public override void Update()
    {
        base.Update();
        if (stage == 0)
        {
            Managers.Speech.Say(CharacterNames.WitchCop, "What's the plan this time?");
            Managers.Speech.Say(CharacterNames.NavySeer, "I don't know! Improvise!");
            Managers.Speech.Say(CharacterNames.WitchCop, "Inspiring.");
            Progress();
        }
    }
}
