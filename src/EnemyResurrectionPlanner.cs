using System.Collections.Generic;
using Wizards.People;

/// <summary>
/// The fallen people a medic already plans to raise, so other medics planning in the same round
/// choose someone else. Cleared whenever the enemies plan anew.
/// </summary>
public class EnemyResurrectionPlanner
{
	private HashSet<Person> claimedPeople = new HashSet<Person>();

	public void ClearPlans()
	{
		claimedPeople.Clear();
	}

	public void AssignResurrectionToPerson(Person _person)
	{
		claimedPeople.Add(_person);
	}

	public bool ResurrectionAssignedToPerson(Person _person)
	{
		return claimedPeople.Contains(_person);
	}
}
