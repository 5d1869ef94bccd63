/*
 * Throws a drone to a clear ground tile that has no walls or doors between it and the source.
 * ConfigureDrone instantiates the prefab at the user, passes it to SetObjectsContainer and
 * launches it toward the target; position ranking is delegated to PredictedDroneActions.
 */
using UnityEngine;
using Wizards.People;

[CreateAssetMenu( menuName = "Abilities/Throw Drone" )]
public class ThrowDrone : AbstractThrowDrone
{
	public override bool CanTargetPositionFrom( GridPosition _targetPosition, GridPosition _fromPosition )
	{
		// Valid if within range on plain ground tiles
		if ( IsAvailable() && Dev.PositionIsClearGround( _targetPosition ) && Dev.NoWallsOrDoorsBetween( _fromPosition, _targetPosition ) )
		{
			return true;
		}
		return false;
	}

	protected override void ConfigureDrone( GridPosition _targetPosition )
	{
		// The drone starts at the user's position with no rotation.
		Drone _newDrone = Instantiate( projectilePrefab, user.transform.position, Quaternion.identity ).GetComponent<Drone>();
		Managers.Level.SetObjectsContainer(_newDrone.gameObject);
		_newDrone.Launch(_targetPosition, user);
	}

	protected override int RankFromPosition(GridPosition _position)
	{
		return PredictedDroneActions.RankFromPosition(_position);
	}
}
