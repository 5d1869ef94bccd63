/*
 * Plans an enemy cone attack along one of four grid directions, marks the cone as hazard tiles on
 * the wizard's turn, and fires it on the predicted turn. The stored plan is the direction, not a
 * tile: TargetThisPosition derives it and fills targetedTiles from the user's cell, FixedUpdate
 * re-plans from it after the user is moved, and saving keeps only the direction, which
 * FinishLoadingData turns back into tiles. For the AI, RankTargetPosition scores one direction
 * from hostile, friendly and area terms, and RankSourcePosition and FindBestTargetPosition both
 * take the best of the four neighbouring directions, treating anything below 1 as no useful
 * attack.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Wizards.SaveSystem;

[CreateAssetMenu(menuName = "Abilities/Predicted Cone")]
public class PredictedCone : PredictedAbilitySO
{
    /// <summary>
    /// Tiles hit by the current plan, read by GameplayEffect and ShowPrediction;
    /// AddAffectedTilesToList replaces its contents and CancelPlan empties it.
    /// </summary>
    List<GridPosition> targetedTiles = new List<GridPosition>();
    /// <summary>
    /// Step direction of the plan, or NullGridPosition when nothing is planned; PlanIsValid,
    /// FixedUpdate, SaveData and SetTargetFromDirection all test for that null value.
    /// </summary>
    GridPosition targetDirection = GridPosition.NullGridPosition;
    /// <summary>
    /// User's cell at planning time, taken from the transform; FixedUpdate compares the current
    /// transform cell with it to notice that the user has been moved.
    /// </summary>
    GridPosition positionWhenPlanned = GridPosition.NullGridPosition;

    // THEORETICAL methods
    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        // The user's own cell is refused even though it trivially shares a line with itself.
        return Dev.PositionsAreIn4DirectionalLine(_targetPosition, _fromPosition)
            && _targetPosition != _fromPosition;
    }

    // PLANNING Methods
    public override void TargetThisPosition(GridPosition _targetPosition)
    {
        base.TargetThisPosition(_targetPosition);
        // Only the Normalized4Dir offset is kept, and later code adds it to the user's cell as a
        // single step, so targets at different distances in one direction give the same plan.
        targetDirection = GetDirectionVectorFromSourceAndTarget(user.gridPosition, _targetPosition);
        user.InstantFacePosition(_targetPosition);
        AddAffectedTilesToList(user.gridPosition, targetDirection, targetedTiles);
        // Recorded after the tiles so a later FixedUpdate sees the plan as matching the user's
        // current cell.
        positionWhenPlanned = user.transform.position.AsGridPosition();
    }

    protected override void StartAction(GridPosition _position)
    {
        base.StartAction(_position);
        Dev.Log("TargetTilesVectors", "UseOnPosition", _position);
        user.InstantFacePosition(_position);

        TriggerAnimation();
        CreateMuzzleStartEffect();

        PlayImmediateSound();
        // The shake lasts for the whole action.
        Managers.Camera.ScreenshakeByValues(.5f, actionDuration);
    }

    protected override void GameplayEffect(GridPosition _position)
    {
        base.GameplayEffect(_position);
        PlayUseSound();

        // Every person in Lists.People is checked, not only hostiles, so allies standing in the
        // cone are hit as well. The tiles are the ones fixed at planning, so whoever stands on
        // them now is hit.
        foreach (var _person in Lists.People)
        {
            if (targetedTiles.Contains(_person.transform.position.AsGridPosition()))
            {
                // Knockback is computed from the user's current world position.
                _person.TakeDamageAndKnockback(damage, knockback, user.transform.position, user);
            }
        }

        CreateMuzzleFlash();
        // The jolt follows the planned direction.
        Managers.Camera.ScreenJolt(targetDirection.AsVector3(), -3f, 1f);
    }

    public override int RankSourcePosition(GridPosition _sourcePosition)
    {
        // Return 0 if there are no enemies in any of the directions
        float _bestScore = 0f;
        // Each of the four neighbouring tiles is evaluated as a full cone from this source.
        Dev.ForEach4DirectionalAdjacentTile(_sourcePosition, (GridPosition _adjacentTile) =>
        {
            _bestScore = Mathf.Max(_bestScore, RankTargetPosition(_sourcePosition, _adjacentTile));
        });
        Dev.Log("WarlockMove", "User Position", user.transform.position);
        Dev.Log("CrushScore", "Ranked SourcePosition", _bestScore, (_sourcePosition));
        // RankTargetPosition lifts any cone containing a seen enemy to at least 1, so a best score
        // below 1 means no direction reaches a seen enemy.
        if (_bestScore < 1f)
        {
            return 0;
        }
        // Scales by the level size so the integer keeps the fractional tile bonus, e.g. best score
        // 2.3 with magnitude 10 gives 23.
        return Mathf.FloorToInt(_bestScore * Managers.Level.LevelBounds.size.magnitude);
    }

    private float RankTargetPosition(GridPosition _fromPosition, GridPosition _targetPosition)
    {
        // A fresh list keeps this evaluation from overwriting targetedTiles of the live plan.
        List<GridPosition> _applicableTargets = new List<GridPosition>();

        GridPosition _targetDirection = GetDirectionVectorFromSourceAndTarget(_fromPosition, _targetPosition);
        AddAffectedTilesToList(_fromPosition, _targetDirection, _applicableTargets);

        float _enemyPresenceWeight = 0;
        float _score = 0;
        float _scorePerEnemy = 2f;
        // Only hostiles the AI has seen count; each adds 2 and marks that an enemy is present.
        foreach (var _target in user.GetHostileTargetsList())
        {
            if (_target.SeenByAI)
            {
                GridPosition _targetPosOnGrid = _target.transform.position.AsGridPosition();
                if (_applicableTargets.Contains(_targetPosOnGrid))
                {
                    _score += _scorePerEnemy;
                    _enemyPresenceWeight = 1f;
                }
            }
        }
        Dev.Log("CrushScore", "Score after enemies", _score);
        // Each friendly in the cone costs 1, whether seen or not.
        float _friendlyValue = -1f;
        foreach (var _target in user.GetFriendlyTargetsList(false))
        {
            GridPosition _targetPosOnGrid = _target.transform.position.AsGridPosition();
            if (_applicableTargets.Contains(_targetPosOnGrid))
            {
                _score += _friendlyValue;
            }
        }
        Dev.Log("CrushScore", "Score after _friendly", _score);
        float _levelMagnitude = Managers.Level.LevelBounds.size.magnitude;
        // Each affected tile adds 1 over the level-size magnitude as a small bias toward larger
        // cones, e.g. magnitude 20 and 6 tiles adds 0.3.
        float _scorePerTileAffected = 1f / _levelMagnitude;
        _score += _scorePerTileAffected * _applicableTargets.Count;
        Dev.Log("CrushScore", "Score after _scorePerTileAffected", _score);
        // With any seen enemy the score never drops below 1, e.g. one enemy and three friendlies
        // gives 2 - 3 + 0.3 = -0.7, raised to 1.
        _score = Mathf.Max(_enemyPresenceWeight, _score);
        Dev.Log("CrushScore", "_score", _score);

        return _score;
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        GridPosition _currentPosition = user.transform.position.AsGridPosition();
        Dev.Log("NoSwapRetarget", targetDirection);
        // Re-aims only when a plan exists, the user has left the planned cell and no unit is
        // mid-action, so the cone keeps its direction from the new cell.
        if (targetDirection != GridPosition.NullGridPosition &&
            _currentPosition != positionWhenPlanned &&
            !Managers.Turn.GetUnitIsActing())
        {
            Dev.Log("NoSwapRetarget", "SetTargetFromDirection");
            // TargetThisPosition updates positionWhenPlanned, so this runs once per move rather
            // than every tick.
            SetTargetFromDirection();
        }
    }

    public override GridPosition FindBestTargetPosition(GridPosition _fromPosition)
    {
        float _bestScoreSoFar = 0f;
        GridPosition _bestPositionSoFar = GridPosition.NullGridPosition;

        Dev.ForEach4DirectionalAdjacentTile(_fromPosition, (GridPosition _adjacentSpot) =>
        {
            float _score = RankTargetPosition(_fromPosition, _adjacentSpot);
            // Strict comparison from 0 keeps the first of equal directions and never picks a
            // direction scoring 0 or less.
            if (_score > _bestScoreSoFar)
            {
                _bestScoreSoFar = _score;
                _bestPositionSoFar = _adjacentSpot;
            }
        });
        Dev.Log("WarlockMove", "Finished findbesttargetpos, best score", _bestScoreSoFar);
        // Same threshold as RankSourcePosition, so both agree on when no attack is worth planning.
        if (_bestScoreSoFar < 1f)
        {
            return GridPosition.NullGridPosition;
        }
        return _bestPositionSoFar;
    }

    public override bool PlanIsValid()
    {
        return targetDirection != GridPosition.NullGridPosition
            && targetedTiles.Count > 0
            && base.PlanIsValid();
    }

    public override void CancelPlan()
    {
        base.CancelPlan();
        targetedTiles.Clear();
        targetDirection = GridPosition.NullGridPosition;
    }

    public override void ShowPrediction(bool _isWizardTurn)
    {
        base.ShowPrediction(_isWizardTurn);
        // Hazard sprites and danger-grid marks are placed only on the wizard's turn.
        if (_isWizardTurn)
        {
            foreach (var _tile in targetedTiles)
            {
                Dev.Log("TargetTilesVectors", "marking position dangerous", _tile);
                Managers.TileSprite.PlaceTileSprite(Wizards.TileSprite.TileSpriteType.Hazard, _tile, displayName, description, 1f);
                Managers.DangerGrid.SetTileAsDangerous(_tile);
            }
        }
    }

    public override void OnPredictedTurn()
    {
        base.OnPredictedTurn();
        if (PlanIsValid())
        {
            UseInTargetDirection();
        }
    }

    // Private methods
    void SetTargetFromDirection()
    {
        if (targetDirection != GridPosition.NullGridPosition)
        {
            // The target is one step from the user's current cell, which rebuilds the tiles and
            // the planned position.
            TargetThisPosition(user.gridPosition + targetDirection);
        }
    }

    void AddAffectedTilesToList(GridPosition _origin, GridPosition _targetDirection, List<GridPosition> _list)
    {
        // Clearing first makes passing targetedTiles a replacement rather than an append.
        _list.Clear();
        GridPosition _direction = _targetDirection;

        foreach (var _tile in Dev.GetConeOfFire(_origin, _direction))
        {
            _list.Add(_tile);
        }
    }

    GridPosition GetDirectionVectorFromSourceAndTarget(GridPosition _fromPosition, GridPosition _targetPosition)
    {
        if (!Dev.PositionsAreIn4DirectionalLine(_fromPosition, _targetPosition))
        {
            // Only logs; the normalized offset is still returned and used.
            Dev.LogError("CrushHour target not in a 4-directional line", _fromPosition, _targetPosition);
        }
        return (_targetPosition - _fromPosition).Normalized4Dir();
    }
    void UseInTargetDirection()
    {
        // Uses the transform cell, the same source as positionWhenPlanned, rather than
        // user.gridPosition.
        GridPosition _position = user.transform.position.AsGridPosition() + targetDirection;
        StartAction(_position);
    }

    public override void SaveData(IDataBlockRecorder _writer)
    {
        base.SaveData(_writer);
        // Nothing is written without a plan; LoadData then reads the Dev.nullVector default and
        // leaves the direction null.
        if (targetDirection != GridPosition.NullGridPosition)
        {
            _writer.WriteData(AbilityClassName + "targetDirection", targetDirection.AsVector3());
        }
    }

    public override void LoadData(DataBlock data)
    {
        // Clears tiles and direction first so nothing from an earlier plan survives a load.
        CancelPlan();
        Vector3 _loadedVector;
        _loadedVector = data.GetVector3ValueOrDefault(AbilityClassName + "targetDirection", Dev.nullVector);
        if (_loadedVector != Dev.nullVector)
        {
            targetDirection = _loadedVector.AsGridPosition();
        }
    }

    public override void FinishLoadingData()
    {
        // Tiles are not saved; they are rebuilt here from the loaded direction and the user's
        // current cell.
        SetTargetFromDirection();
    }
}
