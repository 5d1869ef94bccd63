/*
 * A grenade-throw ability that aims at the nearest hostile person with no walls or doors in the
 * way. It previews the throw arc with a LineRenderer and, on the wizard's turn, marks hazard tiles
 * and previews damage. On the predicted turn GameplayEffect spawns a projectile, and FixedUpdate
 * moves it along a curved path from the muzzle until it explodes at targetPosition. The explosion
 * damages every solid target in the blast and can apply a condition. startedAction covers the gap
 * between StartAction and the projectile's creation, then myProjectile takes over, and CancelPlan
 * does nothing during either stage.
 */
using System;
using System.Linq;
using UnityEngine;
using Wizards;
using Wizards.People;
using Wizards.SaveSystem;
using Wizards.UI;

[CreateAssetMenu(menuName = "Abilities/PredictedThrowInstantGrenade")]
public class PredictedThrowInstantGrenade : PredictedAbilitySO
{
    [Header("Grenade Properties")]
    public int explosionRadius;
    /// <summary>
    /// Condition added to each person in the blast; an empty value applies nothing.
    /// </summary>
    public string applyCondition;
    [Header("Prefabs")]
    public GameObject linePrefab;
    private LineRenderer myLine;
    protected GridPosition targetPosition;
    private GameObject myProjectile;
    [Header("Throw Animation")]
    public float projectileTravelTimePerTile;
    /// <summary>
    /// Number of points in the preview arc; it is divided as linePositions - 1, so values below 2
    /// give invalid points.
    /// </summary>
    public int linePositions;
    public AnimationCurve throwCurve;
    public float throwHeightRatio;
    public bool projectileLookAtTarget;
    public bool canThrowFromCover;
    /// <summary>
    /// True from StartAction until the projectile exists, and also reset at turn start and after
    /// loading.
    /// </summary>
    private bool startedAction = false;
    public float absoluteMaxHeight;

    /// <summary>
    /// Returns the closest throwable hostile tile, keeps the first one on a tie, and returns
    /// NullGridPosition if none is in range.
    /// </summary>
    public override GridPosition FindBestTargetPosition(GridPosition _fromPosition)
    {
        GridPosition bestPosition = GridPosition.NullGridPosition;
        float shortestDistance = Dev.maxDistanceInALevel;
        foreach (Person p in user.GetHostileTargetsList())
        {
            if (CanTargetPositionFrom(p.gridPosition, _fromPosition))
            {
                float positionDistance = GridPosition.Distance(_fromPosition, p.gridPosition);

                if (positionDistance < shortestDistance)
                {
                    shortestDistance = positionDistance;
                    bestPosition = p.gridPosition;
                }
            }
        }



        return bestPosition;
    }

    public override void CommitAbility(GridPosition _position)
    {
        base.CommitAbility(_position);

        // Lets an Enemy user take cover when the throw is committed.
        if (canThrowFromCover)
        {
            (user as Enemy).UseTakeCoverIfWeHaveIt();
        }
    }

    protected override void StartAction(GridPosition _position)
    {
        // Set before base.StartAction so a cancel arriving during the wind-up is ignored.
        startedAction = true;
        DestroyPreviewIfNeeded();
        base.StartAction(_position);

        // Start Animate
        TriggerAnimation();
        PlayImmediateSound();
    }

