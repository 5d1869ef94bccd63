/*
 * Single-target beam attack. It needs a solid target other than the user that the user can hit
 * from the source tile. It deals damage and knockback from the user's tile, adds an optional
 * condition to Person targets, and plays its effects: muzzle flash, impact, window breaking, an
 * optional beam visual, sounds, screenshake and a camera jolt. The line-of-sight properties report
 * it as blocked by targets, cover and shields, measured from the user. AI targeting comes only
 * from targetSelector; without one, no target is found. AffectTarget is virtual, so subclasses can
 * change the per-target effect.
 */
using UnityEngine;
using Wizards;
using Wizards.People;

[CreateAssetMenu(menuName = "Abilities/BeamAttack")]
public class BeamAttack : AbilitySO, ILineOfSightAbility
{
    public bool useLineOfSight => true;

    public bool blockedByTargets => true;

    public bool blockedByCover => true;

    public bool blockedByShields => true;

    /// <summary>
    /// Follows the user's current tile, not the _fromPosition passed to the targeting checks.
    /// </summary>
    public GridPosition lineOfSightSource => user.gridPosition;

	[Header("BeamAttack")]
    public GameObject beamObject;
	public float screenJoltAmount;

	public Wizards.People.Condition conditionToApply;

	public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
	{
		TargetableObject targetableObject = Dev.SolidTargetAtPosition(
			_targetPosition,
			false
			);
		return targetableObject != null
			&& targetableObject != user
			&& IsAvailable()
			&& Dev.ShooterCanHitVictimFrom( // find out if theres something between here and there
				user,
				targetableObject,
				_fromPosition,
				false, // forceCoverAndShield
				false // dont check if walls have no colliders
				);
	}

	/// <summary>
	/// Same checks as CanTargetPositionFrom except the ShooterCanHitVictimFrom test, so cover,
	/// shields and walls are ignored.
	/// </summary>
	public bool CanTargetPositionWithoutLineOfSight(GridPosition _targetPosition, GridPosition _fromPosition)
	{
		TargetableObject targetableObject = Dev.SolidTargetAtPosition(
			_targetPosition,
			false
			);
		return targetableObject != null && targetableObject != user && IsAvailable();
	}

	protected override void StartAction(GridPosition _position)
	{
		base.StartAction(_position);
		user.InstantFacePosition(_position);
		TriggerAnimation(); // does this ability have an animation?
	}

	protected virtual void AffectTarget(TargetableObject target, int kb, GridPosition kbSource)
	{
		Dev.Log("DruidPull", "base.AffectTarget");
		target.TakeDamageAndKnockback(
			damage,
			kb,
			kbSource,
			user,
			false
			);

		var p = target as Person;
		if (p != null && conditionToApply != null)
		{
			// Only Person targets receive the condition, with value 1; other targetables just take
			// damage and knockback.
			p.conditions.AddCondition(conditionToApply.SaveName, 1);
		}
	}

	public override GridPosition FindBestTargetPosition(GridPosition _fromPosition)
	{
		if (targetSelector != null)
		{
			// The chosen person's tile is returned as is, without checking it against
			// _fromPosition.
			var targetPerson = targetSelector.FindBestTarget(user, this);
			if (targetPerson == null)
			{
				Dev.Log("LivReact", "targetselector found noone");
				return null;
			}
			else
			{
				Dev.Log("LivReact", "targetselector returned", targetPerson.displayName);
				return targetPerson.gridPosition;
			}
		}
		Dev.Log("LivReact", "no target selector");
		return null;
	}

	protected override void GameplayEffect(GridPosition _position)
	{
		TargetableObject targetableObject = Dev.SolidTargetAtPosition(
			_position,
			false
			);

		// did we find a target?
		if (targetableObject != null)
		{
			// Knockback is sourced from the user's tile, so the target is pushed away from the
			// user.
			AffectTarget(targetableObject, knockback, user.gridPosition);
			CreateMuzzleFlash(); // create a muzzle flash
			CreateImpactEffectAt(targetableObject.gridPosition);
			Dev.BreakWindowsBetweenGroundPositions(user.gridPosition, _position);
			if (beamObject != null)
				Managers.Effects.CreateBeamFromGameObjectToPosition(beamObject, user.myMuzzle, _position.AsVector3() + Dev.bulletOffset);

			PlayUseSound(); // play a sound, if we've assigned one
			Managers.Sound.PlaySound(impactSound, SoundType.Gameplay);
			ScreenshakeOnUse();
			// The jolt direction points from the user toward the target.
			Managers.Camera.ScreenJolt(
				_position.AsVector3() - user.transform.position,
				screenJoltAmount,
				0.3f
				);
		}
	}
}
