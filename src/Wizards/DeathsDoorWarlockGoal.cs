/*
 * Completes when the person sent on a PersonDeathsDoored message has the Warlock character,
 * latching the inherited flag that IsObjectiveComplete returns. The handler is subscribed in the
 * constructor and released in OnRemoved.
 */
using UnityEngine;

using Wizards.People;
using Wizards.LevelBuilding;

namespace Wizards
{
    public class DeathsDoorWarlockGoal : ConfidenceGoal
    {
        override public People.CharacterNames character
        {
            get
            {
                return People.CharacterNames.WitchCop;
            }
        }

        public DeathsDoorWarlockGoal() : base()
        {
            Managers.Message.StartListening<Person>("PersonDeathsDoored", OnPersonDoored);
        }

        public override void OnRemoved()
        {
            Managers.Message.StopListening<Person>("PersonDeathsDoored", OnPersonDoored);
        }

        public override string goalName
        {
            get
            {
                return "Knock the Traffic Warlock into a Death's Door";
            }
        }

        public void OnPersonDoored(Person _person)
        {
            // Any other character leaves the goal unchanged; the test is on the person's
            // character, not on who acted.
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
