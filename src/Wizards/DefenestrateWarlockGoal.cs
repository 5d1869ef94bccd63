/*
 * Completes when the person on a PersonDefenestrated message has the Warlock character, latching
 * the inherited flag that IsObjectiveComplete returns. Its Description reuses the shared
 * defenestration instructions, and the handler is subscribed in the constructor and released in
 * OnRemoved.
 */
using UnityEngine;
using Wizards.People;
using Wizards.LevelBuilding;

namespace Wizards
{
    public class DefenestrateWarlockGoal : ConfidenceGoal
    {
        public override People.CharacterNames character
        {
            get
            {
                return People.CharacterNames.WitchCop;
            }
        }

        public override string Description
        {
            get
            {
                return InstructionManager.defenestrateDescription;
            }
        }

        public DefenestrateWarlockGoal() : base()
        {
            Managers.Message.StartListening<Person>("PersonDefenestrated", OnPersonDefenestrated);
        }

        public override void OnRemoved()
        {
            Managers.Message.StopListening<Person>("PersonDefenestrated", OnPersonDefenestrated);
        }

        public override string goalName
        {
            get
            {
                return "Defenestrate Steve Clark, Traffic Warlock";
            }
        }

        public void OnPersonDefenestrated(Person _person)
        {
            // There is no check of who did the defenestrating or on which turn, so any Warlock
            // defenestration counts.
            if(_person.classSO.character == CharacterNames.Warlock)
            {
                irreversiblyCompleted = true;
            }
        }

        public override bool IsObjectiveComplete()
        {
            return irreversiblyCompleted;
        }
    }
}
