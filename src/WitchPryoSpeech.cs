/*
 * Queues the pyromancer confrontation once. At stage 0 it asks for a one-second speech delay,
 * queues ten lines between the pyromancer and the witch, and calls Progress so later frames skip
 * the block. No other stage acts, and the camera setting comes from the base class.
 */
using Wizards.People;

public class WitchPryoSpeech : GameSpeechScript
{
    public override string displayName { get { return "WitchPryoSpeech";  } }

    public override void Update()
    {
        base.Update();
        if (stage == 0)
        {
            Managers.Speech.StartWithDelay(1);
            Managers.Speech.Say(CharacterNames.Pyromancer, "You're too late to stop me!");
            Managers.Speech.Say(CharacterNames.WitchCop, "I don't know who you are.");
            Managers.Speech.Say(CharacterNames.Pyromancer, "Oh.");
            Managers.Speech.Say(CharacterNames.Pyromancer, "You're not Zan Vesker, Navy Seer?");
            Managers.Speech.Say(CharacterNames.WitchCop, "No. My name's Jen.");
            Managers.Speech.Say(CharacterNames.Pyromancer, "Is Zan here?");
            Managers.Speech.Say(CharacterNames.WitchCop, "I don't think so, I haven't seen him in years.");
            Managers.Speech.Say(CharacterNames.Pyromancer, "Ah.");
            Managers.Speech.Say(CharacterNames.Pyromancer, "Well, prepare to burn!");
            Managers.Speech.Say(CharacterNames.WitchCop, "Oh, no thanks!");
            Progress();
        }
    }
}
