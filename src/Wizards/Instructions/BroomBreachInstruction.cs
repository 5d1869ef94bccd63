/*
 * Must be done this turn. Completes when InstructionManager's broomBreach message arrives.
 */
using UnityEngine;
using Wizards.Dialog.Speech;
using Wizards.LevelBuilding;
using Wizards.People;

namespace Wizards.Instructions
{
    public class BroomBreachInstruction : Instruction
    {
        protected override string Text
        {
            get { return "Read the description of Broom Breach, and use it this turn"; }
        }

        public override bool MustBeCompletedThisTurn
        {
            get { return true; }
        }

        public override void HandleMessage(Message _message)
        {
            // The base handler runs first, so base-class message handling still sees every
            // message, not only broomBreach.
            base.HandleMessage(_message);
            if (_message == InstructionManager.broomBreach)
            {
                completed = true;
            }
        }
    }
}
