/*
 * Base thrown-object ability. Targeting needs the base check plus no walls or doors between the
 * two tiles. Using it faces the user, plays the animation, then spawns the projectile, runs the
 * ConfigureThrowable hook and throws the projectile at the tile. The ILineOfSightAbility
 * properties declare line of sight from the user's tile, not blocked by targets, cover or shields.
 */
using System.Linq;
using UnityEngine;
using Wizards;
using Wizards.Interactive;
using Wizards.People;

[CreateAssetMenu(menuName = "Abilities/ThrowThrowable")]
public class ThrowThrowable : AbilitySO, ILineOfSightAbility
{
    //Should we make this come from muzzle
    public bool comesFromMuzzle;
    public bool isBloom;

    protected override bool highlightTargettablePositionsAsArea
    {
        get { return true; }
    }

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

    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        return CanTargetPositionWithoutLineOfSight(_targetPosition,_fromPosition)
            && Dev.NoWallsOrDoorsBetween(_fromPosition, _targetPosition);
    }

    /// <summary>
    /// Virtual so subclasses can change the default rule: the ability is available, no grenade is
    /// already on the tile, and the tile is clear ground.
    /// </summary>
    public virtual bool CanTargetPositionWithoutLineOfSight(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        return this.IsAvailable() 
            && !Grenade.AnyAtPosition(_targetPosition)
            && Dev.PositionIsClearGround(_targetPosition);
    }

    protected override void StartAction(GridPosition _position)
    {
        base.StartAction(_position);

        PlayImmediateSound();
        user.InstantFacePosition(_position);
        TriggerAnimation();
    }

    protected override void GameplayEffect(GridPosition _position)
    {
        PlayUseSound();
        // Tells the turn manager a unit is acting before the projectile spawns.
        Managers.Turn.UnitIsActingSignal();

        Throwable throwableObject = InstantiateThrowable().GetComponent<Throwable>();
        ConfigureThrowable(throwableObject);
        throwableObject.Throw(_position.AsVector3());
    }

    /// <summary>
    /// Starts at the user's position, or at the art prefab's muzzle when comesFromMuzzle is set,
    /// and parents the object under the level's objects container.
    /// </summary>
    protected virtual GameObject InstantiateThrowable()
    {
        Vector3 throwStartPosition = user.transform.position;
        if (comesFromMuzzle)
        {
            throwStartPosition = user.myArtPrefab.muzzle.transform.position;
        }
        GameObject throwablePrefab = Instantiate(projectilePrefab, throwStartPosition, Quaternion.identity);
        Managers.Level.SetObjectsContainer(throwablePrefab);
        return throwablePrefab;
    }

    /// <summary>
    /// Empty hook called before each throw so subclasses can set up the Throwable.
    /// </summary>
    protected virtual void ConfigureThrowable(Throwable throwable)
    { }
}
