/*
 * A predicted ability that plans a lane three tiles wide running from the user in one cardinal
 * direction, then launches a pooled CrushHourCar down it on its predicted turn. TargetThisPosition
 * records the direction, fills targetedTiles and notes the user's tile, and optionally spawns fire
 * on strips alongside the lane. ShowPrediction marks the lane tiles as hazardous. When the user is
 * moved, SetTargetFromDirection clears the fire and re-plans the same direction from the new tile.
 * Only the direction is saved, and FinishLoadingData rebuilds the rest of the plan from it.
 */
using System.Collections.Generic;
using UnityEngine;
using Wizards;
using Wizards.People;
using UnityEngine.Serialization;
using static ExtensionMethods;
using Wizards.SaveSystem;

[CreateAssetMenu(menuName = "Abilities/CrushHour")]
public class CrushHour : PredictedAbilitySO
{
    public GameObject carPrefab;

    public bool addFire;
    public GameObject fireObject;

    /// <summary>
    /// Lane tiles for the current plan. They are refilled in place by AddAffectedTilesToList.
    /// </summary>
    List<GridPosition> targetedTiles = new List<GridPosition>();
    /// <summary>
    /// A single-step cardinal vector while a plan exists, and NullGridPosition otherwise. Every
    /// method that re-plans, saves or fires checks it.
    /// </summary>
    GridPosition targetDirection = NullGridPosition;
    /// <summary>
    /// The user's tile when the plan was made. FixedUpdate compares against it to detect that the
    /// user has moved.
    /// </summary>
    GridPosition positionWhenPlanned = NullGridPosition;
    /// <summary>
    /// Fire objects spawned for the current plan. They are destroyed before each re-plan.
    /// </summary>
    List<GameObject> spawnedFire = new List<GameObject>();



    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
        {

        // Only tiles in the user's row or column count, and the user's own tile is excluded.
        return (Dev.PositionsAreIn4DirectionalLine(_targetPosition, _fromPosition) && _targetPosition != _fromPosition);
        }

        public override void TargetThisPosition (GridPosition _targetPosition)
    {
        base.TargetThisPosition(_targetPosition);



        // The direction is the normalised difference between the two positions. For example, a
        // target five tiles along +z gives one step along +z.
        targetDirection = GetDirectionVectorFromSourceAndTarget(user.gridPosition, _targetPosition);

        user.InstantFacePosition(_targetPosition);
        AddAffectedTilesToList(user.gridPosition, targetDirection, targetedTiles);


        positionWhenPlanned = user.transform.position.AsGridPosition();

        if (addFire)
        {
            List<GridPosition> fireTiles = new List<GridPosition>();
            AddFireTilesToList(user.gridPosition, targetDirection, fireTiles);
            foreach (GridPosition tile in fireTiles)
            {
                // Fire objects are parented to the level container rather than to the user.
                spawnedFire.Add(Instantiate(fireObject, tile.AsVector3(), Quaternion.identity, Managers.Level.levelContainer));
            }
        }
        
    }

    public override void OnLevelStart()
    {


        CommitAbility((user.transform.position + user.transform.forward).AsGridPosition());
    }




    protected override void StartAction(GridPosition _position)
    {
        base.StartAction(_position);

                        Dev.Log("TargetTilesVectors", "UseOnPosition", _position);
        user.InstantFacePosition(_position);
        TriggerAnimation();
        CreateMuzzleStartEffect();
        PlayImmediateSound();
        // The screen shake lasts for the ability's actionDuration.
        Managers.Camera.ScreenshakeByValues(0.5f, actionDuration);
    }

    protected override void GameplayEffect(GridPosition _position)
    {
        base.GameplayEffect(_position);

        PlayUseSound();

        CrushHourCar car = Dev.InstantiateOrPool(carPrefab).GetComponent<CrushHourCar>();
        car.owner = user;
        // The car starts one tile ahead of the user and travels along the planned direction. The
        // user is put on its ignore list so the car cannot hit its caster.
        car.transform.position = this.user.transform.position + targetDirection.AsVector3();
        car.transform.rotation = this.user.transform.rotation;
        car.damage = damage;
        car.knockback = knockback;
        car.impactSound = impactSound;
        car.directionVector = targetDirection.AsVector3();        
        car.targetsToIgnore.Add(user);

        CreateMuzzleFlash();

        Managers.Camera.ScreenJolt(targetDirection.AsVector3(), -3);



        if (user.allegiance == Allegiance.Enemies)
        {
            Managers.Message.SendMessage("EnemyFired", user);
        }
    }

