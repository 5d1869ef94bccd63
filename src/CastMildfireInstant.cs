/*
 * Throws a projectile at a chosen tile and, when it lands, spawns a mildfire object on that tile
 * and on each of its four orthogonal neighbours that is walkable ground, adding the "Mildfire"
 * condition to any living person there who can take fire damage. CommitAbility stores the target,
 * GameplayEffect spawns the projectile at the user's muzzle and stretches actionDuration to cover
 * the flight, and FixedUpdate moves it along an arc each tick until it lands and explodes.
 * targetPosition and myProjectile are the state these steps share. A "Rewind" message removes any
 * projectile still in flight.
 */
using UnityEngine;
using Wizards.People;
using Wizards.UI;


[CreateAssetMenu(menuName = "Abilities/CastMildfireInstant")]
public class CastMildfireInstant : AbilitySO
{
    [Header("Cast Mildfire")]
    public GameObject mildfirePrefab;

    [Header("Grenade Properties")]
    public int explosionRadius;
    /// <summary>
    /// Read only by ShowStatusItems to pick the status item shown; Explode adds "Mildfire" whatever
    /// this holds.
    /// </summary>
    public string applyCondition;

    [Header("Prefabs")]

    private GridPosition targetPosition;
    /// <summary>
    /// Non-null exactly while a throw is in flight; FixedUpdate uses this to decide whether to
    /// animate.
    /// </summary>
    private GameObject myProjectile;

    [Header("Throw Animation")]
    public float projectileTravelTimePerTile;
    public AnimationCurve throwCurve;
    public float throwHeightRatio;
    public float absoluteMaxHeight;

    public override void OnInstantiateForPerson()
    {
        // Subscribed when the ability is set up for a person and unsubscribed in OnDestroy, so a
        // rewind cannot leave a projectile flying.
        Managers.Message.StartListening("Rewind", DestroyProjectile);
    }

    private void OnDestroy()
    {
        Managers.Message.StopListening("Rewind", DestroyProjectile);
    }

    private void DestroyProjectile()
    {
        if (myProjectile != null)
        {
            // Destroy only takes effect at the end of the frame, so deactivating first hides the
            // projectile at once.
            myProjectile.gameObject.SetActive(false);
            Destroy(myProjectile.gameObject);
            myProjectile = null;
        }
    }

    protected void Explode(GridPosition _targetPosition)
    {
        // Covers at most five tiles, the target and its +z, -z, +x and -x neighbours, each skipped
        // unless it is walkable ground.
        ForEachTileInBlastRadius(_targetPosition, (GridPosition tile) =>
        {
            Instantiate(mildfirePrefab, tile.AsVector3(), Quaternion.identity, Managers.Level.levelContainer);
            
            Person person = Dev.LivingPersonAtPosition(tile);
            if (person != null && Dev.CanTakeFireDamage(person))
            {
                // The condition is added with a value of 1 on each hit tile.
                person.conditions.AddCondition("Mildfire", 1);
            }
        });

        CreateImpactEffectAt(_targetPosition);
        Managers.Sound.PlaySound(impactSound, SoundType.Gameplay);
    }

    public override void CommitAbility(GridPosition _position)
    {
        // Kept before the base call so the later flight time, arc and explosion all use this tile.
        targetPosition = _position;
        base.CommitAbility(_position);
    }

    protected void ForEachTileInBlastRadius(GridPosition _position, System.Action<GridPosition> _action)
    {
        InvokeIfValid(_position + Dev.z, _action);
        InvokeIfValid(_position - Dev.z, _action);
        InvokeIfValid(_position + Dev.x, _action);
        InvokeIfValid(_position - Dev.x, _action);
        InvokeIfValid(_position         , _action);
    }

    static private void InvokeIfValid(GridPosition _position, System.Action<GridPosition> _action)
    {
        if (Dev.PositionIsWalkableGround(_position))
        {
            _action.Invoke(_position);
        }
    }

    protected override void StartAction(GridPosition _position)
    {
        base.StartAction(_position);
        TriggerAnimation();
        PlayImmediateSound();
    }

