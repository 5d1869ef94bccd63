using System.Collections.Generic;
using Wizards.People;

/// <summary>
/// What the enemies' planned actions already do to each person: the damage assigned to them and
/// the abilities targeting them. Cleared whenever the enemies plan anew.
/// </summary>
public class DamagePlanner
{
	private Dictionary<Person, int> plannedDamage = new Dictionary<Person, int>();
	private Dictionary<Person, List<AbilitySO>> plannedAttackers = new Dictionary<Person, List<AbilitySO>>();

	public void ClearPlans()
	{
		plannedDamage.Clear();
		plannedAttackers.Clear();
	}

	public void AssignDamageToPerson(Person _person, int _damage)
	{
		plannedDamage.TryGetValue(_person, out int damage);
		plannedDamage[_person] = damage + _damage;
	}

	public void AssignPersonTargeted(Person _person, AbilitySO _ability)
	{
		if (!plannedAttackers.ContainsKey(_person))
		{
			plannedAttackers.Add(_person, new List<AbilitySO>());
		}
		if (!plannedAttackers[_person].Contains(_ability))
		{
			plannedAttackers[_person].Add(_ability);
		}
	}
}