    /// <summary>
    /// Scales the best lane score, which is 0 for a lane with no hostile, by the level's
    /// diagonal, so a lane with any seen hostile scores at least 1 and is not flattened by floor
    /// rounding.
    /// </summary>
    public override int RankSourcePosition(GridPosition _sourcePosition)
    {
        float bestScore = 0;

        Dev.ForEach4DirectionalAdjacentTile(_sourcePosition,
            (GridPosition _adjacentTile) =>
            {
                bestScore = Mathf.Max(bestScore, RankTargetPosition(_sourcePosition, _adjacentTile));
            });
        Dev.Log("WarlockMove", "User Position", user.transform.position);
        Dev.Log("CrushScore", "Ranked SourcePosition", bestScore, _sourcePosition);

        //this score is designed to be between 0 and 1, but ranking source positions goes further than that
        if(bestScore < 1) //if the score for a given position is less than 1, it's not scoring on anything.
        {
            return 0;
        }

        // The result gets a floor, so scaling by the level diagonal keeps fractional differences
        // in lane size. For example, with a diagonal of 20, a best lane score of 2.6 ranks as 52.
        return Mathf.FloorToInt(bestScore * Managers.Level.LevelBounds.size.magnitude);
        //gets 1 point per tile in the largest possible level 
    }
    /// <summary>
    /// Score is +2 per hostile seen by the AI and -1 per friendly in the lane, plus, when a seen
    /// hostile is in the lane, lane size divided by the level diagonal. Any seen hostile makes the result at least 1, even when
    /// friendlies cancel it out.
    /// </summary>
    float RankTargetPosition(GridPosition _fromPosition, GridPosition _targetPosition)
    {
        //positions targetted, calculated from scratch instead of using targetedTiles list
        List<GridPosition> targettedPositions = new List<GridPosition>();

        GridPosition direction = GetDirectionVectorFromSourceAndTarget(_fromPosition, _targetPosition);

        // The lane is rebuilt from scratch for each candidate direction, so the AI can score lanes
        // without touching the current plan.
        AddAffectedTilesToList(_fromPosition, direction, targettedPositions);


        float nonDamagingScore = 0;

        float score = 0;
        float wizardScore = 2f;
        foreach (Person target in user.GetHostileTargetsList(true))
        {
            if (target.SeenByAI)
            {

                GridPosition targetPosition = target.transform.position.AsGridPosition();
                if (targettedPositions.Contains(targetPosition))
                {
                    score += wizardScore;
                    // nonDamagingScore works both as a flag for "a seen hostile is in the lane"
                    // and as the score floor applied below.
                    nonDamagingScore = 1f;
                }
            }
        }
        Dev.Log("CrushScore", "Score after enemies", score);
        float friendlyScore = -1f;
        // Friendlies are counted whether or not they are seen by the AI.
        foreach (Person target in user.GetFriendlyTargetsList(false))
        {
            GridPosition targetPosition = target.transform.position.AsGridPosition();
            if (targettedPositions.Contains(targetPosition))
            {
                score += friendlyScore;
            }
        }
        Dev.Log("CrushScore", "Score after _friendly", score);

        // This is the magnitude of the level bounds' size vector, that is, its diagonal.
        float levelMinSize = Managers.Level.LevelBounds.size.magnitude;
        float scorePerTileAffected = 1 / levelMinSize;
        if (nonDamagingScore > 0)
        {
            score += scorePerTileAffected * targettedPositions.Count;
        }
        Dev.Log("CrushScore", "Score after _scorePerTileAffected", score);

        // Example: one seen hostile and three friendlies in a 30-tile lane with a diagonal of 20
        // give 2 - 3 + 1.5 = 0.5, which is raised to 1.
        score = Mathf.Max(nonDamagingScore, score);
        Dev.Log("CrushScore", "_score", score);

        return score;
    }




    public override void FixedUpdate()
    {
        base.FixedUpdate();

        GridPosition pos = user.transform.position.AsGridPosition();
        Dev.Log("NoSwapRetarget", targetDirection);
        // A re-plan happens only when a plan exists, the user's tile differs from the planned one
        // and no unit is acting. TargetThisPosition updates positionWhenPlanned, so each move
        // triggers a single re-plan.
        if (targetDirection != NullGridPosition && pos != positionWhenPlanned && !Managers.Turn.GetUnitIsActing())
        {
                        Dev.Log("NoSwapRetarget", "SetTargetFromDirection");
            SetTargetFromDirection();
        }
    }

