/*
 * Melee pounce built on Move. Committing sets the target, pays, and starts a morph timer. When
 * TickTimers sees the timer finish, StartMoving picks an adjacent tile to bite from and pathfinds
 * there. DoSomethingOnArrival then re-checks the target and starts the bite action, whose
 * GameplayEffect applies damage, knockback and conditions. The target and targetPosition fields
 * carry state between these steps, so SetTarget must run before StartMoving. The destination
 * search prefers tiles the danger grid does not mark and, among those, the shortest nav distance.
 */
using UnityEngine;
using UnityEngine.AI;
using Wizards;
using Wizards.Interactive;
using Wizards.People;





[CreateAssetMenu(menuName = "Abilities/DogPounce")]
public class DogPounce : Move
{
    /// <summary>
    /// Set at commit and again on arrival; it is null if no living person is on the tile by then.
    /// </summary>
    protected SaveableGameplayObject target;
    protected GridPosition targetPosition;

    /// <summary>
    /// Null whenever target is not a Person, as with the Intel targeted by DogIntelBite.
    /// </summary>
    Person humanTarget
    {
        get
        {
            return target as Person;
        }
    }
    protected virtual void SetTarget(GridPosition _position)
    {
        target = Dev.LivingPersonAtPosition(_position);
        targetPosition = _position;

        NotifyTargets(_position);
    }
    protected override void TickTimers()
    {
        if (morphTimer.Complete)
        {
            Dev.Log("DogIntel", "morph timer complete, starrt moving");
            StartMoving();
            // Stopping the timer right after starting to move keeps StartMoving from running again
            // on later ticks of the same commit.
            morphTimer.Stop();
        }
    }
    protected override void LogUse(GridPosition _position)
    {
        if (humanTarget != null)
        {
            Managers.Events.Log(user.displayName, logVerb, "on", humanTarget.displayName);
        }
    }
    public Condition conditionToApply;
    public override void CommitAbility(GridPosition _position)
    {
        SetTarget(_position);
        PlayImmediateSound();
        PayForAbilityUse();
        (user as DruidWizard)?.ChangeAllDruids(true);
        // Movement is deferred: nothing moves until this timer completes and TickTimers calls
        // StartMoving.
        morphTimer.SetAndStart(morphinTime);
        Dev.Log("PounceArrival", "CommitAbility");
        Dev.Log("DogIntel", "morph timer started", morphTimer.started);

        if (wizardUser != null)
        {
            Managers.Message.SendMessage("WizardAbilityUsed", this);
        }
    }
    protected void StartMoving()
    {
        Dev.Log("PounceArrival", "StartMoving");
        // The destination is recomputed from where the user stands now, rather than reusing the
        // preview result.
        GridPosition movePosition = MoveDestinationForTargetTile(targetPosition, user.gridPosition);
        var biteDistance = Mathf.RoundToInt(GridPosition.Distance(user.gridPosition, movePosition));
        Managers.Message.SendMessage("RabidBiteDistance", biteDistance.ToString());
        Dev.Log("DogIntel", "start moving target", targetPosition, "movedest", movePosition);
        // Already on a valid bite tile: skip pathfinding and act at once.
        if (movePosition == user.gridPosition)
        {
            // no need to move, already here
            Dev.Log("DogIntel", "already here");
            DoSomethingOnArrival();
            return;
        }
        bool success = user.PathfindToPositionIfPossible(movePosition.AsVector3(), this, false);
        // If the first attempt fails, the same destination is retried with the last argument set
        // to true.
        if (!success)
        {
            success = user.PathfindToPositionIfPossible(movePosition.AsVector3(), this, true);
        }
        Dev.Log("DogIntel", "pathfind if poss?", success);
    }


    public override void DoSomethingOnArrival()
    {
        Dev.Log("DogIntel", "DoSomethingOnArrival");

        Dev.Log("PounceArrival", "DoSomethingOnArrival");
        // we might have died on the way, in which case: nothing happens
        SetTarget(targetPosition);
        if (target != null)
        {
            Dev.Log("PounceArrival", "DoSomethingOnArrival target != null");
            StartAction(target.gridPosition);
        }

        // This runs whether or not a target remained, so the turn waits stopTime either way.
        Managers.Turn.UnitIsActingFor(stopTime);
    }
    protected override void StartAction(GridPosition _position)
    {
        Dev.Log("PounceArrival", "StartAction");
        base.StartAction(_position);
        user.TurnToFacePosition(target.gridPosition);
        TriggerAnimation();
        PlayUseSound();
        Managers.Turn.UnitIsActingSignal();
    }
    protected override void GameplayEffect(GridPosition _position)
    {
        Dev.Log("PounceArrival", "GameplayEffect");
        base.GameplayEffect(_position);

        user.InstantFacePosition(target.gridPosition);
        
        // humanTarget is non-null only when target is a Person, and DogIntelBite overrides this
        // method without calling it.
        humanTarget.TakeDamageAndKnockback(damage, knockback, user.gridPosition, user);
        if (conditionToApply != null)
        {
            (target as Person).conditions.AddCondition(conditionToApply.SaveName);
        }
        // Sedated with argument 1 is added only when both isRabidBite is set and the user has the
        // perk.
        if (isRabidBite && user.HasSpecialPerk("BiteSedative"))
        {
            (target as Person).conditions.AddCondition("Sedated", 1);
        }
    }
    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        Person _target = Dev.LivingPersonAtPosition(_targetPosition);

        // no dogs should... pounce themselves? undefined behaviour
        if (_target == null || _target == user)
        {
            Dev.Log("DogPounce", "No target");
            return false;
        }
        if (_target.conditions.HasCondition("Inorganic"))
        {
            return false;
        }

