/*
 * Base for drone-throwing abilities. Start faces the target and plays sound and animation, and the
 * effect hands the drone setup to the subclass's ConfigureDrone. Subclasses also supply
 * RankFromPosition, which FindBestTargetPosition uses to score every valid level position it can
 * target. RankSourcePosition scores a source tile by the rank of the best target reachable from
 * it.
 */
using System;
using Wizards.People;
using Wizards.Interactive;

public abstract class AbstractThrowDrone : AbilitySO
{
	protected override void StartAction(GridPosition _position)
	{
		base.StartAction(_position);
		PlayImmediateSound();
		user.InstantFacePosition(_position);
		TriggerAnimation();
	}

	public override void PreloadPrefabs()
	{
		base.PreloadPrefabs();
	}

	protected override void GameplayEffect(GridPosition _position)
	{
		PlayUseSound();
		ConfigureDrone(_position);
		// Only enemy users broadcast EnemyFired, with themselves as the payload.
		if (user.allegiance == Allegiance.Enemies)
		{
			Managers.Message.SendMessage("EnemyFired", user);
		}
	}

	protected abstract void ConfigureDrone(GridPosition _targetPosition);

	public override int RankSourcePosition(GridPosition _position)
	{
		GridPosition bestTarget = FindBestTargetPosition(_position);
		if (bestTarget != null)
		{
			return RankFromPosition(bestTarget);
		}
		else
		{
			// A source from which nothing can be targeted ranks 0.
			return 0;
		}
	}

	protected abstract int RankFromPosition(GridPosition _position);

	public override GridPosition FindBestTargetPosition(GridPosition _fromPosition)
	{
		GridPosition _bestPos = null;
		int _bestRank = 0;
		float _bestDist = float.MaxValue;

		Action<GridPosition> _tryTile = _targetPos =>
		{
			if (CanTargetPositionFrom(_targetPos, _fromPosition))
			{
				var posRank = RankFromPosition(_targetPos);
				var posDist = GridPosition.Distance(_targetPos, _fromPosition);
				// _bestRank starts at 0 and ties must also be above 0, so tiles ranked 0 or less
				// never win and the result stays null. Example: a rank-2 tile at distance 4 is
				// replaced by a rank-2 tile at distance 3.
				if (
					//compare this position to the best so far.
					posRank > _bestRank //this one has a better rank, so it's better
					|| (posRank == _bestRank && posRank > 0 && posDist < _bestDist) //it has the same rank but is closer.
					)
				{
					_bestPos = _targetPos;
					_bestRank = posRank;
					_bestDist = posDist;
				}
			}
		};

		Managers.Level.ForEachValidPosition(_tryTile);
		return _bestPos;
	}
}
