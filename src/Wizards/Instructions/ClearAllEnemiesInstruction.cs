/*
 * Must be done this turn. completed mirrors AllEnemiesNeutralised on each check, so it can also go
 * back to false.
 */
using UnityEngine;
using Wizards.People;

namespace Wizards.Instructions
{
    public class ClearAllEnemiesInstruction : Instruction
    {
        protected override string Text
        {
            get { return "Knock out all enemies"; }
        }

        public override bool MustBeCompletedThisTurn
        {
            get { return true; }
        }

        public override void CheckIfCompleted()
        {
            completed = AllEnemiesNeutralised();
        }
    }
}
