/*
 * Throws a grenade whose damage equals the highest maxHealth among dead people on the target tile.
 * Targeting additionally requires such a corpse with maxHealth above zero, and both targeting and
 * configuration use HighestHealthOfCorpseAt.
 */
using UnityEngine;
using Wizards.Interactive;
using Wizards.People;

[CreateAssetMenu(menuName = "Abilities/CorpseGrenade")]
public class ThrowCorpseGrenade : ThrowInstantGrenade
{
	public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
	{
		return base.CanTargetPositionFrom(_targetPosition, _fromPosition)
			&& HighestHealthOfCorpseAt(_targetPosition) > 0;
	}

	protected override void ConfigureGrenade(Grenade _newGrenade, GridPosition _targetPosition)
	{
		int _maxHealthOfCorpsesInRange = HighestHealthOfCorpseAt(_targetPosition);
		_newGrenade.Configure(_maxHealthOfCorpsesInRange, knockback, description, instantDetonation, explosionRange, user, proximityTriggered, conditionToApply);
	}

	private int HighestHealthOfCorpseAt(GridPosition _position)
	{
		// Stays 0 when there are no corpses. For example, corpses with max health 4 and 7 give 7.
		int _highestHealth = 0;
		foreach (Person _person in Lists.People)
		{
			if (!_person.Alive() && _person.gridPosition == _position && _person.maxHealth > _highestHealth)
			{
				_highestHealth = _person.maxHealth;
			}
		}

		return _highestHealth;
	}
}
