/*
 * Three scripted dialogues, each run as a stage machine on GameSpeechScript's stage counter. Each
 * asks for a one-second speech delay at stage 0, queues its lines and calls Progress so they are
 * not queued again; none moves the camera to the speaker. The second also waits in stage 1 until
 * Lists.BombPlaced reports true, then queues one more line and advances.
 */
using Wizards.People;

public class TwoTrains3Speech : GameSpeechScript
{
    public override string displayName { get { return "TwoTrains3Speech"; } }
    public override bool moveCameraToSpeaker { get { return false; } }
    public override void Update()
    {
        base.Update();
        if (stage == 0)
        {
            Managers.Speech.StartWithDelay(1);

            Managers.Speech.Say(CharacterNames.WitchCop, "Banks! What's the sitrep?");
            Managers.Speech.Say(CharacterNames.NecroMedic, "Just letting everyone kill each other, then I'll rez the ones I like.");
            Managers.Speech.Say(CharacterNames.WitchCop, "I think I'll go for a more hands-on approach?");

            // Progress moves past stage 0, so this block runs only in the frame the stage is first
            // reached.
            Progress();
        }
    }
}
public class TwoTrains4Speech : GameSpeechScript
{
    public override string displayName { get { return "TwoTrains4Speech"; } }
    public override bool moveCameraToSpeaker { get { return false; } }
    public override void Update()
    {
        base.Update();
        if (stage == 0)
        {
            Managers.Speech.StartWithDelay(1);

            Managers.Speech.Say(CharacterNames.MilitiaBomber, "Vesker, Sabin: cover me, I'm gonna cross.");
            Managers.Speech.Say(CharacterNames.MilitiaBomber, "If Reactor want those warheads, I'm gonna put a bow on 'em first.");
            Managers.Speech.Say(CharacterNames.NavySeer, "On it.");

            Progress();
        }
        else if (stage == 1)
        {
            // This is checked every frame until it reports true. The follow-up line is then queued
            // once, and the later stage has no branch.
            if (Lists.BombPlaced())
            {
                Managers.Speech.Say(CharacterNames.MilitiaBomber, "Package armed! Get back to your friends and let them know the north train's gonna blow.");
                Progress();
            }
        }
    }
}
public class TwoTrains5Speech : GameSpeechScript
{
    public override string displayName { get { return "TwoTrains5Speech"; } }
    public override bool moveCameraToSpeaker { get { return false; } }
    public override void Update()
    {
        base.Update();
        if (stage == 0)
        {
            Managers.Speech.StartWithDelay(1);

            Managers.Speech.Say(CharacterNames.NavySeer, "Everyone back to the south train!");
            Managers.Speech.Say(CharacterNames.NavySeer, "The north one's toast in 3 seconds.");
            Managers.Speech.Say(CharacterNames.Druid, "Oh this oughta be good.");

            Progress();
        }
    }
}