    protected override void GameplayEffect(GridPosition _position)
    {
        base.GameplayEffect(_position);
        PlayUseSound();
        CreateMuzzleFlash();

        user.InstantFacePosition(_position);
        myProjectile = Instantiate(projectilePrefab, user.myMuzzle.transform.position, user.transform.rotation, Managers.Level.levelContainer);
        // From here on myProjectile blocks cancelling, so the flag is no longer needed.
        startedAction = false;
        float projectileTravelTime = projectileTravelTimePerTile * GridPosition.Distance(user.gridPosition, targetPosition);
        Dev.Log("Fireball", "projectileTravelTime", projectileTravelTime);
        // Stretches the action to last until landing. Example: 1.2 seconds since the order plus a
        // 1 second flight keeps actionDuration at least 2.2.
        actionDuration = Mathf.Max(actionDuration, secondsSinceOrderGiven + projectileTravelTime);
        Dev.Log("Fireball", "actionDuration", actionDuration);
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
            startedAction = false;
            Managers.Turn.UnitIsActingSignal();

            // Flight time counts from after animationDelay. Example: with a 0.3 delay, 0.8 seconds
            // elapsed and a 1 second flight, fraction is 0.5. A negative fraction during the delay
            // leaves the projectile where it spawned.
            float travelTimeSoFar = secondsSinceOrderGiven - animationDelay;
            float projectileTravelTime = projectileTravelTimePerTile * GridPosition.Distance(user.gridPosition, targetPosition);
            float fraction = travelTimeSoFar / projectileTravelTime;
            Dev.Log("Fireball", "travelTimeSoFar", travelTimeSoFar, "secondsSinceOrderGiven", secondsSinceOrderGiven, "animationDelay", animationDelay, "fraction", fraction);
            // A secondsSinceOrderGiven of -1 skips the flight and goes straight to the landing
            // branch.
            if (fraction < 1 && secondsSinceOrderGiven != -1)
            {
                if (fraction >= 0)
                {
                    myProjectile.transform.position = GetProjectilePosition(fraction);
                    if (projectileLookAtTarget)
                    {
                        myProjectile.transform.LookAt(targetPosition.AsVector3() + 0.5f * Vector3.up);
                    }
                    Dev.Log("Fireball", "projectile flying", fraction);
                }
                Managers.Turn.UnitIsActingSignal();
            }
            else
            {
                // Explodes only if a target is still set, then removes the projectile and clears
                // the target so the next frame does nothing.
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

        // Removes the arc preview once the user is gone or dead.
        if (user == null || !user.Alive())
        {
            DestroyPreviewIfNeeded();
        }
        base.FixedUpdate();
    }

    protected virtual void Explode(GridPosition _targetPosition)
    {
        // Keeps the turn busy briefly while the blast effects play.
        Managers.Turn.UnitIsActingFor(0.2f);
        ForEachTileInBlastRadius(_targetPosition, t => {
            Dev.Log("BlastTwice", "Blast affecting tile", t);
            AffectTile(t, _targetPosition);
        });

        Managers.Sound.PlaySound(impactSound, _targetPosition.AsVector3(), SoundType.Gameplay);

        CreateImpactEffectAt(_targetPosition);
    }

    /// <summary>
    /// The first parameter is the tile being hit; the blast centre sets the knockback direction.
    /// </summary>
    protected virtual void AffectTile(GridPosition _targetPosition, GridPosition _centerOfBlast)
    {
        TargetableObject target = Dev.SolidTargetAtPosition(_targetPosition);
        if (target != null)
        {
            Dev.Log("BlastTwice", "Affect target damaging", target);
            target.TakeDamageAndKnockback(damage, knockback, _centerOfBlast, user, ignoresArmour);

            //if applicable, apply condition
            Person p = target as Person;
            if (p != null && !string.IsNullOrEmpty(applyCondition))
            {
                p.conditions.AddCondition(applyCondition);

                // Sends an extra message when ManaDrain lands on a Wizard.
                if(applyCondition == "ManaDrain" && p is Wizard)
                {
                    Managers.Message.SendMessage("ManaDrainBomber", user);
                }
            }
        }
    }

    protected override void CreateImpactEffectAt(GridPosition _groundPosition)
    {
        if (impactEffect != null)
        {
            GameObject impactEffectObject = Dev.InstantiateOrPool(impactEffect);
            impactEffectObject.transform.position = _groundPosition.AsVector3();
        }
    }

    protected virtual void ForEachTileInBlastRadius(GridPosition _targetPosition, Action<GridPosition> _action)
    {
        Dev.ForEachTileInExplosion(_targetPosition, explosionRadius, _action);
    }

    

    public override void ShowPrediction(bool _isWizardTurn)
    {
        base.ShowPrediction(_isWizardTurn);

        // The arc is shown only while the plan is valid and no unit is acting; otherwise it is
        // removed.
        if (PlanIsValid() && !Managers.Turn.GetUnitIsActing())
        {
            ShowExplosionPrediction(_isWizardTurn);
            CreatePreviewIfNeeded();
            user.InstantFacePosition(targetPosition);
            Dev.Log("MildfireTarget", "ShowPrediction, target is:", targetPosition);
            myLine.positionCount = linePositions;
            for (int i = 0; i < linePositions; i++)
            {
                // Samples evenly from 0 to 1 inclusive. Example: 5 points give fractions 0, 0.25,
                // 0.5, 0.75 and 1.
                myLine.SetPosition(i, GetProjectilePosition(i / (float)(linePositions - 1)));
            }
        }
        else
        {

            DestroyPreviewIfNeeded();
        }
    }

    protected virtual void ShowExplosionPrediction(bool _isWizardTurn)
    {
        // Hazard tiles and damage previews appear only on the wizard's turn.
        if (_isWizardTurn)
        {
            ForEachTileInBlastRadius(targetPosition, _pos =>
            {
                Managers.TileSprite.PlaceTileSprite(Wizards.TileSprite.TileSpriteType.Hazard, _pos);
                Person p = Dev.LivingPersonAtPosition(_pos);

                if (p != null)
                {
                    PreviewDamageToTarget(p);
                }
            });
        }
    }

    protected virtual void PreviewDamageToTarget(Person _target)
    {
        _target.PreviewDamageAndKnockback(damage, knockback, targetPosition);
    }

    public override void ShowStatusItems(StatusItemList _statusItems)
    {
        if (!string.IsNullOrEmpty(applyCondition))
        {
            _statusItems.ShowStatusItem(Managers.StatusItems[applyCondition]);
        }
        base.ShowStatusItems(_statusItems);
    }

    /// <summary>
    /// Moves in a straight line toward a point half a unit above the target tile and adds height
    /// from throwCurve. Example: a distance of 10 with ratio 0.3 gives 3, which is capped to 2 by
    /// absoluteMaxHeight; a curve value of 1 at the midpoint lifts the projectile 2 units.
    /// </summary>
    private Vector3 GetProjectilePosition(float fraction)
    {
        Vector3 from = user.myMuzzle.transform.position;
        Vector3 to = targetPosition.AsVector3() + 0.5f * Vector3.up;
        float heightToReach = Vector3.Distance(from, to) * throwHeightRatio;
        heightToReach = Mathf.Min(absoluteMaxHeight, heightToReach);
        Vector3 flatPosition = Vector3.Lerp(from, to, fraction);
        float heightOffset = heightToReach * throwCurve.Evaluate(fraction);
        return flatPosition + Vector3.up * heightOffset;
    }

    public override void OnPredictedTurn()
    {
        base.OnPredictedTurn();
        StartAction(targetPosition);
    }

    /// <summary>
    /// targetPosition is kept even for an empty tile; plannedTarget is whoever is alive on that
    /// tile, or null.
    /// </summary>
    public override void TargetThisPosition(GridPosition _targetPosition)
    {
        base.TargetThisPosition(_targetPosition);
        targetPosition = _targetPosition;
        Person target = Dev.LivingPersonAtPosition(_targetPosition);
        if (target != null)
        {
            plannedTarget = target;
        }
        else
        {
            plannedTarget = null;
        }
    }

    public override void StartOfTurn()
    {
        base.StartOfTurn();
        startedAction = false;
    }

    public override bool PlanIsValid()
    {
        return base.PlanIsValid() && CanTargetPosition(targetPosition);
    }

    public override void CancelPlan()
    {
        // A cancel during the wind-up or while the projectile is in flight is ignored, so the
        // throw still lands.
        if (!startedAction && myProjectile == null)
        {
            base.CancelPlan();
            DestroyPreviewIfNeeded();
            targetPosition = GridPosition.NullGridPosition;
            plannedTarget = null;
            startedAction = false;
        }
    }

    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        if (_targetPosition == GridPosition.NullGridPosition)
        {
            return false;
        }

        // The tile must hold a living person listed among the user's hostile targets.
        if (!user.GetHostileTargetsList().Contains(Dev.LivingPersonAtPosition(_targetPosition)))
        {
            return false;
        }
        if (!Dev.NoWallsOrDoorsBetween(_fromPosition, _targetPosition))
        {
            return false;
        }
        return true;
    }

