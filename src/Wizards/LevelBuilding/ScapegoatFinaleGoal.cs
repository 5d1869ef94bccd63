/*
 * Finale goal for the NecroMedic that latches completion when any "TransferDamage" message targets
 * a LivKennedyBoss. It subscribes in the constructor, unsubscribes in OnRemoved, and has no
 * editable fields or saved progress of its own.
 */
using Wizards.People;

namespace Wizards.LevelBuilding
{
    public class ScapegoatFinaleGoal : ConfidenceGoal
    {
        public override CharacterNames character => CharacterNames.NecroMedic;

        public override bool isFinaleGoal => true;

        public override string goalName => "Hit Liv with Transference";

        public ScapegoatFinaleGoal()
        {
            Managers.Message.StartListening<TransferenceObject.TransferenceData>("TransferDamage", this.OnTransferDamage);
        }

        public override void OnRemoved()
        {
            Managers.Message.StopListening<TransferenceObject.TransferenceData>("TransferDamage", this.OnTransferDamage);
        }

        public void OnTransferDamage(TransferenceObject.TransferenceData _transferenceData)
        {
            // Only the target's type is checked; the damage amount is ignored.
            if (_transferenceData.target is LivKennedyBoss)
            {
                irreversiblyCompleted = true;
            }
        }
    }
}
