 
/*
 * Ends the finale level through a chain of stages. Stage 0 (tilLivDead, left at its default of 0)
 * waits for GameSpeechManager.livDeadMessage and starts a delayed fade. Stage 1 holds the turn
 * system until the fade finishes. Stage 2 queues a radio line. Stage 3 waits for
 * speechProgressedMessage, then completes the level, scores the confidence goals and saves.
 */
using Wizards.People;
using Wizards.Dialog.Speech;
 
public class FinaleRooftopSpeech : GameSpeechScript
{
    int fadeOutLivDead = 1;
    int sayPostFadeMessage = 2;
    int tilLivDead;
    int tilPostFadeMessage = 3;

    public override bool skipEndScreen{ get { return true; } }

   
    public override string displayName{ get { return "FinaleRooftopSpeech"; } }
 
    public override void Update ()
    {
        base.Update();
        if(stage == fadeOutLivDead)
        {
            // Signalled every frame so that no unit acts while the screen fades.
            Managers.Turn.UnitIsActingSignal();
            if(Managers.Fade.FadedOut())
            {
                Progress();
            }
        }
        else if(stage == sayPostFadeMessage)
        {
			Managers.Speech.Say(CharacterNames.TalkingCop, "Command, Kennedy is down. Repeat: Kennedy is down. Requesting immediate evac.");
            Progress();
        }
    }
 
    override public void HandleMessage(Message message)
    {
        base.HandleMessage(message);
        if(stage == tilLivDead)
        {
            if(message == GameSpeechManager.livDeadMessage)
            {
                Managers.Fade.FadeOutDelayed(4, 2.0f);
                Progress();
            }
        }
        else if(stage == tilPostFadeMessage)
        {
            if(message == GameSpeechManager.speechProgressedMessage)
            {
                Managers.Turn.CompleteLevel(false);
                foreach(var goal in Managers.Level.confidenceGoals)
                {
                    Managers.ConfidencePoints.ProcessGoal(goal);
                }
                // Progress is saved after the goals are processed, so the saved data includes
                // them.
                Managers.Save.SaveProgressData();
                Progress();
            }
        }
    }
}
