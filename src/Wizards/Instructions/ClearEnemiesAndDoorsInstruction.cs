/*
 * Completes once all enemies are neutralised and no enemy door is left that still needs sealing.
 */
using System.Linq;
using Wizards.Interactive;
using Wizards.People;

namespace Wizards.Instructions
{
    public class ClearEnemiesAndDoorsInstruction : Instruction
    {
        protected override string Text
        {
            get { return "Take out the remaining enemies and seal the doors"; }
        }

        public override void CheckIfCompleted()
        {
            // A door blocks completion only if it can be sealed, still has enemies to spawn and is
            // not blocked. Count() == 0 also holds for an empty door list.
            completed = AllEnemiesNeutralised()
                && Lists.EnemyDoors.Where((_door) =>
                    {
                        return _door.CanBeSealed
                            && _door.AnyEnemiesLeftToSpawn
                            && !_door.IsBlocked();
                    }).Count() == 0;
        }
    }
}
