/*
 * NavySeer variant of BeforeTurnGoal that completes, and latches, once every enemy is neutralised
 * before the goal has expired.
 */
using Wizards.People;
using UnityEngine;
using Wizards.SaveSystem;
using Wizards.LevelBuilding;

namespace Wizards.LevelBuilding
{
    
    public class ZanClearEnemiesByTurnGoal : BeforeTurnGoal
    {
        public override Wizards.People.CharacterNames character => Wizards.People.CharacterNames.NavySeer;

        /// <summary>
        /// Shows the last allowed turn: beforeTurnNumber 5 reads "end of turn 4".
        /// </summary>
        public override string goalName => string.Format("Deal with all enemies by the end of turn {0}", beforeTurnNumber - 1);
        
        
        public override bool IsObjectiveComplete()
        {
            if (irreversiblyCompleted)
            {
                return true;
            }
            // Checked on each call until it first succeeds. CheckCompletedEarly runs only on that
            // first successful call, because later calls return at the latch test.
            irreversiblyCompleted = Lists.AllEnemiesNeutralised() && !Expired;
            if (irreversiblyCompleted)
            {
                CheckCompletedEarly();
            }
            return irreversiblyCompleted;
        }
    }

}
