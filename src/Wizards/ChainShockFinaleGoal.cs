/*
 * Finale goal for the WitchCop that completes when a ChainShockHit message names the
 * LivKennedyBoss as its target. The handler is subscribed in the constructor and released in
 * OnRemoved, and isFinaleGoal is always true.
 */
using UnityEngine;

using Wizards.People;
using Wizards.SaveSystem;
using Wizards.LevelBuilding;

namespace Wizards
{
    public class ChainShockFinaleGoal : ConfidenceGoal
    {
        public override People.CharacterNames character
        {
            get
            {
                return People.CharacterNames.WitchCop;
            }
        }

        public override bool isFinaleGoal
        {
            get
            {
                return true;
            }
        }

        public override string goalName
        {
            get
            {
                return "Hit Liv with Chain Bolt";
            }
        }

        public ChainShockFinaleGoal() : base()
        {
            Managers.Message.StartListening<TargetableObject>("ChainShockHit", OnTransferDamage);
        }

        public override void OnRemoved()
        {
            Managers.Message.StopListening<TargetableObject>("ChainShockHit", OnTransferDamage);
        }

        public void OnTransferDamage(TargetableObject _target)
        {
            // Any other target, including other enemies, leaves the goal unchanged.
            if(_target is LivKennedyBoss)
            {
                irreversiblyCompleted = true;
            }
        }
    }
}
