/*
 * Holds the level's objectives and saves them under the key "Objective". It rebuilds them by name
 * through LevelObjectiveFactory and supplies defaults when a level loads with none.
 */
using System.Linq;
using Wizards.Interactive;

namespace Wizards.LevelBuilding
{
    public class LevelObjectiveList : ObjectiveList<LevelObjective>
    {
        protected override string saveKey => "Objective";

        protected override void CreateDefaultList()
        {
            Add(new ClearEnemiesObjective());
            // The laptop objective is added only when at least one control terminal is a
            // DoorControlsTerminal.
            if (Lists.ControlTerminals.Where(terminal => terminal is DoorControlsTerminal).Count() > 0)
            {
                Add(new UseAllLaptopsObjective());
            }
        }

        protected override LevelObjective CreateObjectiveFromName(string _name)
        {
            return LevelObjectiveFactory.CreateLevelObjective(_name);
        }

        public bool AnyObjectiveBlocksCommit()
        {
            // True if any single objective blocks commit; false for an empty list.
            return objectives.Any(_objective => _objective.isBlockingCommit);
        }
    }
}
