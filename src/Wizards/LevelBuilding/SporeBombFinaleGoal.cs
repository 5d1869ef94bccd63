/*
 * Druid finale goal, completed when a "SporeBombHit" message carries a target of the boss type
 * tested in OnBrittleBloomHit. The listener is added in the constructor and removed in OnRemoved.
 */
using UnityEngine;
using Wizards;
using Wizards.SaveSystem;
using Wizards.LevelBuilding;

namespace Wizards.LevelBuilding
{
    public class SporeBombFinaleGoal : ConfidenceGoal
    {
        public override People.CharacterNames character => People.CharacterNames.Druid;
        public override bool isFinaleGoal => true;

        public SporeBombFinaleGoal()
        {
            Managers.Message.StartListening<TargetableObject>("SporeBombHit", OnBrittleBloomHit);
        }

        public override void OnRemoved()
        {
            Managers.Message.StopListening<TargetableObject>("SporeBombHit", OnBrittleBloomHit);
        }

        public override string goalName => "Hit Liv with a Spore Bomb";

        public void OnBrittleBloomHit(TargetableObject _target)
        {
            // Hits on any other target are ignored and never clear the latch.
            if (_target is LivKennedyBoss)
            {
                irreversiblyCompleted = true;
            }
        }
    }
}
