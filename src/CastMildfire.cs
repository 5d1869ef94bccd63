/*
 * Grenade variant that spreads mildfire over a plus shape: the centre plus its four orthogonal
 * neighbours, each kept only if it is walkable ground. Every kept tile gets a mildfire effect. A
 * living person there who can take fire damage gets the Mildfire condition. AI targeting prefers
 * the nearest hostile that is not Inorganic and not already burning, falling back to the first
 * already-burning one.
 */
using UnityEngine;
using Wizards;
using Wizards.People;

[CreateAssetMenu(menuName = "Abilities/CastMildfire")]

public class CastMildfire : PredictedThrowInstantGrenade
{
	public override GridPosition FindBestTargetPosition(GridPosition _fromPosition)
	{
		GridPosition _bestPos = null;
		// Starting at maxDistanceInALevel means a non-burning target at or beyond that distance is
		// never chosen.
		float _bestDist = Dev.maxDistanceInALevel;

		foreach (var _target in user.GetHostileTargetsList(true))
		{
			if (CanTargetPositionFrom(_target.gridPosition, _fromPosition) && !_target.conditions.HasCondition("Inorganic"))
			{
				// Already-burning targets only fill an empty slot; any closer non-burning target
				// found later replaces them.
				if (_target.conditions.HasCondition("Mildfire"))
				{
					if (_bestPos == null)
					{
						_bestPos = _target.gridPosition;
					}
				}
				else
				{
					var dist = GridPosition.Distance(_fromPosition, _target.gridPosition);
					if (dist < _bestDist)
					{
						_bestDist = dist;
						_bestPos = _target.gridPosition;
					}
				}
			}
		}
		Dev.Log("MildfireTarget", "bestPos", _bestPos);
		return _bestPos;
	}

	public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
	{
		// Guards the null that FindBestTargetPosition can return.
		if (_targetPosition == null) return false;
		return Dev.PositionIsOnGround(_targetPosition)
				&& Dev.NoWallsOrDoorsBetween(_fromPosition, _targetPosition);
	}

	public override bool PlanIsValid()
	{
		// The plan stays valid only while its target is still targetable.
		return base.PlanIsValid() && TargetIsTargetable();
	}

	protected override void Explode(GridPosition _targetPosition)
	{
		ForEachTileInBlastRadius(_targetPosition, tile =>
		{
			Managers.Effects.CreateMildfireAtPosition(tile);
			Person target = Dev.LivingPersonAtPosition(tile);
			if (target != null && Dev.CanTakeFireDamage(target))
			{
				target.conditions.AddCondition("Mildfire", 1);
			}
		});

		CreateImpactEffectAt(_targetPosition);
		Managers.Sound.PlaySound(impactSound, SoundType.Gameplay);
	}

	protected override void ForEachTileInBlastRadius(GridPosition _position, System.Action<GridPosition> _action)
	{
		// Tiles are visited in the order +z, -z, +x, -x, then the centre.
		InvokeIfValid(_position + Dev.z, _action);
		InvokeIfValid(_position - Dev.z, _action);
		InvokeIfValid(_position + Dev.x, _action);
		InvokeIfValid(_position - Dev.x, _action);
		InvokeIfValid(_position, _action);
	}

	private static void InvokeIfValid(GridPosition _position, System.Action<GridPosition> _action)
	{
		if (Dev.PositionIsWalkableGround(_position))
		{
			_action(_position);
		}
	}
}
