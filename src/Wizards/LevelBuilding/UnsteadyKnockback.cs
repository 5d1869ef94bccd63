/*
 * Read-only payload pairing a pushed person with the extra knockback applied, consumed by
 * UnsteadyKnockbackGoal.
 */
using Wizards.People;

namespace Wizards.LevelBuilding
{
	public class UnsteadyKnockback
	{
		public readonly Person victim;
		public readonly int knockbackAdded;

		public UnsteadyKnockback(Person _victim, int _knockbackAdded)
		{
			victim = _victim;
			knockbackAdded = _knockbackAdded;
		}
	}
}
