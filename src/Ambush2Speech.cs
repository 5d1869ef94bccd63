/*
 * Watches an ambush level for two dialogue triggers: an exchange between CharacterNames.WitchCop
 * and CharacterNames.NecroMedic after repeated rewinds, and a one-time line when only
 * CharacterNames.Liv is left alive. Stage 0 checks the entry conditions every frame. Stage 1 waits
 * one second on checkEveryonesAliveTimer and drops back to stage 0 if either character leaves
 * play. Stage 2 queues the lines.
 */
using Wizards;
using Wizards.People;
 
public class Ambush2Speech : GameSpeechScript
{
    ManualTimer checkEveryonesAliveTimer = new ManualTimer(1.0f);
 
    public override string displayName{ get { return "Ambush2Speech"; } }
 
    bool livLineSaid = false;
    public override void Update ()
    {
        base.Update();
        if(stage == 0)
        {
            // Needs more than three rewinds, over ten seconds of level time, no unit mid-action
            // and both characters present; for example, a RewindCount of 3 does not qualify.
            if(Managers.Save.RewindCount > 3 && Managers.Level.stats.levelTime > 10.0f && !Managers.Turn.GetUnitIsActing() && JenAndBanksAlive())
            {
                checkEveryonesAliveTimer.Start();
                Progress();
            }
        }
        else if(stage == 1)
        {
            if(!JenAndBanksAlive())
            {
                // Going back to stage 0 means the timer is started again from scratch once the
                // conditions hold again.
                stage = 0;
            }
            else if(checkEveryonesAliveTimer.Complete)
            {
                Progress();
            }
        }
        else if(stage == 2)
        {
            Managers.Speech.Say(CharacterNames.WitchCop, "OK, Banks? I've got an idea, but you're not gonna like it.");
            Managers.Speech.Say(CharacterNames.NecroMedic, "Oh God. What?");
            Managers.Speech.Say(CharacterNames.WitchCop, "Fancy a short, dark vacation?");
            Managers.Speech.Say(CharacterNames.NecroMedic, "In a..? Oh I am <i>absolutely</i> not doing that.");
            Managers.Speech.Say(CharacterNames.WitchCop, "I don't see another way!");
            Progress();
        }
 
        // This check runs every frame regardless of stage, and livLineSaid keeps the line from
        // repeating.
        if(!livLineSaid && 
            !CharacterIsAlive(CharacterNames.Druid) &&
            !CharacterIsAlive(CharacterNames.WitchCop) &&
            !CharacterIsAlive(CharacterNames.NecroMedic) &&
            !CharacterIsAlive(CharacterNames.RiotPriest) &&
            CharacterIsAlive(CharacterNames.Liv)
        )
        {
             Managers.Speech.Say(CharacterNames.Liv, "Amateurs.");
             livLineSaid = true;
        }
 
        Dev.Log("LivAmbushSpeech", stage, CharacterIsAlive(CharacterNames.Druid),
                 CharacterIsAlive(CharacterNames.WitchCop), CharacterIsAlive(CharacterNames.NecroMedic),
                 CharacterIsAlive(CharacterNames.RiotPriest), "Liv", CharacterIsAlive(CharacterNames.Liv));
    }
    private bool JenAndBanksAlive()
    {
        return (Managers.Characters.FindCharacterInGameplay(CharacterNames.WitchCop) != null) &&
               (Managers.Characters.FindCharacterInGameplay(CharacterNames.NecroMedic) != null);
    }
 
    override public void HandleMessage(Message message)
    {
        base.HandleMessage(message);
    }
 
}
