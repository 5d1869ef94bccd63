/*
 * Swaps the user's position with a person or object on the target tile. CanTargetPositionFrom
 * requires no walls or doors in between unless the user has SwapWithoutLOS, then defers to
 * SwappableObjectAtPosition, which decides what counts as swappable from the SwapWithObjects perk
 * and the Inorganic condition. StartAction resolves the target again, moves it to the user's tile,
 * moves the user to the target tile, rebuilds the nav mesh and triggers movement reactions. With
 * SwapConfusion, enemies whose baitable predicted ability targets the user are collected before
 * the swap and then given reactive actions against the swapped victim. streakFX is shared between
 * the streak coroutine and ClearStreak, which is also run from OnDisable.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wizards.Effects;
using Wizards.People;

[CreateAssetMenu(menuName = "Abilities/Swap")]
public class Swap : AbilitySO, ILineOfSightAbility
{
	[Header("Swap")]
	public float swapStreakTime;
	protected GameObject target;
	private ContinuousParticleEffect streakFX;

	/// <summary>
	/// Mirrors the perk check in CanTargetPositionFrom; this line of sight is never blocked by
	/// targets, cover or shields.
	/// </summary>
	public bool useLineOfSight => !user.HasSpecialPerk( "SwapWithoutLOS" );
	public bool blockedByTargets => false;
	public bool blockedByCover => false;
	public bool blockedByShields => false;
	public GridPosition lineOfSightSource => user.gridPosition;

	private void OnDisable()
	{
		ClearStreak();
	}

	public override bool CanTargetPositionFrom( GridPosition _targetPosition, GridPosition _fromPosition )
	{
		if ( !user.HasSpecialPerk( "SwapWithoutLOS" ) && !Dev.NoWallsOrDoorsBetween( _targetPosition, _fromPosition ) )
			return false;
		
		return CanTargetPositionWithoutLineOfSight( _targetPosition, _fromPosition );
	}

	public bool CanTargetPositionWithoutLineOfSight( GridPosition _targetPosition, GridPosition _fromPosition )
	{
		// Targeting the source tile itself is rejected even if something swappable stands there.
		if ( SwappableObjectAtPosition( _targetPosition ) != null && _targetPosition != _fromPosition )
		{
			if ( IsAvailable() )
			{
				return true;
			}
		}
		return false;
	}

	public override void CommitAbility( GridPosition _position )
	{
		target = SwappableObjectAtPosition( _position );
		base.CommitAbility( _position );
	}

	protected virtual GameObject SwappableObjectAtPosition( GridPosition position )
	{
		TargetableObject _victim = Dev.SolidTargetAtPosition( position );
		bool _objectsAreSwappable = user.HasSpecialPerk( "SwapWithObjects" );
		// Takeable cover is only considered when there is no solid target, or the target cannot
		// swap, and the user has SwapWithObjects.
		if ( _victim == null || !_victim.CanSwap )
		{
			// Check for TakeableCoverInteractible for swap
			if ( _objectsAreSwappable )
			{
				var _takeableCover = Dev.InteractibleAtPosition<TakeableCoverInteractible>( position );
				if ( _takeableCover != null )
				{
					return _takeableCover.gameObject;
				}
			}
		}
		else
		{
			Person _victimPerson = _victim as Person;
			// Organic people can always be swapped; with SwapWithObjects any target with CanSwap
			// qualifies. For example, an Inorganic Person is swappable only with that perk.
			if ( ( _victimPerson != null && !_victimPerson.conditions.HasCondition( "Inorganic" ) ) || _objectsAreSwappable )
				return _victim.gameObject;
		}
		return null;
	}

	protected override void StartAction( GridPosition _position )
	{
		base.StartAction( _position );
		Dev.Log( "EnemyCharge", "swap UseOnPosition" );

		var _targetVictim = Dev.SolidTargetAtPosition(_position) as Person;
		// Filled only when the user has SwapConfusion and the victim is one of the user's hostile
		// targets.
		var _previousTargets = new List<Enemy>();

		if ( user.HasSpecialPerk("SwapConfusion") && user.GetHostileTargetsList(true).Contains( _targetVictim ) )
		{
			// Reordering first means the collected enemies follow Lists.Enemies' reordered
			// sequence.
			Lists.ReorderEnemies();
			foreach ( var _enemy in Lists.Enemies )
			{
				if ( _enemy != _targetVictim && _enemy.predictedAbility != null &&
				_enemy.predictedAbility.canBeBaited && _enemy.predictedAbility.IsTargetting(user) )
				{
					_previousTargets.Add( _enemy );
				}
			}
		}

		GameObject _target = SwappableObjectAtPosition( _position );
		if ( _target == null )
		{
			Dev.LogError( "Nothing found to swap with at", _position );
			return;
		}
		// The target takes the user's old spot first; the streak and the first impact effect also
		// use that old position, before the user moves.
		_target.transform.position = user.transform.position;
		if ( onUserPFX != null )
			user.StartCoroutine( SwapStreakRoutine( user.transform.position, _position.AsVector3() ) );

		Dev.InstantiateOrPool( impactEffect, user.transform.position, user.transform.rotation );
		user.transform.position = _position.AsVector3();
		user.ReactToBeingMoved();
		Dev.InstantiateOrPool( impactEffect, user.transform.position, user.transform.rotation );
		PlayUseSound();
		ScreenshakeOnUse();
		
		// Rebuilt only after both the target and the user have moved.
		Dev.RebuildNavMesh();
		
		if ( _targetVictim != null )
		{
			_targetVictim.ReactToBeingMoved();
			if (_previousTargets.Count > 0 )
			{
				Managers.Message.SendMessage("PanicShotsFired");
				Managers.Turn.StartReactiveActionsWithEnemies(_previousTargets,_targetVictim);
			}

		}

		if ( _targetVictim is Wizard && user.HasSpecialPerk("SwapIsFreeOnFriends") )
		{
			// Swapping with a Wizard under SwapIsFreeOnFriends refunds the full ManaCost.
			user.AddMana(ManaCost, true);
		}


		user.OnArrive();
	}

	IEnumerator SwapStreakRoutine( Vector3 _start, Vector3 _end )
	{
		ClearStreak();
		streakFX = Dev.InstantiateOrPool( onUserPFX, Managers.Effects.pfxContainer ).GetComponent<ContinuousParticleEffect>();
		streakFX.transform.position = _start + Dev.bulletOffset;
		streakFX.transform.LookAt( _end + Dev.bulletOffset );
		// The first frame shows the streak at the start point before it moves.
		yield return null;
		// Moves the streak linearly over swapStreakTime seconds. For example, with 0.5 seconds and
		// about 0.25 seconds elapsed, it sits halfway. A time of zero or less skips the loop.
		for ( float t = 0; t < swapStreakTime; t += Time.deltaTime )
		{
			streakFX.transform.position = Vector3.Lerp( _start + Dev.bulletOffset, _end + Dev.bulletOffset, t / swapStreakTime );
			yield return null;
		}
		// streakFX is kept so that a later ClearStreak can still stop it with true.
		streakFX.Stop( false );
	}

	private void ClearStreak()
	{
		if ( streakFX != null )
		{
			streakFX.Stop( true );
			streakFX = null;
		}
	}
}
