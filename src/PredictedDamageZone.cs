/*
 * Plans a melee strike on a strip of three tiles: the orthogonally adjacent target tile and its
 * two neighbours across the direction of the strike. The plan is an offset from the user, so
 * TargetPosition follows the user wherever it is moved, and ReactToUserBeingMoved is left empty.
 * The AI first picks the direction whose strip covers the most server objectives, and only when
 * none does counts hostile people instead; RankSourcePosition reuses that same score. On the
 * predicted turn the action starts even when the strip is empty, and every solid target in it
 * takes damage and knockback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wizards.Interactive;
using Wizards.People;
using Wizards.SaveSystem;

[CreateAssetMenu(menuName = "Abilities/PredictedDamageZone")]
public class PredictedDamageZone : PredictedAbilitySO
{

    /// <summary>
    /// Offset from the user's cell to the target; NullGridPosition means no plan.
    /// </summary>
    GridPosition targetDirection;
    GridPosition TargetPosition
    {
        get
        {
            // Recomputed on each read from user.gridPosition, so the target moves with the user;
            // null when there is no plan.
            return targetDirection == GridPosition.NullGridPosition
                ? null
                : user.gridPosition + targetDirection;
        }
    }

    //Targeting methods
    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        // The target must share an edge with the source cell and have no wall or door in between.
        return _targetPosition != null &&
            _targetPosition != _fromPosition &&
            Dev.PositionsAreOrthogonallyAdjacent(_fromPosition, _targetPosition) &&
            Dev.NoWallsOrDoorsBetween(_fromPosition, _targetPosition);
    }

    public override GridPosition FindBestTargetPosition(GridPosition _fromPosition)
    {
        int _bestValue;
        return FindBestTargetPosition(_fromPosition, out _bestValue);
    }

    GridPosition FindBestTargetPosition(GridPosition _fromPosition, out int bestScore)
    {
        GridPosition _bestDir = null;
        bestScore = 0;
        // The server pass runs only when any server objectives exist.
        if (Lists.ServerObjectives.Count() > 0)
        {
            foreach (var _testDir in Dev.cardinalDirections)
            {
                GridPosition _testTilePosition = _fromPosition + _testDir;
                int _score = 0;

                Dev.Log("ServerSmash", "Checking dir", _testDir, "pos", _testTilePosition);

                List<GridPosition> _affectedTiles = new List<GridPosition>();

                ForEachTileInDamageZone(_fromPosition, _testTilePosition, (GridPosition _tile) =>
                {

                    _affectedTiles.Add(_tile);

                    Dev.Log("ServerSmash", "Affected tile", _tile);

                });

                foreach (var _server in Lists.ServerObjectives)
                {
                    if (_affectedTiles.Contains(_server.transform.position.AsGridPosition()))
                    {
                        Dev.Log("ServerSmash", "(Y) Server at", _server.transform.position.AsGridPosition(), "found in tiles");
                        // Each server in the strip is worth 10, and hostiles are counted only if
                        // no direction covers a server, e.g. a strip with one server beats a strip
                        // with three enemies.
                        _score += 10;
                    }
                    else
                    {
                        Dev.Log("ServerSmash", "(N) Server at", _server.transform.position.AsGridPosition(), "not found in tiles");
                    }
                }

                // Strict comparison keeps the first of equal directions in Dev.cardinalDirections
                // order.
                if (_score > bestScore)
                {
                    Dev.Log("ServerSmash", "<color=red>new best final score, for dir", _testDir, "score:</color>", _score);
                    bestScore = _score;
                    _bestDir = _testDir;
                }
            }
        }

        // Fallback: runs when no direction covered a server, or there are none.
        if (bestScore == 0)
        {
            foreach (var _testDir in Dev.cardinalDirections)
            {
                GridPosition _testTilePosition = _fromPosition + _testDir;
                int _score = 0;
                Dev.Log("ServerSmash", "Checking dir", _testDir, "pos", _testTilePosition);
                List<GridPosition> _affectedTiles = new List<GridPosition>();
                ForEachTileInDamageZone(_fromPosition, _testTilePosition, (GridPosition _tile) =>
                {


                    _affectedTiles.Add(_tile);
                    Dev.Log("ServerSmash", "Affected tile", _tile);

                });
                foreach (var _person in user.GetHostileTargetsList())
                {
                    if (_affectedTiles.Contains(_person.transform.position.AsGridPosition()))
                    {
                        Dev.Log("ServerSmash", "(Y) _person at", _person.transform.position.AsGridPosition(), "found in tiles");
                        _score++;
                    }
                    else
                    {
                        Dev.Log("ServerSmash", "(N) _person at", _person.transform.position.AsGridPosition(), "not found in tiles");
                    }
                }
                if (_score > bestScore)
                {
                    Dev.Log("ServerSmash", "<color=red>new best final score, for dir", _testDir, "score:</color>", _score);
                    bestScore = _score;
                    _bestDir = _testDir;
                }
            }
        }

        // A score of 0 means nothing worth hitting, so null is returned and RankSourcePosition
        // reports 0.
        if (bestScore > 0)
        {
            Dev.Log("ServerSmash", "<color=red>returning bestdir", _bestDir, " with score:</color>", bestScore);
            return _fromPosition + _bestDir;
        }
        return null;
    }

    // AI methods
    public override int RankSourcePosition(GridPosition _sourcePosition)
    {
        // Only the score from the out parameter is used; the tile is discarded.
        int _bestScore;
        FindBestTargetPosition(_sourcePosition, out _bestScore);

        return _bestScore;
    }

    protected override void StartAction(GridPosition _position)
    {
        base.StartAction(_position);
        TriggerAnimation();

        PlayImmediateSound();
    }
    public override void ReactToUserBeingMoved()
    {
        //Do nothing - go bonkers!
    }
    /// <summary>
    /// Calls the action on three tiles across the strike: target minus and plus Dev.z when the
    /// offset has no z part, otherwise target minus and plus Dev.x when it has no x part. If
    /// neither part is zero it logs an error and calls nothing. An all-zero offset takes the first
    /// branch.
    /// </summary>
    protected void ForEachTileInDamageZone(GridPosition _sourcePosition, GridPosition _targetPosition, Action<GridPosition> _action)
    {
        GridPosition _direction = _targetPosition - _sourcePosition;
        if (_direction.z == 0)
        {
            _action.Invoke(_targetPosition - Dev.z);
            _action.Invoke(_targetPosition);
            _action.Invoke(_targetPosition + Dev.z);
            return;
        }
        if (_direction.x == 0)
        {
            _action.Invoke(_targetPosition - Dev.x);
            _action.Invoke(_targetPosition);
            _action.Invoke(_targetPosition + Dev.x);
            return;
        }

        Dev.LogError("Predicted damage zone called on non-adjacent position (neither x nor z matched)");
    }

    protected override void GameplayEffect(GridPosition _position)
    {
        base.GameplayEffect(_position);
        ForEachTileInDamageZone(user.gridPosition, _position, (GridPosition tile) =>
        {

            // Empty tiles and non-solid objects are skipped; each hit plays the impact sound at
            // the target tile, so three hits play it three times.
            TargetableObject _target = Dev.SolidTargetAtPosition(tile);

            if (_target != null)
            {
                // Knockback is computed from the user's cell.
                _target.TakeDamageAndKnockback(damage, knockback, user.gridPosition, user);
                Managers.Sound.PlaySound(impactSound, _position.AsVector3(), SoundType.Gameplay);
            }
        });
    }

    //Display methods
    public override void ShowPrediction(bool _isWizardTurn)
    {
        base.ShowPrediction(_isWizardTurn);
        // PlanIsValid runs before anything reads TargetPosition, which is null without a plan.
        if (_isWizardTurn && PlanIsValid())
        {
            ForEachTileInDamageZone(user.gridPosition, TargetPosition, (GridPosition _pos) =>
            {
                Managers.TileSprite.PlaceTileSprite(Wizards.TileSprite.TileSpriteType.Hazard, _pos);
                Dev.Log("DangerPos", "setting", _pos, "to dangerous");
                Managers.DangerGrid.SetTileAsDangerous(_pos);

                // Living people in the strip also get a damage and knockback preview.
                Person _target = Dev.LivingPersonAtPosition(_pos);
                if (_target != null)
                {
                    _target.PreviewDamageAndKnockback(damage, knockback, user.gridPosition);
                }
            });
            user.InstantFacePosition(TargetPosition);
        }
    }

    public override void OnPredictedTurn()
    {
        base.OnPredictedTurn();
        //Main difference between this and the turret: an empty positon is legitimate target for a bash
        StartAction(TargetPosition);
    }

    public override void TargetThisPosition(GridPosition _targetPosition)
    {
        base.TargetThisPosition(_targetPosition);
        // Stored as an offset, not an absolute tile, which is what lets the plan follow the user.
        targetDirection = _targetPosition - user.gridPosition;
    }

    //Plan management methods -

    public override bool PlanIsValid()
    {
        return base.PlanIsValid() && CanTargetPosition(TargetPosition);
    }

    public override void SaveData(IDataBlockRecorder _writer)
    {
        base.SaveData(_writer);
        // Written even without a plan; LoadData falls back to NullGridPosition when the key is
        // absent.
        _writer.WriteData(AbilityClassName + "targetDirection", targetDirection);
    }

    public override void LoadData(DataBlock data)
    {
        targetDirection = data.GetGridPositionValueOrDefault(AbilityClassName + "targetDirection", GridPosition.NullGridPosition);
    }
}
