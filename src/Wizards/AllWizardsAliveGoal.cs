/*
 * Level-end check that every real team member is still alive; it reports complete only once the
 * turn manager says the level is finished, and false before that.
 */
using UnityEngine;
using System.Linq;
using Wizards.People;
using Wizards.LevelBuilding;

namespace Wizards
{
    public class AllWizardsAliveGoal : ConfidenceGoal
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
                return "Finish with all team members conscious";
            }
        }

        public override bool IsObjectiveComplete()
        {
            if(Managers.Turn.LevelIsComplete())
            {
                // All returns true for an empty RealWizards list.
                return Lists.RealWizards.All(_wiz => _wiz.Alive());
            }

            return false;
        }
    }
}