    public override GridPosition FindBestTargetPosition(GridPosition _fromPosition)
    {
        float bestScoreSoFar = 0;
        GridPosition bestPositionSoFar = NullGridPosition;
        Dev.ForEach4DirectionalAdjacentTile(_fromPosition,
            (GridPosition _adjacentSpot) =>
            {
                float score = RankTargetPosition(_fromPosition, _adjacentSpot);
                // The comparison is strict, so the first of any tied directions is kept.
                if (score > bestScoreSoFar)
                {
                    bestScoreSoFar = score;
                    bestPositionSoFar = _adjacentSpot;
                }

            });
                Dev.Log("WarlockMove", "Finished findbesttargetpos, best score", bestScoreSoFar);
        
        // A score below 1 means no seen hostile is in any lane, so no target is returned.
        if (bestScoreSoFar < 1)
        {
            return NullGridPosition;
        }
        else
        {
            return bestPositionSoFar;
        }

    }


    public override void ReactToUserBeingMoved()
    {
        SetTargetFromDirection();
    }


    public override bool PlanIsValid()
    {
        // A plan also needs at least one walkable lane tile. A lane with none is invalid even when
        // a direction is set.
        return (targetDirection != NullGridPosition) && (targetedTiles.Count > 0 && base.PlanIsValid());
    }



    public override void CancelPlan()
    {
        base.CancelPlan();
        targetedTiles.Clear();
        targetDirection = NullGridPosition;
    }

    public override void ShowPrediction(bool _isWizardTurn)
    {
        base.ShowPrediction(_isWizardTurn);
        // Hazard tiles and danger marks are placed only when this is called for the wizards' turn.
        if(_isWizardTurn)
        {
            foreach (GridPosition tile in targetedTiles)
            {
                Dev.Log("TargetTilesVectors", "marking position dangerous", tile);

                Managers.TileSprite.PlaceTileSprite(Wizards.TileSprite.TileSpriteType.Hazard, tile, displayName, description);
                Managers.DangerGrid.SetTileAsDangerous(tile);
                
            }
        }
    }

    public override void OnPredictedTurn()
    {
        base.OnPredictedTurn();
        if (PlanIsValid())
        {
            // Fires from the user's current tile in the planned direction, not from
            // positionWhenPlanned.
            UseInTargetDirection();
        }
    }
    void SetTargetFromDirection()
    {
Dev.Log("CrushSaving", "SetTargetFromDirection");
        if (targetDirection != NullGridPosition)
        {
                Dev.Log("NoSwapRetarget", "targetDirection != null");
            Dev.Log("CrushSaving", "user", user);
            Dev.Log("CrushSaving", "user.transform.position", user.transform.position, "targetDirection.AsVector3()", targetDirection.AsVector3());;
            // Old fire has to go first because TargetThisPosition spawns a fresh set whenever
            // addFire is on.
            foreach (GameObject fire in spawnedFire)
            {
                if (fire != null)
                {
                    Destroy(fire);
                }
            }
            spawnedFire.Clear();
            TargetThisPosition(user.gridPosition + targetDirection); //this is dumb but avoids circularity
            Dev.Log("CrushSaving", "targeting");
        }
    }

    void AddAffectedTilesToList(GridPosition _origin, GridPosition _targetDirection, List<GridPosition> _list)
    {
        _list.Clear();

        // The lateral vector swaps the direction's x and z components. For example, a direction of
        // (0,1) gives (1,0), which is perpendicular to the lane.
        GridPosition lateralVector = new GridPosition(_targetDirection.z, _targetDirection.x);

                Dev.Log("TargetTilesVectors", "unitv", _targetDirection, "_lateralVector3", lateralVector);


        float maxDistanceInALevel = Mathf.RoundToInt(Dev.maxDistanceInALevel);
        // The walk steps outward from 1 up to the rounded maximum level distance, with that bound
        // excluded. It stops at the first centre tile outside the level bounds.
        for (float distanceFromCaster = 1; distanceFromCaster < maxDistanceInALevel; distanceFromCaster++)
        {

            GridPosition addedPosition = _origin + (int)distanceFromCaster * _targetDirection;

            if (Managers.Level.PositionIsInLevelBounds(addedPosition.AsVector3()))
            {
                for (int lateralMultiplier = -1; lateralMultiplier <= 1; lateralMultiplier++)
                {
                    // Each step adds the centre tile and its two side neighbours when they are
                    // walkable ground. Tiles that are not walkable are skipped, but the lane
                    // carries on past them.
                    AddPositionToListIfValid(addedPosition + lateralMultiplier * lateralVector, _list);
                }
            }
            else
            {
                Dev.Log("TargetTilesVectors", "Hit level bounds");
                break;
            }

        }

                        Dev.Log("TargetTilesVectors", "List at end of AddAffectedTilesToList", _list);
    }