        if (MoveDestinationForTargetTile(_targetPosition, _fromPosition) == GridPosition.NullGridPosition)
        {
            Dev.Log("DogPounce", "No moveDest");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Two passes: first only tiles the danger grid does not mark, then any adjacent tile if the
    /// first pass found none. Returns NullGridPosition when both passes fail.
    /// </summary>
    protected GridPosition MoveDestinationForTargetTile(GridPosition _targetTile, GridPosition _fromTile)
    {
        GridPosition dest = MoveDestinationForTargetTile(_targetTile, _fromTile, true);
        if (dest == GridPosition.NullGridPosition)
        {

            dest = MoveDestinationForTargetTile(_targetTile, _fromTile, false);
        }
        return dest;
    }

    /// <summary>
    /// Scans tiles next to the target from which a melee hit is possible. The start tile wins
    /// outright. Other tiles are screened by straight-line distance against the best so far, then
    /// scored by nav distance. Example: a tile at straight distance 3 with nav distance 4 becomes
    /// best at 4, and a later tile at straight distance 5 is skipped, since 5 is not below 4.
    /// </summary>
    protected GridPosition MoveDestinationForTargetTile(GridPosition _targetTile, GridPosition _fromTile, bool _careAboutDanger)
    {
        GridPosition bestTile = GridPosition.NullGridPosition;
        float nearestDistance = float.MaxValue;

        Dev.ForEachAdjacentTile(_targetTile, (tile) =>
        {
            Dev.Log("DangerPos", "considering tile", tile, "is dangerous?",
                Managers.DangerGrid.TileIsDangerous(tile));
            if (!_careAboutDanger || !Managers.DangerGrid.TileIsDangerous(tile))
            {
                if (Dev.CanMeleeFromAndTo(tile, _targetTile))
                {
                    if (tile == _fromTile)
                    {
                        // Zero can never be beaten by a later tile, because distances are never
                        // negative.
                        nearestDistance = 0.0f;
                        bestTile = tile;
                    }
                    else if (GridPosition.Distance(tile, _fromTile) < nearestDistance)
                    {
                        Dev.Log("DogPounce", "tile", tile, "is new closest");
                        if (base.CanTargetPositionFromWithPredictions(tile, _fromTile, false, out float navDistance, false, true))
                        {
                            Dev.Log("DogPounce", "passed CanTarget");
                            if (navDistance < nearestDistance)
                            {
                                nearestDistance = navDistance;
                                bestTile = tile;
                            }
                        }
                        else
                        {
                            // Fallback call with the fifth argument true; its tile replaces the
                            // best only if its nav distance is also shorter.
                            if (base.CanTargetPositionFromWithPredictions(tile, _fromTile, false, out float navDistanceWithDanger, true, true)
                                && navDistanceWithDanger < nearestDistance)
                            {
                                nearestDistance = navDistanceWithDanger;
                                bestTile = tile;
                            }
                            Dev.Log("DogPounce", "failed CanTarget");
                        }
                    }
                }
            }
        });
        Dev.Log("DogPounce", "MoveDestinationForTargetTile returning", bestTile);
        return bestTile;
    }
    public override void WizardPreviewUseOnPosition(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        if (CanTargetPositionFrom(_targetPosition, _fromPosition))
        {
            GridPosition moveDestination = MoveDestinationForTargetTile(_targetPosition, _fromPosition);
            // The path is shown to the chosen bite tile, and the damage preview is then taken from
            // that tile instead of from the start position.
            PathPreview.Show(_fromPosition, moveDestination, _targetPosition, false);
            BaseWizardPreviewUseOnPosition(_targetPosition, moveDestination);
        }
    }
    public virtual void BaseWizardPreviewUseOnPosition(GridPosition _targetPosition, GridPosition _sourcePosition)
    {
        // Both positions must be real tiles, and the target must still be hittable from the bite
        // tile, before the cursor and the damage preview appear.
        if (_targetPosition != GridPosition.NullGridPosition
        && _sourcePosition != GridPosition.NullGridPosition && CanTargetPositionFrom(_targetPosition, _sourcePosition))
        {
            Managers.TileSprite.PlaceTileSprite(Wizards.TileSprite.TileSpriteType.Cursor, _targetPosition);
            Managers.Cursor.Set(CursorManager.CursorType.action);
            TargetableObject previewTarget = Dev.SolidTargetAtPosition(_targetPosition, false);
            if (previewTarget != null)
            {
                previewTarget.PreviewDamageAndKnockback(damage, knockback, _sourcePosition);
            }
        }

    }
    /// <summary>
    /// Targets are single tiles, not an area.
    /// </summary>
    protected override bool highlightTargettablePositionsAsArea { get { return false; } }
    public override void HighlightPositionsTargetableWithAbility()
    {
        // Only people are considered; each tile is marked if CanTargetPosition accepts it.
        foreach (Person p in Lists.People)
        {
            Dev.Log("DogPrev", "Person", p.displayName);
            // hmm. this doesn't check whether going INTO that tile is possible tho
            // we'll see
            if (CanTargetPosition(p.gridPosition))
            {
                Managers.TileSprite.PlaceTileSprite(Wizards.TileSprite.TileSpriteType.Target,
                                                        p.gridPosition);
            }
        }
    }
    /// <summary>
    /// Seconds between commit and the start of movement, passed to morphTimer.
    /// </summary>
    public float morphinTime;
    ManualTimer morphTimer = new ManualTimer(0, false);

    public bool isRabidBite;
}
