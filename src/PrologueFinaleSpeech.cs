/*
 * Runs the prologue finale as stages driven by messages, with the int fields naming stage numbers
 * 0 to 6. HandleMessage steps through Liv's arrival, which spawns a Person at the abductor marker,
 * then her being snared, her being taken, the blink-out request and the blink-out. Update handles
 * the timed step after blink-out and completes the level. Reaction lines for the hostage or Liv
 * dying, and for a wizard shooting Liv, play at any stage. The lines chosen depend on flags read
 * from the current LivDilemmaInstruction.
 */
using System.Linq;
using System;
using UnityEngine;
using TMPro;
using Wizards.Dialog.Speech;
using Wizards.Animation;
using Wizards.People;
using Wizards.Instructions;

public class PrologueFinaleSpeech : GameSpeechScript
{
    /// <summary>
    /// Constructed with 1.5 and started by blinkOutMessage; Update leaves tilBlinkoutDone only once
    /// this timer reports Complete.
    /// </summary>
    ManualTimer delayTimer = new ManualTimer(1.5f);
    /// <summary>
    /// Stage numbers compared against the inherited stage field. tilLivArrives, declared below, is
    /// 0, and the run ends at tilPostBlinkoutMessageDone, which is 6.
    /// </summary>
    int tilLivSnared = 1;
    int tilLivTaken = 2;
    int tilBlinkoutReady = 3;
    int tilBlinkoutDone = 4;
    int sayPostBlinkoutMessage = 5;
    int tilPostBlinkoutMessageDone = 6;

    /// <summary>
    /// Set after the first zanShotLivMessage reaction, so Liv complains only once.
    /// </summary>
    bool livReactedToDamage = false;
    int tilLivArrives = 0;

    // for cutscenes!
    public override bool skipEndScreen
     {
         get{
             return true;
         }
     }
    public override string displayName
    {
        get
        {
            return "PrologueFinaleSpeech";
        }
    }

    public override void Update()
    {
        base.Update();

        // The pause is held from the start until livSnaredMessage at tilLivSnared clears it.
        if(stage == 0 && !Managers.Instructions.PauseInstructions)
        {
            Managers.Instructions.PauseInstructions = true;
        }

        // The step out of tilBlinkoutDone happens here rather than in HandleMessage, after the
        // delay started by blinkOutMessage has run out.
        if(stage == tilBlinkoutDone)
        {
            Dev.Log("PrologueFinish", "timer remaining", delayTimer.TimeRemaining());
            if(delayTimer.Complete)
            {
                Dev.Log("PrologueFinish", "timer complete");
                Progress();
            }            
        }
        else if (stage == sayPostBlinkoutMessage)
        {
            // sayPostBlinkoutMessage lasts one frame: the level is completed and the stage moves
            // on to tilPostBlinkoutMessageDone in the same update.
            Managers.Turn.CompleteLevel(false);
            Progress();
        }
        
    }

    /// <summary>
    /// These three helpers read flags from the current instruction when it is a
    /// LivDilemmaInstruction, and return false for any other instruction or for none.
    /// </summary>
    bool SeenItBothWays()
    {
        LivDilemmaInstruction i = Managers.Instructions.CurrentInstruction as LivDilemmaInstruction;
        return i != null && i.bothComplete;
    }
    bool SeenLivDie()
    {
        LivDilemmaInstruction i = Managers.Instructions.CurrentInstruction as LivDilemmaInstruction;
        return i != null && i.packageSaveComplete;
    }

    bool SeenHostageDie()
    {
        LivDilemmaInstruction i = Managers.Instructions.CurrentInstruction as LivDilemmaInstruction;
        return i != null && i.livSaveComplete;
    }


    /// <summary>
    /// HostageIsAlive and LivIsAlive treat a character missing from gameplay the same as a dead
    /// one.
    /// </summary>
    bool HostageIsAlive()
    {
        Person hostage = Managers.Characters.FindCharacterInGameplay(CharacterNames.Hostage);
        if(hostage != null && hostage.Alive())
        {
            return true;
        }
        return false;
    }


    bool LivIsAlive()
    {
        Person liv = Managers.Characters.FindCharacterInGameplay(CharacterNames.Liv);
        if(liv != null && liv.Alive())
        {
            return true;
        }
        return false;
    }

    


