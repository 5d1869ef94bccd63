/*
 * Completes the tutorial step once the character looked up as NavySeer has no action points left
 * and no unit is still acting. It then queues the attackedShrublord speech message. The flag is
 * reset to false whenever that character is not in gameplay.
 */
using UnityEngine;
using Wizards.Dialog.Speech;
using Wizards.People;

namespace Wizards.Instructions
{
    public class AttackEnemyInstruction : Instruction
    {
        protected override string Text
        {
            get { return "Attack the Shrublord"; }
        }

        public override bool MustBeCompletedThisTurn
        {
            get { return true; }
        }

        public override void CheckIfCompleted()
        {
            Person seer = Managers.Characters.FindCharacterInGameplay(CharacterNames.NavySeer);
            if (seer != null)
            {
                // Waiting for GetUnitIsActing to be false lets the attack finish playing out
                // first. The !completed test keeps the speech message from repeating while
                // completed stays set.
                if (seer.actionPointsRemaining == 0 && !Managers.Turn.GetUnitIsActing() && !completed)
                {
                    Managers.Speech.HandleMessage(GameSpeechManager.attackedShrublord);
                    completed = true;
                }
            }
            else
            {
                completed = false;
            }

        }
    }
}
