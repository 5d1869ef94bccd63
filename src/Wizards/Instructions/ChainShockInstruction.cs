/*
 * Must be done this turn. Completion follows AllEnemiesNeutralised each time CheckIfCompleted
 * runs.
 */
using UnityEngine;
using Wizards.LevelBuilding;
using Wizards.People;

namespace Wizards.Instructions
{
    public class ChainShockInstruction : Instruction
    {
        protected override string Text
        {
            get { return "Read the description for the Jen's Chain Bolt ability, and use it to clear the room"; }
        }

        public override bool MustBeCompletedThisTurn
        {
            get { return true; }
        }

        public override void CheckIfCompleted()
        {
            // Assigned rather than latched, so completed can turn false again if a later check
            // fails.
            completed = AllEnemiesNeutralised();
        }

    }
}
