/*
 * Fires a shot that damages and knocks back a solid target and stuns it if it is a Person, then
 * plays muzzle, impact, beam, window-breaking, sound and camera effects. CanTargetPositionFrom
 * accepts any solid target other than the user that the shooter can hit from the source tile.
 * ShowStatusItems adds the stun amount to the ability's status list when it is non-zero.
 */
using UnityEngine;
using Wizards.People;

[CreateAssetMenu(menuName = "Abilities/Stun Shot")]
public class StunShot : AbilitySO
{
	[Header("Stun Shot")]
	public GameObject beamObject;
	public int stun;

	public override bool CanTargetPositionFrom( GridPosition _targetPosition, GridPosition _fromPosition )
	{
		TargetableObject _victim = Dev.SolidTargetAtPosition( _targetPosition );
		if ( _victim != null && _victim != user )
		{
			if ( IsAvailable() )
			{
				// The cover check here only feeds the log; hit validity comes solely from
				// ShooterCanHitVictimFrom.
				Dev.Log( "CoverChecks", _victim.name, "cover:", Dev.PositionIsInCoverFrom( _targetPosition, _fromPosition ).ToString() );
				return Dev.ShooterCanHitVictimFrom( user, _victim, _fromPosition );
			}
		}
		return false;
	}

	protected override void StartAction( GridPosition _position )
	{
		base.StartAction( _position );
		user.InstantFacePosition( _position );
		TriggerAnimation();
		Dev.PauseIfChannel( "WandshotPFX" );
	}


	protected override void GameplayEffect( GridPosition _position )
	{

		TargetableObject _victim = Dev.SolidTargetAtPosition( _position );
		// If the tile is empty when the effect resolves, nothing happens, including no effects or
		// sound.
		if ( _victim != null )
		{
			_victim.TakeDamageAndKnockback( damage, knockback, user.transform.position, user );
			Person _victimPerson = _victim as Person;
			if ( _victimPerson != null )
			{
				// Non-Person targets take damage and knockback but are never stunned.
				_victimPerson.conditions.AddCondition( "Stunned", stun );
				Managers.Events.Log( _victimPerson.displayName, "was Stunned:", _victimPerson.conditions.GetCondition( "Stunned" ) );
			}
			CreateMuzzleFlash();
			CreateImpactEffectAt( _victim.gridPosition );
			Dev.BreakWindowsBetweenGroundPositions( user.gridPosition, _victim.gridPosition );
			Managers.Effects.CreateBeamFromGameObjectToPosition( beamObject, user.myMuzzle, _position.AsVector3() + Dev.bulletOffset );
			PlayUseSound();
			ScreenshakeOnUse();
			// The jolt points from the user toward the target tile.
			Managers.Camera.ScreenJolt( _position.AsVector3() - user.transform.position, 1, 0.3f );
		}
	}

	public override void ShowStatusItems(Wizards.UI.StatusItemList _statusItems)
	{
		base.ShowStatusItems(_statusItems);
		_statusItems.ShowStatusItemIfNonZero( stun, Managers.StatusItems[ "Stunned" ] );
	}

}
