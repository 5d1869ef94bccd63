/*
 * Lets a person take cover beside adjacent cover or an interior window and face the direction that
 * protects best. FindCoverDirections fills the shared coverDirections list for one position, and
 * CanTargetPositionFrom, IsAvailable, RankSourcePosition and FaceCoverAt read that list
 * immediately after filling it. RankTargetPosition scores one direction by how many hostiles it
 * hides the user from; when no hostile is visible it falls back to counting protected paths to
 * doors. StartAction picks the highest-scoring direction. The static helpers find tiles from which
 * the user counts as in cover and place sprites along the border of that region for highlighting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Wizards;
using Wizards.Interactive;
using Wizards.People;

[CreateAssetMenu(menuName = "Abilities/Take Cover")]
public class TakeCover : AbilitySO
{
	/// <summary>
	/// A reused buffer that each FindCoverDirections call overwrites, so it is only valid right
	/// after that call.
	/// </summary>
	private List<GridPosition> coverDirections = new List<GridPosition>();

	/// <summary>
	/// The maximum distance from the user at which a path point still counts in
	/// CoverProtectsFromPathToDoor.
	/// </summary>
	static readonly float pathCoverDistance = 2.5f;
	
	public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
	{
		// The target tile is ignored; only the source tile decides availability.
		FindCoverDirections(_fromPosition);
		return coverDirections.Count > 0;
	}
	public override bool IsAvailable()
	{
		return base.IsAvailable() && CanTargetPositionFrom(user.gridPosition, user.gridPosition);
	}

	public static void PlaceTileSprites( GridPosition _userPosition, Wizards.TileSprite.TileSpriteType _spriteType )
	{
		SetCoveredPositions(_userPosition);
		// Marks each ground neighbour that lies outside the covered set and is reachable without a
		// wall, which traces the edge of the region. The sort offset sits midway between the two
		// tiles and is raised half a unit.
		foreach ( var _position in coveredPositions )
		{
			foreach ( var _dir in Dev.cardinalDirections )
			{
				var _newPos = _position + _dir;
				if ( !coveredPositions.Contains(_newPos) && Dev.PositionIsOnGround(_newPos) && Dev.NoWallsOrDoorsBetween(_position, _newPos) )
				{
					var _sortingOffset = (_position.AsVector3() + _newPos.AsVector3()) / 2 + Vector3.up * 0.5f;
					Managers.TileSprite.PlaceTileSprite(_spriteType, _sortingOffset, _newPos.AsVector3());
				}
			}
		}
	}
	
	/// <summary>
	/// Static and shared, cleared and rebuilt on every PlaceTileSprites call.
	/// </summary>
	private static HashSet<GridPosition> coveredPositions = new HashSet<GridPosition>();
	private static void SetCoveredPositions( GridPosition _userPosition )
	{
		coveredPositions.Clear();
		Managers.Level.ForEachValidPosition((x, z) =>
		{
			var _position = new GridPosition(x, z);
			// Collects the ground tiles from which the user's position counts as in cover.
			if (Dev.PositionIsOnGround(_position) && Dev.PositionIsInCoverFrom(_userPosition, _position))
			{
				coveredPositions.Add(_position);
			}
		});
	}

	public override void HighlightPositionsTargetableWithAbility()
	{
		PlaceTileSprites( user.gridPosition, Wizards.TileSprite.TileSpriteType.TakeCover );
		if ( useImmediatelyWhenSelected )
			SignalAbilityUsePreview();
	}

	public override int RankSourcePosition(GridPosition _usePosition)
	{
		Dev.Log("LivCover", "<color=green>Ranking source position</color> " + _usePosition);
		// Starting at 0 keeps the result non-negative even though RankTargetPosition can return
		// -1.
		int _highestRank = 0;
		FindCoverDirections(_usePosition);
		foreach (var _dir in coverDirections)
		{
			_highestRank = Math.Max(_highestRank, RankTargetPosition(_usePosition, _usePosition + _dir));
		}
		return _highestRank;
	}

	private int RankTargetPosition(GridPosition userPosition, GridPosition targetPosition)
	{
		var _dir = targetPosition - userPosition;
		// Returns -1 for a non-cardinal step or when there is neither cover nor an interior window
		// in that direction.
		if (!Dev.cardinalDirections.Contains(_dir) || !(Dev.TheresCoverAt(targetPosition) || Dev.InteriorWindowBetween(userPosition, targetPosition)))
			return -1;
		
		int _numViable = 0, _numCovered = 0;

		foreach (var _hostile in user.GetHostileTargetsList(false))
		{
			if (Dev.NoWallsOrDoorsBetween(userPosition, _hostile.gridPosition))
			{
				_numViable++;
				if (Dev.CoverInDirectionProtectsPositionFrom(_dir, userPosition, _hostile.gridPosition))
				{
					_numCovered++;
				}
			}
		}
		if (_numViable > 0)
		{
			Dev.Log("LivCover", "in dir", _dir, "hidden from", _numCovered, "exposed to", _numViable - _numCovered);
			// Hostiles behind walls count as protected. For example, with 5 hostiles, of which 3
			// are in view and 2 of those are covered, the score is 5 - (3 - 2) = 4.
			return user.GetHostileTargetsList(false).Count() - (_numViable - _numCovered);
		}
		else
		{
			// When no hostile is in view, the score is the number of doors at this position whose
			// path toward the user passes behind this cover.
			var _doorsAtPosition = Managers.Rooms.DoorsForPosition(userPosition.AsVector3());
			if (_doorsAtPosition.Count > 0)
			{
				int _numDirectionsProtect = 0;
				foreach (var _door in _doorsAtPosition)
				{
					if (CoverProtectsFromPathToDoor(userPosition, _dir, _door))
					{
						_numDirectionsProtect++;
					}
				}
				return _numDirectionsProtect;
			}
			return 0;
		}
	}

	private bool CoverProtectsFromPathToDoor(GridPosition _userPosition, GridPosition _dir, Door _door)
	{
		NavMeshPath _path = Dev.FindPathFromAndTo(_userPosition.AsVector3(), _door.gridPosition.AsVector3(), true);
		if (_path == null || _path.status != NavMeshPathStatus.PathComplete)
		{
			// If the door tile cannot be reached, the path to the door's other side is tried
			// instead.
			_path = Dev.FindPathFromAndTo(_userPosition.AsVector3(), _door.OtherSide.AsVector3(), true);
		}
		// More than one corner is required so that there is an actual path to walk along.
		if (_path != null && _path.status == NavMeshPathStatus.PathComplete && _path.corners.Length > 1)
		{
			foreach (GridPosition _pathPos in Dev.PositionsAlongPath(_path, (p) => ValidPathPoint(p, _userPosition)))
			{
				if (Dev.CoverInDirectionProtectsPositionFrom(_dir, _userPosition, _pathPos))
				{
					return true;
				}
			}
		}
		return false;
	}

	private static bool ValidPathPoint( GridPosition _pathPos, GridPosition _userPosition )
	{
		// Only path points closer than 2.5 tiles with no wall or door between them and the user
		// are tested.
		return GridPosition.Distance( _pathPos, _userPosition ) < pathCoverDistance && Dev.NoWallsOrDoorsBetween( _pathPos, _userPosition );
	}

	private void FindCoverDirections(GridPosition _usePosition)
	{
		coverDirections.Clear();

		IEnumerable<GridPosition> _interiorWindowPositions = Dev.FindInteriorWindowsAtPosition(_usePosition)
		.Select((_window)=>
		{
			// For each window, picks whichever of its two sides is not the use position.
			return _window.gridPosition == _usePosition ? _window.otherSide : _window.gridPosition;
		});

		foreach (var _direction in Dev.cardinalDirections)
		{
			// A direction counts if cover sits next to the user with no wall between them, or if
			// the neighbour lies across an interior window.
			if (Dev.TheresCoverAt(_usePosition + _direction) && Dev.NoWallsOrDoorsBetween(_usePosition, _usePosition + _direction))
			{
				coverDirections.Add(_direction);
			}
			else if ( _interiorWindowPositions.Contains(_usePosition + _direction) )
			{
				coverDirections.Add(_direction);
			}

		}
	}

	public override GridPosition FindBestTargetPosition(GridPosition _fromPosition)
	{
		return _fromPosition; // Can only target self.
	}

	public override void CommitAbility(GridPosition _position)
	{
		Dev.Log("TakeCover", "CommitAbility");
		base.CommitAbility(_position);

		if (user is Enemy)
		{
			// An enemy's turn ends as soon as it commits to taking cover.
			user.turnCompleted = true;
		}
	}

	protected override void StartAction(GridPosition _position)
	{
		Dev.Log("TakeCover", "startaction");
		base.StartAction(_position);

		// Rechecks at action time, since cover may have changed after the ability was committed.
		if (CanTargetPosition(_position))
		{
			PlayImmediateSound();
			user.TakeCover();

			GridPosition _bestDirection = new GridPosition( 0, 0 );
			// Starting at -1 lets any valid direction win. On a tie, the earlier direction in
			// cardinalDirections is kept.
			int _highestRank = -1;
			foreach (var _direction in Dev.cardinalDirections)
			{
				int _rank = RankTargetPosition(user.gridPosition, user.gridPosition + _direction);
				if (_rank > _highestRank)
				{
					_highestRank = _rank;
					_bestDirection = _direction;
				}
			}

			if (_highestRank >= 0)
			{
				FaceCoverAt(user.gridPosition + _bestDirection);
			}
			else
			{
				// Reached when every direction ranked -1.
				Debug.LogErrorFormat(user, "Person {0} took cover at {1} but unable to face cover", user.name, _position);
			}
		}
	}

	
	private bool FaceCoverAt( GridPosition _coverPosition )
	{
		FindCoverDirections(user.gridPosition);
		// The user turns only if that direction is still in the freshly rebuilt coverDirections.
		if ( coverDirections.Contains( _coverPosition - user.gridPosition ) )
		{
			user.InstantFacePosition( _coverPosition );
			return true;
		}
		else
		{
			return false;
		}
	}

	protected override void NotifyTargets(GridPosition _position)
	{
		//no need to notify anyone
	}
}