    void OnDestroy()
    {
        DestroyPreviewIfNeeded();
    }

    /// <summary>
    /// Unity's Destroy takes effect at the end of the frame; after that myLine compares equal to
    /// null, so CreatePreviewIfNeeded builds a new line.
    /// </summary>
    void DestroyPreviewIfNeeded()
    {
        if (myLine != null)
        {
            Destroy(myLine.gameObject);
        }
    }

    void CreatePreviewIfNeeded()
    {
        if (myLine == null)
        {
            // The line is parented to the user so it moves and is removed along with it.
            GameObject lineObject = Instantiate(linePrefab, user.transform.position, user.transform.rotation, user.transform);
            myLine = lineObject.GetComponent<LineRenderer>();
        }
    }

    public override void SaveData(IDataBlockRecorder _writer)
    {
        base.SaveData(_writer);

        _writer.WriteData(AbilityClassName + "TargetPosition", targetPosition);
    }

    public override void LoadData(DataBlock _data)
    {
        base.LoadData(_data);

        // A missing key loads as NullGridPosition, which makes PlanIsValid fail.
        targetPosition = _data.GetGridPositionValueOrDefault(AbilityClassName + "TargetPosition", GridPosition.NullGridPosition);
    }

    public override void FinishLoadingData()
    {
        base.FinishLoadingData();
        // Cleared after loading so a restored plan can still be cancelled.
        startedAction = false;
    }
}
