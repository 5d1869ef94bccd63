/*
 * Level objective with a fixed name that reports itself complete on every check and returns false
 * from LevelEditorUI.
 */
using Wizards.LevelBuilding;

namespace Wizards.Instructions
{
    public class DeathsDoorBanksObjective : LevelObjective
    {
        public override string Name => "Find a way to ensure Banks will survive";

        public override bool IsObjectiveComplete()
        {
            return true;
        }

        public override bool LevelEditorUI() { return false; }

    }
}
