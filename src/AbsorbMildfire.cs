/*
 * Lets the user pull mildfire back from a tile that holds a mildfire list member, as long as no
 * wall or door lies between. When the ability takes effect, that tile object is destroyed and a
 * projectile is spawned at the target. FixedUpdate then flies the projectile back toward the
 * user's muzzle and keeps the turn marked as busy while it flies. On landing it removes the
 * projectile and charges the mana. myProjectile and targetPosition are set together in
 * GameplayEffect and cleared together on landing.
 */
using UnityEngine;
using Wizards;
using System.Linq;

[CreateAssetMenu(menuName = "Abilities/AbsorbMildfire")]
public class AbsorbMildfire : AbilitySO
{
    private GameObject myProjectile;
    /// <summary>
    /// Holds a value only while a projectile is in flight; GetProjectilePosition reads it every
    /// tick, so it must not be cleared before myProjectile.
    /// </summary>
    private GridPosition targetPosition;
    public float projectileTravelTimePerTile;
    public float throwHeightRatio;
	public float absoluteMaxHeight;
	public AnimationCurve throwCurve;

    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _sourcePosition)
    {
        if (!Dev.NoWallsOrDoorsBetween(_targetPosition, _sourcePosition)) return false;
        var tile = Dev.ListMemberAtPosition(_targetPosition, Lists.MildfireTiles);
        return tile != null;
    }

    public override void CommitAbility(GridPosition _position)
    {
        NotifyTargets(_position);
        StartAction(_position);
        // Only wizard users record the last ability used, broadcast the use and bump the level's
        // ability stats.
        if (user is Wizards.People.Wizard)
        {
            wizardUser.lastAbilityUsed = AbilityClassName;
            Managers.Message.SendMessage("WizardAbilityUsed", this);
            Managers.Level.abilityStats.Increment(this);
        }
    }

    protected override void StartAction(GridPosition _position)
    {
        TriggerAnimation();
        PlayUseSound();
        base.StartAction(_position);
    }

    protected override void GameplayEffect(GridPosition _position)
    {
        var target = Dev.ListMemberAtPosition(_position, Lists.MildfireTiles);
        if (target != null)
        {
            GameObject.Destroy(target.gameObject);
        }

        myProjectile = GameObject.Instantiate(projectilePrefab, _position.AsVector3(), user.transform.rotation, Managers.Level.levelContainer);
        // Turns the freshly spawned projectile toward the caster, since it travels from the target
        // back to the user.
        myProjectile.transform.LookAt(user.transform.position);
        targetPosition = _position;
        base.GameplayEffect(_position);
    }

    public override void FixedUpdate()
    {
        if (myProjectile != null)
        {
            var travelTimeSoFar = (secondsSinceOrderGiven - animationDelay);
            // Flight time grows with grid distance: 0.1 s per tile over 5 tiles gives 0.5 s, so
            // 0.25 s of travel gives a fraction of 0.5.
            var projectileFlightTime = projectileTravelTimePerTile * GridPosition.Distance(user.gridPosition, targetPosition);
            var fraction = travelTimeSoFar / projectileFlightTime;

			Dev.Log("Fireball", "travelTimeSoFar", travelTimeSoFar, "secondsSinceOrderGiven", secondsSinceOrderGiven, "animationDelay", animationDelay, "fraction", fraction);

            // A secondsSinceOrderGiven of -1 skips straight to landing, just as a fraction of 1 or
            // more does. A negative fraction, which happens during the animation delay, keeps the
            // turn busy but leaves the projectile where it spawned.
            if (fraction < 1 && secondsSinceOrderGiven != -1f)
            {
                Managers.Turn.UnitIsActingSignal();
				if (fraction >= 0f)
				{
					myProjectile.transform.position = GetProjectilePosition(fraction);
					Dev.Log("Fireball", "projectile flying", fraction);
				}
			}
            else
            {
                myProjectile.gameObject.SetActive(false);
                Destroy(myProjectile.gameObject);
                myProjectile = null;

                targetPosition = null;
                // Mana is charged here, at landing, and not when the ability is committed.
                user.ReduceMana(ManaCost);
            }
		}

		base.FixedUpdate();
    }

	private Vector3 GetProjectilePosition(float fraction)
	{
		var target = targetPosition.AsVector3() + 0.5f * Vector3.up;
		var source = user.myMuzzle.transform.position;
		float distance = Vector3.Distance(target, source);
		float maxHeight = distance * throwHeightRatio;
		// Arc height is distance times throwHeightRatio, capped at absoluteMaxHeight: a distance
		// of 10 with ratio 0.3 gives 3, which a cap of 2 lowers to 2.
		maxHeight = Mathf.Min(absoluteMaxHeight, maxHeight);

		// The lerp runs from target to source, so fraction 0 sits on the target tile and 1 at the
		// muzzle; throwCurve adds height along the way.
		var output = Vector3.Lerp(target, source, fraction);
		var heightAmt = maxHeight * throwCurve.Evaluate(fraction);
		return output + Vector3.up * heightAmt;
	}
}