    /// <summary>
    /// Uses the same walk as the lane but adds only tiles two steps to each side, giving strips
    /// that sit just outside the three-wide lane.
    /// </summary>
    void AddFireTilesToList(GridPosition _origin, GridPosition _targetDirection, List<GridPosition> _list)
    {
        _list.Clear();

        GridPosition lateralVector = new GridPosition(_targetDirection.z, _targetDirection.x);


        float maxDistanceInALevel = Mathf.RoundToInt(Dev.maxDistanceInALevel);
        for (float distanceFromCaster = 1; distanceFromCaster < maxDistanceInALevel; distanceFromCaster++)
        {

            GridPosition addedPosition = _origin + (int)distanceFromCaster * _targetDirection;

            if (!Managers.Level.PositionIsInLevelBounds(addedPosition.AsVector3()))
            {
                break;
            }

                AddPositionToListIfValid(addedPosition + -2 * lateralVector, _list);
            AddPositionToListIfValid(addedPosition + 2 * lateralVector, _list);
                

        }
    }

    GridPosition GetDirectionVectorFromSourceAndTarget(GridPosition _fromPosition, GridPosition _targetPosition)
    {
        if (!Dev.PositionsAreIn4DirectionalLine(_fromPosition, _targetPosition))
        {
            // A misaligned pair is only logged, and the normalised difference is still returned.
            Dev.LogError("CrushHour target not in a 4-directional line", _fromPosition, _targetPosition);
        }
        return (_targetPosition - _fromPosition).Normalized4Dir();
    }


    void AddPositionToListIfValid(GridPosition _position, List<GridPosition> _list)
    {
        if (Dev.PositionIsWalkableGround(_position))
        {
            // The person check only adds logging. Every walkable tile is added whether or not
            // someone is on it.
            if (Dev.LivingPersonAtPosition(_position) != null)
            {
                Dev.Log("TargetTilesVectors", "adding position", _position, "Person:", Dev.LivingPersonAtPosition(_position));
            }
            _list.Add(_position);
        }
    }

    void UseInTargetDirection()
    {
        GridPosition target = (user.transform.position.AsGridPosition() + targetDirection);
        StartAction(target);

    }



    public override void SaveData(IDataBlockRecorder _writer)
    {
        base.SaveData(_writer);
        if (targetDirection != NullGridPosition)
        {
            Dev.Log("CrushSaving", "saving", targetDirection.AsVector3());
            Dev.Log("CrushSaving", "user.transform.position", user.transform.position);

            // Only the direction is written, as a Vector3. The lane tiles and fire are rebuilt
            // after loading.
            _writer.WriteData(AbilityClassName + "targetDirection", targetDirection.AsVector3());
        }
        else
        {
            Dev.Log("CrushSaving", "not saving, null");
        }
    }

    public override void LoadData(DataBlock data)
    {
        // The existing plan is cleared first. A missing key returns Dev.nullVector and leaves no
        // plan.
        CancelPlan();

        Vector3 newValue = data.GetVector3ValueOrDefault(AbilityClassName + "targetDirection", Dev.nullVector);

        if (newValue != Dev.nullVector)
        {
            targetDirection = newValue.AsGridPosition();
                        Dev.Log("CrushSaving", "loaded", targetDirection);
        }
        else
        {
            Dev.Log("CrushSaving", "didn't load");
        }
    }

    public override void FinishLoadingData()
    {
        // Rebuilds the lane and fire from the loaded direction at the user's loaded tile. This
        // does nothing if no direction was loaded.
        SetTargetFromDirection();
    }
}
