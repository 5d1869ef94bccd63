/*
 * Level-end check that every real team member's current health equals their max health; it is
 * judged only once the level is complete and is false until then.
 */
using UnityEngine;
using System.Linq;
using Wizards.People;
using Wizards.LevelBuilding;

namespace Wizards
{
    public class AllWizardsFullHealthGoal : ConfidenceGoal
    {
        override public People.CharacterNames character
        {
            get
            {
                return People.CharacterNames.NavySeer;
            }
        }

        public override string goalName
        {
            get
            {
                return "Finish with all team members at full health";
            }
        }

        public override bool IsObjectiveComplete()
        {
            if(Managers.Turn.LevelIsComplete())
            {
                // Exact equality is required, so one point below max fails the goal.
                return Lists.RealWizards.All(_wiz => _wiz.currentHealth == _wiz.maxHealth);
            }

            return false;
        }
    }
}
