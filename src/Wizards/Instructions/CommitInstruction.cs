/*
 * Final prompt to end the turn, with a description warning that rewinding is impossible
 * afterwards. Completes when InstructionManager's commitTurnMessage arrives.
 */
using Wizards.Dialog.Speech;
using Wizards.People;

namespace Wizards.Instructions
{
    public class CommitInstruction : Instruction
    {
        protected override string Text
        {
            get { return "Perfect! <color=orange>End Turn</color> to commit everything you've done and proceed"; }
        }

        public override string Description
        {
            get { return "Double-click the End Turn button in the bottom right. You can't rewind after doing this."; }
        }

        public override void HandleMessage(Message _message)
        {
            // base.HandleMessage is not called here, so only this one message affects this step.
            if (_message == InstructionManager.commitTurnMessage)
            {
                completed = true;
            }
        }
    }
}
