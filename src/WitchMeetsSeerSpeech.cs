/*
 * Scripts a meeting scene as six stages. First it waits one second, then queues the conversation,
 * then waits until one enemy remains. Next the seer commits a SeerShot at a living, non-moving
 * enemy. After that it waits 1.5 seconds once no enemies remain and turns the two characters to
 * face each other. Last, it queues the closing lines. Both delays use ManualTimers owned by the
 * script.
 */
using System.Linq;
using Wizards.Interactive;
using Wizards.People;

public class WitchMeetsSeerSpeech : GameSpeechScript
{
    ManualTimer progressDelay = new ManualTimer(1.5f);
    ManualTimer initialDelay = new ManualTimer(1);


    public override string displayName { get { return "WitchMeetsSeerSpeech";  } }

    public override void Update()
    {
        base.Update();
        Dev.Log("WitchScript", "update, stage is", stage);
        // Each else-if compares the stage with the next value of i, so the order of the blocks
        // gives the stage numbers. A failed comparison still increments i, so the first block is
        // 0, the second is 1 and so on.
        int i = 0;
        if (stage == i++)
        {
            Dev.Log("SpeechStage", "stage", stage, "passed");
            // The timer is started once, on the first frame of this stage.
            if (!initialDelay.started)
            {
                Dev.Log("SpeechStage", "timer not started, starting");
                initialDelay.Start();
            }
            if (initialDelay.Complete)
            {
                Dev.Log("SpeechStage", "timer complete");
                Progress();
            }
        }
        else if (stage == i++)
        {
            Dev.Log("SpeechStage", "stage", stage, "passed");
            Dev.Log("WitchScript", "stage 0");
            Managers.Speech.Say(CharacterNames.WitchCop, "Zan?! I was just talking about you!");
            Managers.Speech.Say(CharacterNames.NavySeer, "Jen!? What are you doing here?");

            Managers.Speech.Say(CharacterNames.WitchCop, "Solving a murder. How about you?");
            Managers.Speech.Say(CharacterNames.NavySeer, "Being arrested for... remind me?");
            Managers.Speech.Say(CharacterNames.TalkingCop, "It's a list, at this point.");
            Managers.Speech.Say(CharacterNames.NavySeer, "They think I'm part of the team raiding this station.");
            Managers.Speech.Say(CharacterNames.WitchCop, "I served with Zan, guys, I'll vouch for him.");
            Managers.Speech.Say(CharacterNames.TalkingCop, "No-one cares.");
            Managers.Speech.Say(CharacterNames.NavySeer, "You remember what it means if I give the signal, right?");
            Managers.Speech.Say(CharacterNames.WitchCop, "One second on the clock. I remember.");
            Managers.Speech.Say(CharacterNames.TalkingCop, "That's enough! On your knees!");
            Managers.Speech.Say(CharacterNames.NavySeer, "Now!");
            Progress();

        }
        else if (stage == i++)
        {
            Dev.Log("SpeechStage", "stage", stage, "passed");
            // Stays here until exactly one enemy is counted.
            if (EnemyCount() == 1)
                Progress();
        }
        else if (stage == i++)
        {
            // FirstOrDefault picks the first enemy in list order that is alive and not moving, and
            // the seer's shot is committed at its grid position.
            Managers.Characters.FindCharacterInGameplay(CharacterNames.NavySeer).GetAbilityOfType<SeerShot>().CommitAbility(Lists.Enemies.FirstOrDefault((Enemy enemy) => { return enemy.Alive() && !enemy.IsMoving; }).gridPosition);
            Progress();
        }
        else if (stage == i++)
        {
            // The delay starts once the count reaches zero, and the count is checked again when
            // the delay completes, so facing happens only with no enemies left.
            if ((!progressDelay.started) && (EnemyCount() == 0))
                progressDelay.Start();

            if (progressDelay.Complete && (EnemyCount() == 0))
            {
                // Each character turns at once toward the other's grid position.
                Managers.Characters.FindCharacterInGameplay(CharacterNames.NavySeer).InstantFacePosition(Managers.Characters.FindCharacterInGameplay(CharacterNames.WitchCop).gridPosition);
                Managers.Characters.FindCharacterInGameplay(CharacterNames.WitchCop).InstantFacePosition(Managers.Characters.FindCharacterInGameplay(CharacterNames.NavySeer).gridPosition);
                Progress();
            }
        }
        else if (stage == i++)
        {
            Managers.Speech.Say(CharacterNames.NavySeer, "Whew, thanks.");
            Managers.Speech.Say(CharacterNames.NavySeer, "Sorry it came to that.");
            Managers.Speech.Say(CharacterNames.WitchCop, "One of those guys kinda had it coming.");
            Managers.Speech.Say(CharacterNames.NavySeer, "And the others?");
            Managers.Speech.Say(CharacterNames.WitchCop, "Didn't know em, but they'll be fine. I cast Slowfall Wards on the windows.");

            Progress();
        }
    }

    /// <summary>
    /// Adds nothing to the base handling; this script's stages advance only from Update.
    /// </summary>
    public override void HandleMessage(Message message)
    {
        base.HandleMessage(message);
    }
}
