/*
 * Completes when a defenestration immediately follows the WitchCop using Broom Breach. On each
 * PersonDefenestrated message it checks the turn manager's ability history instead of the
 * defenestrated person.
 */
using Wizards.People;
using Wizards.LevelBuilding;

namespace Wizards
{
    public class BroomDefenestrationGoal : ConfidenceGoal
    {
        public override People.CharacterNames character
        {
            get
            {
                return People.CharacterNames.WitchCop;
            }
        }

        public override string goalName
        {
            get
            {
                return "Defenestrate an enemy immediately after using Broom Breach";
            }
        }

        public BroomDefenestrationGoal() : base()
        {
            Managers.Message.StartListening<Person>("PersonDefenestrated", OnPersonDefenestrated);
        }

        public override void OnRemoved()
        {
            Managers.Message.StopListening<Person>("PersonDefenestrated", OnPersonDefenestrated);
        }

        public void OnPersonDefenestrated(Person _person)
        {
            TurnManager.AbilityUsage lastUsage = Managers.Turn.GetLastUsedAbility(0);
            // Both the usage at index 0 and the one at index 1 must have a non-null owner whose
            // character is WitchCop, and the one at index 1 must carry the ability name Broom. Any
            // other pair leaves the goal unchanged.
            if(lastUsage != null && lastUsage.owner != null && lastUsage.owner.classSO.character == CharacterNames.WitchCop)
            {
                TurnManager.AbilityUsage secondLastUsage = Managers.Turn.GetLastUsedAbility(1);
                if(secondLastUsage != null && secondLastUsage.owner != null && secondLastUsage.owner.classSO.character == CharacterNames.WitchCop
                    && secondLastUsage.abilityName == "Broom")
                {
                    irreversiblyCompleted = true;
                }
            }
        }
    }
}
