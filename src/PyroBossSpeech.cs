/*
 * Has no dialogue: when bossKilled arrives, every EnemyDoor in Lists.EnemyDoors is unlocked.
 * Update adds nothing beyond the base class.
 */
using UnityEngine;
using TMPro;
using Wizards.Dialog.Speech;
using Wizards.Animation;
using Wizards.People;
using Wizards.Interactive;

public class PyroBossSpeech : GameSpeechScript
{
     ManualTimer progressDelay = new ManualTimer(3);
     ManualTimer initialDelay = new ManualTimer(1);

    public override string displayName
    {
        get
        {
            return "PyroBossSpeech";
        }
    }

    public override void Update()
    {
        base.Update();
    }

    public override void HandleMessage(Message message)
    {
        base.HandleMessage(message);

        // There is no stage check, so a repeated bossKilled message just sets locked to false
        // again.
        if(message == GameSpeechManager.bossKilled)
        {
            foreach (EnemyDoor item in Lists.EnemyDoors)
            {
                item.locked = false;
            }
        }
        Dev.Log("LockedDoors", "Doors unlocked");
    }
        
    }
