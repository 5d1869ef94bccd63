/*
 * Deadline goal that completes once all enemies are neutralised before the turn deadline expires.
 * It latches the inherited completion flag and records whether the finish was early.
 */
using UnityEngine;
using System;

using Wizards.People;

namespace Wizards
{
    public class ClearEnemiesByTurnGoal : BeforeTurnGoal
    {
        override public People.CharacterNames character
        {
            get
            {
                return People.CharacterNames.WitchCop;
            }
        }

        public override string goalName
        {
            get
            {
                return String.Format("Deal with all enemies by the end of turn {0}", beforeTurnNumber - 1);
            }
        }

        public override bool IsObjectiveComplete()
        {
            if(irreversiblyCompleted)
            {
                return true;
            }

            // This is checked on each call until it succeeds; once it is true the early return
            // above skips it, so a later expiry cannot undo it.
            irreversiblyCompleted = Lists.AllEnemiesNeutralised() && !Expired;

            if(irreversiblyCompleted)
            {
                CheckCompletedEarly();
            }

            return irreversiblyCompleted;
        }
    }
}
