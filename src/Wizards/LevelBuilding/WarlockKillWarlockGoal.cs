/*
 * WitchCop goal, latched complete the first time a "GhostCarHit" message names a person of the
 * Warlock class. The subscription starts in the constructor and ends in OnRemoved.
 */
using UnityEngine;
using UnityEngine.UI;
using Wizards;
using Wizards.SaveSystem;
using Wizards.LevelBuilding;
using Wizards.People;

namespace Wizards.LevelBuilding
{
    public class WarlockKillWarlockGoal : ConfidenceGoal
    {
        public override People.CharacterNames character => Wizards.People.CharacterNames.WitchCop;

        public WarlockKillWarlockGoal()
        {
            Managers.Message.StartListening<Person>("GhostCarHit", OnGhostCarHit);
        }

        public override void OnRemoved()
        {
            Managers.Message.StopListening<Person>("GhostCarHit", OnGhostCarHit);
        }

        public override string goalName => "Make a Steve hit another Steve with ghost traffic";

        public void OnGhostCarHit(Person _person)
        {
            // Only the hit person's class is tested, since the message carries nothing else.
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
