/*
 * Forms the base for level objectives. On top of Objective it adds visibility and hint flags, a
 * rule for when an objective blocks commit, and counts of wizards, enemy doors and enemies that
 * derived objectives can test. A failed objective blocks commit unless a subclass turns
 * failureBlocksCommit off, and LevelObjectiveList asks each objective for isBlockingCommit.
 */
using System.Linq;
using Wizards.Interactive;
using Wizards.People;

namespace Wizards.LevelBuilding
{
    // Represents a single component of success for the level. To be successful, ALL objectives must be complete.
    public abstract class LevelObjective : Objective
    {
        public virtual bool hidden => false;
        public virtual bool showHintButton => false;
        protected virtual bool failureBlocksCommit => true;
        /// <summary>
        /// True only when failure blocks commit and IsObjectiveFailed reports a failure; subclasses
        /// can override either part.
        /// </summary>
        public virtual bool isBlockingCommit => failureBlocksCommit && IsObjectiveFailed();

        /// <summary>
        /// Subtraction binds before the comparison: 4 wizards at level start with 3 still alive
        /// gives 1 &gt; 0, so true.
        /// </summary>
        protected bool AnyWizardsDead => Managers.Turn.wizardsPresentAtStartOfLevel -
                                                Lists.RealWizards.Where(_wizard => _wizard.Alive()).Count() > 0;

        /// <summary>
        /// The three door counts differ only in their extra filter: this one also needs
        /// CanBeSealed, ActiveEnemyDoorCount also needs the door unsealed, and UnblockedDoorCount
        /// has neither. All three need enemies left to spawn and an unblocked door.
        /// </summary>
        protected int UnsealedDoorCount => Lists.EnemyDoors.Where(_door => _door.CanBeSealed 
                                                                        && _door.AnyEnemiesLeftToSpawn
                                                                        && !_door.IsBlocked()).Count();
        protected int UnblockedDoorCount => Lists.EnemyDoors.Where(_door => _door.AnyEnemiesLeftToSpawn
                                                                        && !_door.IsBlocked()).Count();

        protected int ActiveEnemyDoorCount => Lists.EnemyDoors.Where(_door => !_door.IsSealed
                                                                        && _door.AnyEnemiesLeftToSpawn
                                                                        && !_door.IsBlocked()).Count();
        protected int ConsciousEnemyCount => Lists.Enemies.Where(_enemy => !_enemy.DealtWith()).Count();
        /// <summary>
        /// Same as ConsciousEnemyCount, but turrets are left out of the count.
        /// </summary>
        protected int ConsciousHumanEnemyCount => Lists.Enemies.Where(_enemy => !_enemy.DealtWith() && !(_enemy is Turret)).Count();

        public virtual bool ShouldHighlight()
        {
            return false;
        }
    }
}
