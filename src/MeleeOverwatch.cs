/*
 * Implements a melee overwatch that is armed by `CommitAbility` and stays armed until it strikes.
 * While armed, `OverwatchActive` gates two loops. `Update` paints overwatch sprites on the
 * adjacent tiles the user can melee, but only when no unit is acting. `FixedUpdate` watches those
 * tiles for hostile people: it halts a hostile on the tile, launches the attack there and disarms.
 * `GameplayEffect` then damages whoever is alive on the tile. The armed flag is saved and loaded.
 * AI placement picks the adjacent opening that faces the nearest hostile.
 */
using System.Collections.Generic;
using UnityEngine;
using Wizards;
using Wizards.Effects;
using Wizards.People;
using Wizards.SaveSystem;

[CreateAssetMenu(menuName = "Abilities/Melee Overwatch")]
public class MeleeOverwatch : AbilitySO
{
    [Header("Melee Overwatch")]
    private bool attackReady = false;

    #region Overrides that affect targeting
    /// <summary>
    /// Accepts every position, so targeting never limits where the overwatch can be committed.
    /// </summary>
    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        return true;
    }

    private bool CanMeleeTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        Person personAtTargetPosition = Dev.LivingPersonAtPosition(_targetPosition);
        return personAtTargetPosition != null && personAtTargetPosition != user && Dev.CanMeleeFromAndTo(_fromPosition, _targetPosition);
    }
    #endregion

    /// <summary>
    /// Every source position gets the same rank.
    /// </summary>
    public override int RankSourcePosition(GridPosition _position)
    {
        return 1;
    }

    public override void CommitAbility(GridPosition _position)
    {
        base.CommitAbility(_position);
        attackReady = true;
    }

    public override void Update()
    {
        base.Update();
        if(OverwatchActive() && !Managers.Turn.GetUnitIsActing())
        {
            foreach (var _overwatchPosition in GetOverwatchTiles())
            {
                // Sprites are re-placed each frame for as long as the overwatch stays active.
                Managers.TileSprite.PlaceTileSprite(Wizards.TileSprite.TileSpriteType.Overwatch, _overwatchPosition, displayName, description, 1f);
            }
        }
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        if (OverwatchActive())
        {
            foreach (var _overwatchPosition in GetOverwatchTiles())
            {
                Person myTarget = Dev.ListMemberAtPosition(_overwatchPosition, user.GetHostileTargetsList(true));
                if(myTarget != null)
                {
                    // The hostile is stopped on the overwatch tile before `StartAction` is aimed
                    // at that same tile, and the user turns to face it. `attackReady` is then
                    // cleared, so `OverwatchActive` is false from the next tick on.
                    myTarget.InterruptMovementAtPosition(_overwatchPosition.AsVector3());
                    StartAction(_overwatchPosition);
                    user.InstantFacePosition(_overwatchPosition);
                    TriggerAnimation();
                    attackReady = false;
                }
            }
        }
    }

    public override void SaveData(IDataBlockRecorder _writer)
    {
        base.SaveData(_writer);
        // `LoadData` reads the same key. It defaults to the current value, so a missing key leaves
        // the flag unchanged.
        _writer.WriteData(AbilityClassName + "AttackReady", attackReady);
    }
    public override void LoadData(DataBlock _data)
    {
        base.LoadData(_data);
        attackReady = _data.GetBoolValueOrDefault(AbilityClassName + "AttackReady", attackReady);
    }
    private bool OverwatchActive()
    {
        // All four conditions must hold: armed, alive, not moving, and the turn manager reporting
        // enemy overwatch.
        return attackReady && user.Alive() && !user.IsMoving && Managers.Turn.EnemyOverwatchActive();
    }

    /// <summary>
    /// Checks each offset in `Dev.eightDirections` from the user and keeps only the tiles the user
    /// can melee, so walls or other blockers can shrink the set.
    /// </summary>
    private List<GridPosition> GetOverwatchTiles()
    {
        List<GridPosition> toReturn = new List<GridPosition>();
        foreach (var _offset in Dev.eightDirections)
        {
            GridPosition candidatePos = user.gridPosition + _offset;
            if (Dev.CanMeleeFromAndTo(user.gridPosition, candidatePos))
            {
                toReturn.Add(candidatePos);
            }
        }
        return toReturn;
    }

    protected override void GameplayEffect(GridPosition _position)
    {
        Dev.Log("MeleeArrive", "ActivateOnPositionNow");
        // An empty tile, or a dead person, means no damage, sound or shake.
        Person myHitPerson = Dev.LivingPersonAtPosition(_position);
        if (myHitPerson != null)
        {
            myHitPerson.TakeDamageAndKnockback(damage, knockback, user.transform.position, user, false);
            user.PlaySound(impactSound);
            ScreenshakeOnUse();
            Managers.Time.ChangeTimeScale(0, 0, 1, 0.05f);
            if(user.allegiance == Allegiance.Enemies)
            {
                // Only enemy users broadcast `EnemyFired`, with the user as the payload.
                Managers.Message.SendMessage("EnemyFired", user);
            }
        }
    }

    public override GridPosition FindBestTargetPosition(GridPosition _fromPosition)
    {
        GridPosition bestOverwatchPos = GridPosition.NullGridPosition;
        //choose the overwatch opening with hostile targets closest to it
        float bestScore = float.MaxValue;
        foreach (var _offset in Dev.eightDirections)
        {
            var possibleDestination = _fromPosition + _offset;
            if (Dev.CanMeleeFromAndTo(_fromPosition, possibleDestination))
            {
                float score = DistToHostileInDirection(_fromPosition, _offset);
                // The first valid neighbour is always accepted, even when its score is
                // `float.MaxValue` because no hostile lies that way. So a valid neighbour is
                // returned whenever one exists, and `NullGridPosition` only when none is
                // meleeable.
                if (bestOverwatchPos == GridPosition.NullGridPosition || score < bestScore)
                {
                    bestOverwatchPos = possibleDestination;
                    bestScore = score;
                }
            }
        }
        return bestOverwatchPos;
    }

    /// <summary>
    /// Returns the ground distance to the nearest hostile within 22.5 degrees of `_direction`, or
    /// `float.MaxValue` if there is none. For example, a hostile at offset (2,1) is about 26.6
    /// degrees off (1,0) but about 18.4 degrees off (1,1), so it counts only for the diagonal.
    /// </summary>
    private float DistToHostileInDirection(GridPosition _position, GridPosition _direction)
    {
        float bestDist = float.MaxValue;
        foreach (var _hostile in user.GetHostileTargetsList(true))
        {
            var dir = _hostile.gridPosition - _position;
            if (Dev.GroundAngle(_direction, dir) < 22.5f)
            {
                bestDist = Mathf.Min(bestDist, Dev.GroundDistance(_position, _hostile.gridPosition));
            }
        }
        return bestDist;
    }
}
