/*
 * Implements an overwatch ability that watches one straight line of tiles from the user and shoots
 * the first target seen in it. A plan sets myDirection through TargetThisPosition or
 * CommitAbility, and GetMyTiles turns that direction into the watched tiles. Those tiles feed
 * prediction sprites, the danger grid and target detection. Each FixedUpdate advances the shot
 * timer, queues shootable targets found on those tiles into targetsToShoot, and fires at the head
 * of the queue when the cooldown allows. After a shot, unless CanShootAgain says otherwise, the
 * direction is cleared; StartOfTurn keeps it in lastTurnDirection so the next plan can reuse it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Wizards.People;
using Wizards;

[CreateAssetMenu(menuName = "Abilities/Overwatch")]
public class Overwatch : PredictedAbilitySO
{
    /// <summary>
    /// Minimum seconds between shots; also the time reported to the turn manager as the user acting
    /// after each shot.
    /// </summary>
    [Header("Overwatch")]
    public float timeBetweenShots = 0.2f;
    /// <summary>
    /// Targets detected on the watched tiles and waiting to be shot, in detection order;
    /// FireIfPossible always takes index 0.
    /// </summary>
    protected List<TargetableObject> targetsToShoot = new List<TargetableObject>();
    /// <summary>
    /// Targets already shot, which TargetIsShootable excludes; cleared at the end of every
    /// FixedUpdate and in StartOfTurn.
    /// </summary>
    protected List<TargetableObject> targetsAlreadyShot = new List<TargetableObject>();
    /// <summary>
    /// Seconds since the last shot, advanced in FixedUpdate. StartOfTurn sets it to
    /// timeBetweenShots so the first shot of a turn is not delayed, and -1 is the default when a
    /// save has no value.
    /// </summary>
    protected float timeSinceShot = -1;

    /// <summary>
    /// Watched direction; NullGridPosition means no plan, which makes both PlanIsValid and
    /// OverwatchActive false.
    /// </summary>
    protected GridPosition myDirection = GridPosition.NullGridPosition;
    /// <summary>
    /// Direction from the previous turn or the last shot, tried first by FindBestTargetPosition.
    /// </summary>
    private GridPosition lastTurnDirection = GridPosition.NullGridPosition;
    public GameObject beamObject;

    /// <summary>
    /// When true, TargetIsShootable only accepts a target while the target or the user is moving.
    /// </summary>
    protected virtual bool onlyShootMovingTargets => false;

    public override bool ExecutesInPredictedTurn => false;

    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        // Valid only when the target lies in a straight 4-directional line from the source and
        // that direction passes CanBeUsedInDirection.
        return Dev.PositionsAreIn4DirectionalLine(_fromPosition, _targetPosition)
           && CanBeUsedInDirection(_fromPosition, GetAttackDirectionFromPositionToPosition(_fromPosition, _targetPosition));
    }

    /// <summary>
    /// Returns the tile next to the source in the chosen direction. The previous direction wins if
    /// it is still usable. Otherwise each usable cardinal direction onto ground is scored by the
    /// shortest nav path from its adjacent tile to any hostile, and the lowest score wins: with
    /// north at 8 and east at 5, east is returned.
    /// </summary>
    public override GridPosition FindBestTargetPosition(GridPosition _fromPosition)
    {
        if (lastTurnDirection != null && CanBeUsedInDirection(_fromPosition, lastTurnDirection))
        {
            return _fromPosition + lastTurnDirection;
        }

        GridPosition bestPosition = null;
        float bestAggregateDist = float.MaxValue;
        foreach (GridPosition direction in Dev.cardinalDirections)
        {
            if (Dev.PositionIsOnGround(_fromPosition + direction) && CanBeUsedInDirection(_fromPosition, direction))
            {
                Dev.Log("PlanAtStart", "CanBeUsedInDirection");
                float directionTargetDist = float.MaxValue;
                foreach (Person _target in user.GetHostileTargetsList(true))
                {
                    Dev.Log("PlanAtStart", "_target", _target.displayName);
                    if (Dev.IsNavPathFromAndTo(_fromPosition.AsVector3() + direction.AsVector3(),
                                               _target.transform.position,
                                               out float _thisTargetDist,
                                               true,
                                               true,
                                               true))
                    {
                        Dev.Log("PlanAtStart", "_thisTargetDist", _thisTargetDist);
                        if (_thisTargetDist < directionTargetDist)
                        {
                            directionTargetDist = _thisTargetDist;
                        }
                    }
                }
                Dev.Log("PlanAtStart", "_direction", direction, "_directionTargetDist", Mathf.Round(directionTargetDist));
                // The null check makes the first usable direction the fallback even when no
                // hostile is reachable from it and its score stays at float.MaxValue.
                if (directionTargetDist < bestAggregateDist || bestPosition == null)
                {
                    bestPosition = _fromPosition + direction;
                    bestAggregateDist = directionTargetDist;
                    Dev.Log("PlanAtStart", "_direction", direction, "_bestTargetDist", Mathf.Round(bestAggregateDist));
                }
            }
        }

        // A score below float.MaxValue means at least one hostile was reachable from some
        // direction.
        if (bestAggregateDist < float.MaxValue)
        {
            return bestPosition;
        }

        // With no hostile reachable, the direction the user already faces is preferred; after that
        // comes the first usable direction, and null is returned when none is usable.
        if (CanBeUsedInDirection(_fromPosition, user.transform.forward.AsGridPosition()))
        {
            return _fromPosition + user.transform.forward.AsGridPosition();
        }

        return bestPosition;
    }

    /// <summary>
    /// Scores a source tile 1 if overwatch can be aimed in at least one cardinal direction from it,
    /// otherwise 0.
    /// </summary>
    public override int RankSourcePosition(GridPosition _sourcePosition)
    {
        int score = 0;
        foreach (GridPosition direction in Dev.cardinalDirections)
        {
            if (CanBeUsedInDirection(_sourcePosition, direction))
            {
                score = 1;
            }
        }
        return score;
    }

    /// <summary>
    /// Rejects a direction when a wall or door blocks the first step, or when any living person
    /// already stands on a tile GetMyTiles would watch, so a plan never starts with someone in the
    /// line.
    /// </summary>
    protected virtual bool CanBeUsedInDirection(GridPosition _fromPosition, GridPosition _direction)
    {
        if (!Dev.NoWallsOrDoorsBetween(_fromPosition, _fromPosition + _direction))
        {
            Dev.Log("PlanAtStart", "hit wall");
            return false;
        }
        foreach (Person person in Lists.People)
        {
            if (person.Alive() && PositionIsInOverwatch(person.gridPosition, _fromPosition, _direction))
            {
                Dev.Log("PlanAtStart", "hit wizard");
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Resets per-turn state. The current direction is moved into lastTurnDirection before being
    /// cleared, so overwatch stays inactive until a new plan sets it.
    /// </summary>
    public override void StartOfTurn()
    {
        base.StartOfTurn();

        targetsToShoot.Clear();
        targetsAlreadyShot.Clear();
        timeSinceShot = timeBetweenShots;
        lastTurnDirection = myDirection;

        myDirection = GridPosition.NullGridPosition;
        Dev.Log("OWPlanCancel", "dir set to null at start of turn");
    }

    public override void TargetThisPosition(GridPosition _position)
    {
        Dev.Log("ConeWatchTarget", "TargetThisPosition");
        // The base call cancels any existing plan before the new direction is stored.
        base.TargetThisPosition(_position);

        // The offset from the user's tile to the target is passed through Normalized4Dir, and
        // GetMyTiles steps along multiples of the result.
        myDirection = GetAttackDirectionFromPositionToPosition(user.gridPosition, _position);
        Dev.Log("OWPlanCancel", "dir set to", myDirection, "by getattackdir");
        user.InstantFacePosition(_position);
        PlayImmediateSound();

        // Marks every watched tile on the danger grid as soon as the plan is made, not only when
        // the prediction is shown.
        foreach (GridPosition tile in GetMyTiles(user.gridPosition, myDirection))
        {
            Managers.DangerGrid.SetTileAsDangerous(tile);
        }
    }

    protected GridPosition GetAttackDirectionFromPositionToPosition(GridPosition _fromPosition, GridPosition _targetPosition)
    {
        GridPosition direction = _targetPosition - _fromPosition;
        direction = direction.Normalized4Dir();
        return direction;
    }

    public override void OnLevelStart()
    {
        // Replaces the base best-position search: overwatch always starts the level aimed at the
        // tile in front of the user. CommitAbility pays for it, targets that tile and registers it
        // as the user's predicted ability.
        CommitAbility((user.transform.position + user.transform.forward).AsGridPosition());
    }

    public override void ShowPrediction(bool _isWizardTurn)
    {
        // Drawn only during the wizard turn, and tiles that are off the ground or have cover are
        // left unmarked.
        if (_isWizardTurn && ShouldDrawTileSprites())
        {
            foreach (GridPosition tile in GetMyTiles(user.gridPosition, myDirection))
            {
                if (Dev.PositionIsOnGround(tile) && !Dev.TheresCoverAt(tile))
                {
                    Managers.TileSprite.PlaceTileSprite(Wizards.TileSprite.TileSpriteType.Overwatch, tile, displayName, description);
                    Managers.DangerGrid.SetTileAsDangerous(tile);
                }
            }
        }
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();

        // The timer runs every physics step, whether or not overwatch is active.
        timeSinceShot += Time.fixedDeltaTime;

        Dev.Log("OverwatchShots", "OverwatchActive", OverwatchActive());

        // Detection runs before firing, so a target that entered the line during this step can be
        // shot in the same step.
        CheckForTargets();
        FireIfPossible();

        // While active, the user is held facing the watched direction and knockback is not allowed
        // to turn it.
        if (OverwatchActive())
        {
            Dev.Log("OWPlanCancel", user.displayName, "OW active, setting kb signal to false");
            user.InstantFacePosition(user.transform.position + myDirection.AsVector3());
            user.canBeTurnedByKnockbackSignal = false;
        }
        else
        {
            Dev.Log("OWPlanCancel", user.displayName, "OW INactive, mydir", myDirection);
            Dev.Log("KBTurn", "user.Alive()", user.Alive());
            Dev.Log("KBTurn", "user.IAmOnGround()", user.IAmOnGround());
            Dev.Log("KBTurn", "myDirection != null", myDirection != GridPosition.NullGridPosition);
            Dev.Log("KBTurn", "user.conditions.HasCondition(Stunned) == false", user.conditions.HasCondition("Stunned") == false);
            Dev.Log("KBTurn", "user.allegiance == Allegiance.Enemies && Managers.Turn.EnemyOverwatchActive() == false", user.allegiance == Allegiance.Enemies && !Managers.Turn.EnemyOverwatchActive());
            Dev.Log("KBTurn", "Managers.Turn.IsEnemyTurn()", Managers.Turn.IsEnemyTurn());
        }

        // Because this list is cleared every step, the already-shot exclusion lasts only for the
        // rest of the step in which the shot happened.
        targetsAlreadyShot.Clear();
    }

    protected bool ShouldDrawTileSprites()
    {
        // Wizards show their line whenever the plan is valid; enemies show it only while it would
        // actually fire.
        bool shouldDraw = PlanIsValid();
        if (user is Enemy)
        {
            shouldDraw = OverwatchActive();
        }
        return shouldDraw;
    }

    public override bool PlanIsValid()
    {
        return myDirection != GridPosition.NullGridPosition && base.PlanIsValid();
    }

    /// <summary>
    /// Needs a living, grounded, unstunned user with a direction. Enemies also need the turn
    /// manager's enemy overwatch switch. No overwatch is active during the enemy turn, whoever owns
    /// it, because the else branch also covers enemies that pass the switch.
    /// </summary>
    protected virtual bool OverwatchActive()
    {
        bool isActive = user.Alive() &&
                  user.IAmOnGround() &&
                  myDirection != GridPosition.NullGridPosition &&
                  user.conditions.HasCondition("Stunned") == false;
        if (user.allegiance == Allegiance.Enemies && !Managers.Turn.EnemyOverwatchActive())
        {
            isActive = false;
        }
        else if (Managers.Turn.IsEnemyTurn())
        {
            isActive = false;
        }
        return isActive;
    }

    /// <summary>
    /// Every person by default; a subclass that narrows this also changes which people stop
    /// GetMyTiles.
    /// </summary>
    protected virtual IEnumerable<TargetableObject> PotentialTargetsList()
    {
        return Lists.People;
    }

    public void CheckForTargets()
    {
        if (OverwatchActive())
        {
            // Targets are queued in tile order from the user outwards, so the nearest one is shot
            // first.
            foreach(GridPosition tile in GetMyTiles(user.gridPosition, myDirection))
            {
                foreach (TargetableObject target in Dev.SolidTargetsAtPosition(tile))
                {
                    if (TargetIsShootable(target))
                    {
                        OnDetectTarget(target);
                        Dev.Log("OverwatchShots", "adding", target.displayName);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A person whose physical state equals its cover state is never shootable. Any other target
    /// must pass the moving rule, be a potential target on the ground, not be queued or shot
    /// already, and have a clear shot from the user's tile.
    /// </summary>
    protected virtual bool TargetIsShootable(TargetableObject _targetHit)
    {
        Person personHit = _targetHit as Person;
        if (personHit != null && personHit.physicalState == personHit.coverString)
        {
            return false;
        }

        if (_targetHit != null)
        {
            if (!onlyShootMovingTargets || _targetHit.IsMoving || user.IsMoving)
            {
                if (PotentialTargetsList().Contains(_targetHit) && _targetHit.IAmOnGround() && targetsToShoot.Contains(_targetHit) == false && !targetsAlreadyShot.Contains(_targetHit))
                {
                    return Dev.ShooterCanHitVictimFrom(user, _targetHit, user.gridPosition, false);
                }
            }
        }

        return false;
    }

    protected virtual void OnDetectTarget(TargetableObject target)
    {
        targetsToShoot.Add(target);
    }

    /// <summary>
    /// Shoots only the head of the queue, and only once the cooldown has elapsed; shots by enemies
    /// are also announced as an EnemyFired message.
    /// </summary>
    public virtual void FireIfPossible()
    {
        Dev.Log("OverwatchNo", "FireIfPossible");
        if (OverwatchActive())
        {
            Dev.Log("OverwatchNo", "OverwatchActive");
            if (timeSinceShot >= timeBetweenShots && targetsToShoot.Count > 0)
            {
                Dev.Log("OverwatchNo", "timeSinceShot");
                Dev.Log("OverwatchShots", "ready to shoot");
                ShootTarget(targetsToShoot[0]);
                if (user.allegiance == Allegiance.Enemies)
                {
                    Managers.Message.SendMessage("EnemyFired", user);
                }
            }
        }
    }

    /// <summary>
    /// Applies damage with zero knockback from the user's position and plays the shot effects. It
    /// then moves the target from the queue to the shot list.
    /// </summary>
    protected virtual void ShootTarget(TargetableObject _target)
    {
        Managers.Events.SetColour(user.GetUIColour());
        Managers.Events.Log(user.displayName, "shot", _target.displayName, "on overwatch");
        _target.InstantFacePosition(user.transform.position);
        _target.TakeDamageAndKnockback(damage,
                                       0,
                                       user.transform.position,
                                       user,
                                       false);
        PlayUseSound();
        TriggerAnimation();
        CreateMuzzleFlash();
        ScreenshakeOnUse();
        CreateImpactEffectAt(_target.gridPosition);
        Dev.BreakWindowsBetweenGroundPositions(user.gridPosition, _target.gridPosition);
        if (beamObject != null)
        {
            Managers.Effects.CreateBeamFromGameObjectToPosition(beamObject, user.myMuzzle, _target.gridPosition.AsVector3() + Dev.bulletOffset);
        }
        Managers.Time.ChangeTimeScale(0.2f, 0.5f, 0.8f, 0.1f);
        Dev.Log("ConeWatch", "Shot", _target, "removing from shoot list and adding to shotlist");
        targetsToShoot.Remove(_target);
        targetsAlreadyShot.Add(_target);

        // Some abilities are single shots. Others, like an automatic OW, would need to loop through targetsToShoot and shoot each target they could hit.
        if (!CanShootAgain())
        {
            // Ends the watch: the direction is kept for the next plan and then cleared, so
            // OverwatchActive becomes false.
            lastTurnDirection = myDirection;
            myDirection = GridPosition.NullGridPosition;
            Dev.Log("OWPlanCancel", "dir set to null on shot");
        }

        // Restarts the cooldown, so the next shot waits timeBetweenShots.
        timeSinceShot = 0;

        Managers.Turn.UnitIsActingFor(timeBetweenShots);
    }

    protected virtual bool CanShootAgain()
    {
        return false;
    }

    /// <summary>
    /// Walks outward from the start one step at a time. It stops at the level edge, at a living
    /// person outside PotentialTargetsList when blocking is on, or at the first wall, door or
    /// shield between the start and the tile. From (0,0) with direction (1,0) and a wall between
    /// (2,0) and (3,0), it returns (1,0) and (2,0).
    /// </summary>
    protected virtual List<GridPosition> GetMyTiles(GridPosition _position, GridPosition _direction, bool _blockedByNonTarget=true)
    {
        var positions = new List<GridPosition>();
        for (int i = 1; i < Dev.maxDistanceInALevel; i++)
        {
            GridPosition nextPosition = _position + (_direction * i);
            if (Managers.Level.PositionIsInLevelBounds(nextPosition) == false)
            {
                return positions;
            }
            Person personHere = Dev.LivingPersonAtPosition(nextPosition);
            // With the default list every person is a potential target, so people never end the
            // line here and their tiles are included.
            if (_blockedByNonTarget && personHere != null && !PotentialTargetsList().Contains(personHere))
            {
                return positions;
            }
            if (Dev.NoWallsDoorsOrShieldsBetween(_position, nextPosition))
            {
                positions.Add(nextPosition);
                continue;
            }
            else
            {
                return positions;
            }
        }

        // Reached only when no stop condition fired within maxDistanceInALevel - 1 steps.
        Debug.LogWarningFormat("Overwatch.GetTiles({0}, {1}) hit Tools.maxDistanceInALevel without ending", _position, _direction);
        return positions;
    }

    /// <summary>
    /// Rebuilds the full tile list on every call.
    /// </summary>
    public bool PositionIsInOverwatch(GridPosition _checkPosition, GridPosition _fromPosition, GridPosition _direction, bool _blockedByNonTarget=true)
        => GetMyTiles(_fromPosition, _direction, _blockedByNonTarget).Contains(_checkPosition);

    public override void SaveData(Wizards.SaveSystem.IDataBlockRecorder _writer)
    {
        base.SaveData(_writer);
        // Keys carry the AbilityClassName prefix, matching the keys LoadData reads.
        _writer.WriteData(AbilityClassName + "Direction", myDirection);
        _writer.WriteData(AbilityClassName + "LastDirection", lastTurnDirection);
        _writer.WriteData(AbilityClassName + "TimeSinceShot", timeSinceShot);
    }

    public override void LoadData(Wizards.SaveSystem.DataBlock _data)
    {
        base.LoadData(_data);
        myDirection = _data.GetGridPositionValueOrDefault(AbilityClassName + "Direction", GridPosition.NullGridPosition);
        lastTurnDirection = _data.GetGridPositionValueOrDefault(AbilityClassName + "LastDirection", GridPosition.NullGridPosition);

        timeSinceShot = _data.GetFloatValueOrDefault(AbilityClassName + "TimeSinceShot", -1);

        // A loaded direction shorter than 0.9, such as a zero vector, is reset to NullGridPosition
        // and so counts as no plan.
        if (myDirection.AsVector3().magnitude < 0.9f)
        {
            myDirection = GridPosition.NullGridPosition;
            Dev.Log("OWPlanCancel", "dir set to null on Load");
        }
    }
}
