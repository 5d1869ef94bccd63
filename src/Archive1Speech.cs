/*
 * The first time Update runs, queues a two-line exchange after a one-second delay, then advances
 * the stage so it never repeats.
 */
using Wizards.People;
 
public class Archive1Speech : GameSpeechScript
{
    public override string displayName{ get { return "Archive1Speech"; } }
 
    public override void Update ()
    {
        base.Update();
        if(stage == 0)
        {
            Managers.Speech.StartWithDelay(1.0f);
            Managers.Speech.Say(CharacterNames.NavySeer, "Jen, I think they heard about the Rushwater thing.");
            Managers.Speech.Say(CharacterNames.WitchCop, "<i>Now</i> they get efficient?!");
            Progress();
        }
    }
}