    public override void HandleMessage(Message message)
    {
        base.HandleMessage(message);
        // The reactions for death, damage and livTaken run ahead of the stage checks below, so for
        // the same message their lines are queued before any stage-specific lines.
        if(message == GameSpeechManager.hostageDeadMessage)
        {
            Dev.Log("HostageDead", "Message recieved");
            
             // A hostage death with a Wizard as the last to act gets the wry lines. Any other
             // cause gets "NO!", plus a follow-up if Liv is alive and another if the package-save
             // path has been seen.
             if(Managers.Turn.lastPersonToAct is Wizard)
            {
                 Managers.Speech.Say(CharacterNames.NavySeer, "Well, they weren't expecting that.");
                Managers.Speech.Say(CharacterNames.NavySeer, "But I'm not sure it helped.");
                Managers.Steam.SetAchievement("ACH_SHOOT_HOSTAGE");
            }
            else
            {
                
            
                Managers.Speech.Say(CharacterNames.NavySeer, "NO!");

                if(LivIsAlive())
                {
                    Managers.Speech.Say(CharacterNames.Liv, "Ugh, can't see shit. Tell me you saved the asset.");
                    Managers.Speech.Say(CharacterNames.NavySeer, "Er...");
                }
                if(SeenLivDie())
                {
                    Managers.Speech.Say(CharacterNames.NavySeer, "Shit, I can't save them both.");
                }

            }
            
           
            
        }

        // Only a Wizard killing Liv gets lines here; other causes of her death get none.
        if(message == GameSpeechManager.livDeadMessage && Managers.Turn.lastPersonToAct is Wizard)
        {
            Managers.Speech.Say(CharacterNames.NavySeer, "Well, that confused 'em.");
            Managers.Speech.Say(CharacterNames.NavySeer, "But I'm not sure it helped.");
        }

        if(message == GameSpeechManager.zanShotLivMessage && !livReactedToDamage)
        {
            Managers.Speech.Say(CharacterNames.Liv, "What the hell, Zan?!");
            Managers.Speech.Say(CharacterNames.NavySeer, "Sorry, just trying stuff!");
            livReactedToDamage = true;
        }
        
        

        // If the Liv-save path has been seen and the hostage is still alive, the "only call" lines
        // play, with a shorter opener when the package-save path has also been seen. Otherwise
        // NavySeer asks where Liv was taken.
        if(message == GameSpeechManager.livTakenMessage)
        {
            if(SeenHostageDie() && HostageIsAlive())
            {
                if(!SeenLivDie())
                {
                    Managers.Speech.Say(CharacterNames.NavySeer, "Shit. I can't save them both.");
                }
                else
                {
                    Managers.Speech.Say(CharacterNames.NavySeer, "Shit.");
                }
                Managers.Speech.Say(CharacterNames.NavySeer, "I think this is the only call.");
            }
            else
            {
                 Managers.Speech.Say(CharacterNames.NavySeer, "Dammit, where did that thing take her?");
            }
            
        }

        if(stage == tilLivArrives)
        {
           
            if(message == GameSpeechManager.livArriveMessage)
            {
                // FirstOrDefault takes the first "Abductor Placeholder" marker. If there is none,
                // the stage stays at tilLivArrives and a later arrival message can try again.
                ScriptingMarker its = Lists.Markers.FirstOrDefault(_marker => _marker.type == "Abductor Placeholder");
                if(its != null)
                {
                    
                    // p is used without a null check, so the spawned object must carry a Person.
                    // The marker is destroyed afterwards, so it cannot spawn a second time.
                    Person p = its.SpawnSomething().GetComponent<Person>();
                    
                    Managers.Effects.CreateTeleportInEffect(p.gridPosition);
                    p.myAnimator.SetTrigger("teleportIn");
                    p.EnterGameplayMidTurn();

                    GameObject.Destroy(its.gameObject);
                    Progress();
                }
            }
        }
        else if (stage == tilLivSnared)
        {
            if(message == GameSpeechManager.livSnaredMessage)
            {
                Managers.Speech.Say(CharacterNames.Liv, "What the hell..?");
                Managers.Instructions.PauseInstructions = false;
                Progress();
            }
        }
        else if (stage == tilLivTaken)
        {
            // gameplayHasBegun is set on any message received during tilLivTaken, not only on
            // livTakenMessage.
            gameplayHasBegun = true;
            if(message == GameSpeechManager.livTakenMessage)
            {
                Progress();
            }
        }
        else if (stage == tilBlinkoutReady)
        {
            if(message == GameSpeechManager.readyToBlinkOutMessage)
            {
                
                Managers.Speech.Say(CharacterNames.NavySeer, "Vesker to WIZ-TAC, requesting <i>immediate</i> blink-out!");
                Managers.Speech.Say(CharacterNames.NavySeer, "I have the asset, but something got Kennedy!");
                
                Progress();
            }
        }
        else if (stage == tilBlinkoutDone)
        {
            if(message == GameSpeechManager.blinkOutMessage)
            {
                Dev.Log("PrologueFinish", "blinkout message, starting timer");
                // Start is called only on the first blinkOutMessage; later repeats skip the call.
                if(delayTimer.started == false)
                {
                    delayTimer.Start();
                }
                
            }
        }
        else if (stage == tilPostBlinkoutMessageDone)
        {
            Dev.Log("PrologueFinish", "tilPostBlinkoutMessageDone");
            // The next speechProgressedMessage completes the level and advances past the last
            // named stage, where no branch here acts.
            if(message == GameSpeechManager.speechProgressedMessage)
            {
                Dev.Log("PrologueFinish", "tilPostBlinkoutMessageDone progressed");
                Managers.Turn.CompleteLevel(false);
                Progress();
            }
        }
    }
}
