/*
 * Moves a living person onto the nearest portal that stands on clear ground and then consumes that
 * portal. A position is targetable only when it holds a living person and such a portal exists. A
 * medic moved ten or more ground units triggers an achievement, and the rounded distance is always
 * broadcast for that character.
 */
using UnityEngine;
using Wizards;
using Wizards.People;
using Wizards.TileSprite;

[CreateAssetMenu(menuName = "Abilities/DeathsFloor")]
public class DeathsFloor : UseInteractibleSO
{
	/// <summary>
	/// Uses the runtime type name rather than the base class's value.
	/// </summary>
	public override string AbilityClassName
	{
		get 
		{
			return GetType().Name;
		}
	}

	public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _sourcePosition)
	{
		if (NearestDoor(_targetPosition) == null)
		{
			return false;
		}
		if (Dev.LivingPersonAtPosition(_targetPosition) == null)
		{
			return false;
		}
		return true;
	}

	public override void CommitAbility(GridPosition _position)
	{
		Dev.Log("VanishingContext", "df commit");
		base.CommitAbility(_position);
	}

	protected override void GameplayEffect(GridPosition _position)
	{
		Dev.Log("VanishingContext", "df gameplay");
		base.GameplayEffect(_position);
		Person targetPerson = Dev.LivingPersonAtPosition(_position);
		DeathsDoorObject targetDoor = NearestDoor(_position);
		
		if (targetPerson.classSO.character == CharacterNames.NecroMedic)
		{
			int distance = Mathf.RoundToInt(Dev.GroundDistance(targetPerson.transform.position, targetDoor.transform.position));
			Managers.Message.SendMessage("DeathsFloorDistance", distance.ToString());
			if (distance >= 10)
			{
				Managers.Steam.SetAchievement("ACH_DEATH_FLOOR");
			}
		}
		
		// The person is placed first, then reacts to the move and arrives, and only afterwards is
		// the door consumed.
		targetPerson.transform.position = targetDoor.transform.position;
		targetPerson.ReactToBeingMoved();
		
		targetPerson.OnArrive();

		targetDoor.Consume();
	}

	/// <summary>
	/// Empty so the moved person is not notified as an ability target.
	/// </summary>
	protected override void NotifyTargets(GridPosition _position)
	{
	}

	/// <summary>
	/// Linear scan over every door; the strict comparison keeps the first of equally near doors,
	/// doors not on clear ground are skipped, and null is returned when none qualifies.
	/// </summary>
	DeathsDoorObject NearestDoor(GridPosition _pos)
	{
		DeathsDoorObject target = null;
		//this could be done better with pools
		float distance = Dev.maxDistanceInALevel;
		foreach (DeathsDoorObject door in Managers.Level.levelContainer.GetComponentsInChildren<DeathsDoorObject>())
		{
			float thisDistance = Dev.GroundDistance(_pos, door.gridPosition);
			if (Dev.PositionIsClearGround(door.gridPosition) && thisDistance < distance)
			{
				target = door;
				distance = thisDistance;
			}
		}
		return target;
	}
}
