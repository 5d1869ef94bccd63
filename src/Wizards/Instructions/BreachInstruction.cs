/*
 * Must be done this turn. The prompt names the key bound to IssueOrder, starting the step
 * auto-selects an ability for NavySeer, and the breach message from InstructionManager completes
 * it.
 */
using UnityEngine;
using Wizards.Dialog.Speech;
using Wizards.People;

namespace Wizards.Instructions
{
    public class BreachInstruction : Instruction
    {
        protected override string Text
        {
            get { return $"{Managers.Input.GetBinding("IssueOrder")} in front of the door to breach it."; }
        }

        public override bool MustBeCompletedThisTurn
        {
            get { return true; }
        }

        public override void OnStart()
        {
            base.OnStart();
            // Requires NavySeer to be in gameplay when the step starts, since the result is used
            // without a null check.
            Managers.Characters.FindCharacterInGameplay(CharacterNames.NavySeer).AutoSelectAbility();
        }

        public override void HandleMessage(Message _message)
        {
            if (_message == InstructionManager.breachMessage)
            {
                completed = true;
            }
        }
    }
}
