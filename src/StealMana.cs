/*
 * Pulls mana from a friendly wizard or any DruidWizard shown by a projectile flying back to the
 * caster. GameplayEffect puts out mildfire on the target tile and spawns the projectile there.
 * FixedUpdate moves it along a capped arc, and on arrival passes the negated mana cost to the
 * target's ReduceMana and calls PayForAbilityUse. CommitAbility does the notify, start and stat
 * bookkeeping itself instead of calling the base version.
 */
using Wizards.Interactive;
using Wizards.People;

using UnityEngine;

// Ability to steal mana charges from target friendly wizard.
[CreateAssetMenu(menuName = "Abilities/StealMana")]
public class StealMana : AbilitySO, ILineOfSightAbility
{
    private GameObject myProjectile;
    /// <summary>
    /// Tile the projectile started from; cleared when the projectile lands.
    /// </summary>
    private GridPosition targetPosition;

    //projectile parabola stuff
    public float projectileTravelTimePerTile;

    //parabola stuff
    public float throwHeightRatio;
    public float absoluteMaxHeight;
    public AnimationCurve throwCurve;


    /// <summary>
    /// Line of sight starts at the user's tile and is not blocked by targets, cover or shields;
    /// walls and doors are checked separately in CanTargetPositionFrom.
    /// </summary>
    public bool useLineOfSight
    {
        get { return true; }
    }
    public bool blockedByTargets
    {
        get { return false; }
    }
    public bool blockedByCover
    {
        get { return false; }
    }
    public bool blockedByShields
    {
        get { return false; }
    }
    public GridPosition lineOfSightSource
    {
        get { return user.gridPosition; }
    }

    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _sourcePosition)
    {
        if (!Dev.NoWallsOrDoorsBetween(_targetPosition, _sourcePosition))
            return false;

        return CanTargetPositionWithoutLineOfSight(_targetPosition, _sourcePosition);
    }
    /// <summary>
    /// Needs a living person with at least 1 mana who is either on the Wizards side or a
    /// DruidWizard; enemies of other kinds cannot be chosen.
    /// </summary>
    public bool CanTargetPositionWithoutLineOfSight(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        Wizards.People.Person person = Dev.LivingPersonAtPosition(_targetPosition);

        return person != null && person.mana >= 1 && (person.allegiance == Allegiance.Wizards 
                                                       || person is DruidWizard);
    }

    /// <summary>
    /// Cost is not paid here; it is paid in FixedUpdate when the projectile arrives.
    /// </summary>
    public override void CommitAbility(GridPosition _position)
    {
        NotifyTargets(_position);

        StartAction(_position);

        if (this.user is Wizard)
        {
            this.wizardUser.lastAbilityUsed = this.AbilityClassName;

            Managers.Message.SendMessage("WizardAbilityUsed", this);
            Managers.Level.abilityStats.Increment(this);
        }
    }

    /// <summary>
    /// The animation is triggered before the base StartAction runs.
    /// </summary>
    protected override void StartAction(GridPosition _position)
    {
        //trigger animation
        TriggerAnimation();

        base.StartAction(_position);
    }

    protected override void GameplayEffect(GridPosition _position)
    {
        // Extinguish flames if any are there

        MildfireTile mildfireTile = Dev.ListMemberAtPosition(_position, Lists.MildfireTiles);

        if (mildfireTile != null)
        {
            Destroy(mildfireTile.gameObject);
        }

        PlayUseSound();

        // Spawns the projectile at the target tile facing the user, because the projectile travels
        // from the target back to the caster.
        myProjectile = Instantiate(projectilePrefab, _position.AsVector3(), user.transform.rotation, Managers.Level.levelContainer); //set position of object here
        myProjectile.transform.LookAt(user.transform.position);
        targetPosition = _position;

        base.GameplayEffect(_position);
    }

    public override void FixedUpdate()
    {
        if (myProjectile != null)
        {
            // Flight time is the per-tile time multiplied by the distance in tiles. With 0.1 s per
            // tile over 4 tiles, the flight takes 0.4 s, and 0.2 s after the animation delay the
            // fraction is 0.5. A negative fraction leaves the projectile where it is.
            float travelTimeSoFar = secondsSinceOrderGiven - animationDelay;
            float totalProjectileTravelSeconds = projectileTravelTimePerTile * (GridPosition.Distance(user.gridPosition, targetPosition));
            float fraction = travelTimeSoFar / totalProjectileTravelSeconds;
            Dev.Log("Fireball",
                "travelTimeSoFar", travelTimeSoFar,
                "secondsSinceOrderGiven", secondsSinceOrderGiven,
                "animationDelay", animationDelay,
                "fraction", fraction);
            // Landing happens when the fraction reaches 1 or secondsSinceOrderGiven is -1. The
            // transfer and payment then happen once, because myProjectile is nulled afterwards.
            if (fraction < 1f && secondsSinceOrderGiven != -1)
            {
                if(fraction >= 0f){
                myProjectile.transform.position = GetProjectilePosition(fraction);
                Dev.Log("Fireball", "projectile flying", fraction);
                }
            }
            else
            {
                myProjectile.gameObject.SetActive(false);
                Destroy(myProjectile.gameObject);
                Dev.LivingPersonAtPosition(targetPosition).ReduceMana(-1*ManaCost);
                PayForAbilityUse();
                myProjectile = null;
                targetPosition = null;
            }
        }

        base.FixedUpdate();
    }
    /// <summary>
    /// Height is distance times throwHeightRatio, capped at absoluteMaxHeight, then scaled by
    /// throwCurve. With a distance of 6, a ratio of 0.5 and a cap of 2, the peak is 2 units
    /// wherever the curve reaches 1.
    /// </summary>
    Vector3 GetProjectilePosition(float fraction)
    {
        Vector3 startPosition = targetPosition.AsVector3() + .5f* Vector3.up;
        Vector3 endPosition = user.myMuzzle.transform.position;
        float totalMagnitude = Vector3.Distance(startPosition, endPosition);
        float maxHeight = totalMagnitude * throwHeightRatio;

        maxHeight = Mathf.Min(absoluteMaxHeight, maxHeight);

        //Simple vector lerp between two points
        Vector3 horizontalLerpPosition = Vector3.Lerp(startPosition, endPosition, fraction);
        //Choose height to raise beetween 0 and specified height
        float verticalLerpHeight = maxHeight * throwCurve.Evaluate(fraction);
        return horizontalLerpPosition + (Vector3.up * verticalLerpHeight);
    }
}
