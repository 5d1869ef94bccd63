/*
 * Throws a grenade whose damage grows with crowding: base damage plus one for each solid target
 * counted in the blast area. SporeKnockback adds the same count to knockback, and SporeIntelligent
 * sets the CrowdGrenade's intelligent flag and makes the preview skip wizard-aligned people.
 * ConfigureGrenade and WizardPreviewUseOnPosition compute damage and knockback the same way, so
 * the preview shows the figures the grenade is configured with.
 */
using UnityEngine;
using Wizards;
using Wizards.Interactive;
using Wizards.People;
using Wizards.UI;

[CreateAssetMenu(menuName = "Abilities/CrowdGrenade")]
public class ThrowCrowdGrenade : ThrowInstantGrenade
{
	public override bool CanTargetPositionFrom( GridPosition _targetPosition, GridPosition _fromPosition )
	{
		return base.CanTargetPositionFrom( _targetPosition, _fromPosition );
	}

	protected override void ConfigureGrenade( Grenade _newGrenade , GridPosition _targetPosition )
	{
		// For example, with damage 2 and three solid targets in range, the grenade deals 5.
		int _damage = DamageForPosition( _targetPosition );
		int _knockback = this.knockback;
		if ( user.HasSpecialPerk( "SporeKnockback" ) )
		{
			_knockback += ValidTargetsInBlastArea( _targetPosition );
		}
		_newGrenade.Configure( _damage, _knockback, description, instantDetonation, explosionRange, user, proximityTriggered, conditionToApply );
		( _newGrenade as CrowdGrenade ).intelligent = user.HasSpecialPerk( "SporeIntelligent" );
	}

	private int DamageForPosition( GridPosition _position )
	{
		return damage + ValidTargetsInBlastArea( _position );
	}

	private int ValidTargetsInBlastArea( GridPosition _position )
	{
		int _result = 0;
		bool _things = true; // Or people
		// Adds one for each tile in the axis range around the position that holds any solid
		// target, person or object.
		Dev.ForEachTileInAxisRange( _position, explosionRange, ( _pos ) =>
		{
			if ( _things )
			{
				if ( Dev.SolidTargetAtPosition( _pos ) != null )
					_result++;
			}
			else
			{
				var _person = Dev.LivingPersonAtPosition( _pos );
				if ( _person != null && !_person.conditions.HasCondition( "Inorganic" ) )
					_result++;
			}
		} );

		return _result;
	}

	protected override void ShowDamageKnockbackStatusItems(StatusItemList _statusItems)
	{
		// Shows "X+damage" because the real amount depends on how crowded the target area is.
		_statusItems.ShowStatusItem(string.Format("X+{0}", damage), Managers.StatusItems["Damage"]);
		_statusItems.ShowStatusItemIfNonZero(knockback, Managers.StatusItems["Knockback"]);
	}

	public override void WizardPreviewUseOnPosition( GridPosition _targetPosition, GridPosition _sourcePosition )
	{
        // A null target or source position skips the preview entirely.
        if (_targetPosition != GridPosition.NullGridPosition && _sourcePosition != GridPosition.NullGridPosition && CanTargetPositionFrom(_targetPosition, _sourcePosition))
		{
			int _posDamage = DamageForPosition( _targetPosition );
			int _knockback = this.knockback;
			if ( user.HasSpecialPerk( "SporeKnockback" ) )
			{
				_knockback += ValidTargetsInBlastArea( _targetPosition );
			}
			Managers.Cursor.Set( CursorManager.CursorType.action );
			SignalAbilityUsePreview();
			Dev.ForEachTileInExplosion( _targetPosition, explosionRange, ( _pos ) =>
			{
				Managers.TileSprite.PlaceTileSprite( Wizards.TileSprite.TileSpriteType.Cursor, _pos );
				TargetableObject _targetAtPosition = Dev.SolidTargetAtPosition( _pos );
				if ( _targetAtPosition != null )
				{
					Person _personAtPosition = _targetAtPosition as Person;
					if ( _personAtPosition != null && _personAtPosition.allegiance == Allegiance.Wizards && user.HasSpecialPerk( "SporeIntelligent" ) )
					{
						Dev.Log( "SporeIntelligent", "Ignoring wizard", _targetAtPosition.name );
						// Returning exits only this tile's callback, so only that wizard is
						// skipped.
						return;
					}
					_targetAtPosition.PreviewDamageAndKnockback( _posDamage, _knockback, _targetPosition);
					this.SignalRetaliationPreviewForAttackOn( _targetAtPosition );
				}
			} );
		}
	}
}
