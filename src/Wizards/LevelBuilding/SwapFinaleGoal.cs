/*
 * RiotPriest finale goal that latches complete on the first "SwapLivDamage" message. The listener
 * is registered in the constructor and removed in OnRemoved.
 */
using UnityEngine;
using Wizards;
using Wizards.SaveSystem;
using Wizards.LevelBuilding;

namespace Wizards.LevelBuilding
{
    public class SwapFinaleGoal : ConfidenceGoal
    {
        public override Wizards.People.CharacterNames character => Wizards.People.CharacterNames.RiotPriest;
        public override bool isFinaleGoal => true;

        public SwapFinaleGoal()
        {
            Managers.Message.StartListening("SwapLivDamage", OnSwapLivDamage);
        }

        public override void OnRemoved()
        {
            Managers.Message.StopListening("SwapLivDamage", OnSwapLivDamage);
        }

        public override string goalName => "Use Swap to cause damage to Liv";

        public void OnSwapLivDamage()
        {
            // The message has no payload and no condition is checked, so any delivery counts.
            irreversiblyCompleted = true;
        }
    }
}