    protected override void GameplayEffect(GridPosition _position)
    {
        base.GameplayEffect(_position);
        PlayUseSound();
        CreateMuzzleFlash();
        myProjectile = Instantiate(projectilePrefab, user.myMuzzle.transform.position, user.transform.rotation, Managers.Level.levelContainer);
        // Flight time scales with tile distance, e.g. 0.2 s per tile over 5 tiles is 1.0 s; if 0.4
        // s have passed since the order, the action lasts at least 1.4 s so it cannot end before
        // the landing.
        float travelTime = projectileTravelTimePerTile * GridPosition.Distance(user.gridPosition, targetPosition);
        actionDuration = Mathf.Max(actionDuration, secondsSinceOrderGiven + travelTime);
        Dev.Log("Fireball", "projectile created", myProjectile);

        if (user.allegiance == Allegiance.Enemies)
        {
            Managers.Message.SendMessage("EnemyFired", user);
        }
    }

    public override void FixedUpdate()
    {
        if (myProjectile != null)
        {
            // Sent every tick of the flight so the turn system treats the unit as still acting.
            Managers.Turn.UnitIsActingSignal();
            // Time is counted from the end of animationDelay, so before that the fraction is
            // negative and the projectile stays where it spawned.
            float travelTimeSoFar = secondsSinceOrderGiven - animationDelay;
            float totalTravelTime = projectileTravelTimePerTile * GridPosition.Distance(user.gridPosition, targetPosition);
            // E.g. 0.5 s elapsed of a 1.0 s flight gives 0.5. With zero distance the total is
            // zero, so the fraction becomes infinite or NaN and the landing branch runs.
            float fraction = travelTimeSoFar / totalTravelTime;
            Dev.Log("Fireball", "travelTimeSoFar", travelTimeSoFar, "secondsSinceOrderGiven", secondsSinceOrderGiven, "animationDelay", animationDelay, "fraction", fraction);

            // A secondsSinceOrderGiven of -1 also sends control to the landing branch regardless
            // of the fraction.
            if (fraction < 1 && secondsSinceOrderGiven != -1)
            {
                if (fraction >= 0)
                {
                    myProjectile.transform.position = GetProjectilePosition(fraction);
                    Dev.Log("Fireball", "projectile flying", fraction);
                }
            }
            else
            {
                // A cleared target still removes the projectile but skips the explosion.
                if (targetPosition != GridPosition.NullGridPosition) 
                {
                    Explode(targetPosition);
                }
                myProjectile.gameObject.SetActive(false);
                Destroy(myProjectile.gameObject);
                myProjectile = null;
                targetPosition = GridPosition.NullGridPosition;
            }
        }

        // The base update runs every tick, after the projectile step.
        base.FixedUpdate();
    }

    protected override void CreateImpactEffectAt(GridPosition _groundPosition)
    {
        if (impactEffect != null)
        {
            // Placed at the ground position of the tile with no parent.
            GameObject effect = Dev.InstantiateOrPool(impactEffect, null);
            effect.transform.position = _groundPosition.AsVector3();
        }
    }

    public override void ShowStatusItems(StatusItemList _statusItems)
    {
        if (!string.IsNullOrEmpty(applyCondition))
        {
            // Status items are looked up by the condition name.
            _statusItems.ShowStatusItem(Managers.StatusItems[applyCondition]);
        }
        
        base.ShowStatusItems(_statusItems);
    }

    /// <summary>
    /// Moves in a straight line from the muzzle to half a unit above the target tile, lifted by
    /// throwCurve. E.g. a 10-unit throw with ratio 0.3 gives height 3, capped to 2 if
    /// absoluteMaxHeight is 2; a curve value of 1 at the midpoint puts it 2 units up there.
    /// </summary>
    private Vector3 GetProjectilePosition(float fraction)
    {
        // The start is read from the muzzle each tick, so the arc follows the muzzle if it moves.
        Vector3 fromPosition = user.myMuzzle.transform.position;
        Vector3 toPosition = targetPosition.AsVector3() + 0.5f * Vector3.up;

        float maxHeight = Vector3.Distance(fromPosition, toPosition) * throwHeightRatio;
        maxHeight = Mathf.Min(absoluteMaxHeight, maxHeight);

        Vector3 positionLinear = Vector3.Lerp(fromPosition, toPosition, fraction);
        float height = maxHeight * throwCurve.Evaluate(fraction);

        return positionLinear + (Vector3.up * height);
    }

    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        if (_targetPosition == GridPosition.NullGridPosition)
        {
            return false;
        }
        // Only ground placement and a clear line are checked here; no range limit applies in this
        // method.
        return Dev.PositionIsOnGround(_targetPosition) && Dev.NoWallsOrDoorsBetween(_fromPosition, _targetPosition);
    }
}
