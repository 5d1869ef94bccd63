/*
 * RiotPriest goal latched complete by the first "PanicShotsFired" message, which carries no
 * payload. It subscribes in its constructor and unsubscribes in OnRemoved.
 */
using UnityEngine;
using UnityEngine.UI;
using Wizards;
using Wizards.SaveSystem;
using Wizards.LevelBuilding;

namespace Wizards.LevelBuilding
{


    public class SwapPanicShotGoal : ConfidenceGoal
    {
        public override Wizards.People.CharacterNames character => Wizards.People.CharacterNames.RiotPriest;

        public override string goalName => "Cause an enemy to shoot the person you Swapped with";

        public SwapPanicShotGoal()
        {
            Managers.Message.StartListening("PanicShotsFired", OnPanicShotFired);
        }
        
        public override void OnRemoved()
        {
            Managers.Message.StopListening("PanicShotsFired", OnPanicShotFired);
        }

        public void OnPanicShotFired()
        {
            irreversiblyCompleted = true;
        }
        
        /// <summary>
        /// Returns the same latch the base implementation reads.
        /// </summary>
        public override bool IsObjectiveComplete()
        {
            return irreversiblyCompleted;
        }

    }
}
