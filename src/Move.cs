/*
 * Provides the move ability. Its range comes from a frame cache over `GetRange` (poisoned, safe
 * level or configured range), with a small epsilon added. Targeting culls by ground distance,
 * substitutes a nearby entrance for a wizard standing in a corridor, rejects occupied and
 * disallowed corridor tiles, and then checks pathfinding distance. Highlights are computed as a
 * safe set and a danger-only set, kept in static storage keyed by user and position, and reset on
 * selection and when all units finish acting. Committing chooses whether pathfinding may cross
 * danger. Arrival starts a stop timer that `FixedUpdate` ticks until it calls
 * `OnMoveActionFinished`.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wizards;
using Wizards.Effects;
using Wizards.Interactive;
using Wizards.People;
using Wizards.SaveSystem;

[CreateAssetMenu(menuName = "Abilities/Move")]
public class Move : AbilitySO
{
    [Header("Move")]
    public float stopTime;

    public Wizards.TileSprite.TileSpriteType tileSprite;

    /// <summary>
    /// Lazily pooled under the user's transform and lifted by `pathPreviewHeight`. It stays null
    /// while there is no user.
    /// </summary>
    public PathPreview PathPreview
    {
        get
        {
            if (myPathPreview == null && user != null)
            {
                myPathPreview = Dev.InstantiateOrPool(Managers.Effects.movePreview, user.transform).GetComponent<PathPreview>();
                myPathPreview.transform.MoveY(pathPreviewHeight); 
            }
            return myPathPreview;
        }
    }
    private PathPreview myPathPreview;

    /// <summary>
    /// -1 means no countdown is running; `DoSomethingOnArrival` sets it to 0 to start one.
    /// </summary>
    private float secondsSinceArrival = -1;
    private float pathPreviewHeight = 0.1f;

    /// <summary>
    /// Built in `OnInstantiateForPerson`, so `Range` and `FloatRange` may only be read after that
    /// call.
    /// </summary>
    private FrameCache<float> rangeCache;

    private float Range => rangeCache.Value;

    

    //adding some epsilon because otherwise I can't generate a full range overlay for bless and other abilities that require moving to the same position
    private static readonly float moveEpsilon = 0.06f;
    /// <summary>
    /// For example, a range of 5 becomes 5.06, so a tile exactly 5 away survives small
    /// floating-point error.
    /// </summary>
    private float FloatRange => Range + moveEpsilon;
    public override void CopySceneReferences(AbilitySO _oldAbility)
    {
        // Hands the path preview over to the new instance and nulls it on the old one, so only one
        // Move holds it.
        base.CopySceneReferences(_oldAbility);
        Move oldMove = _oldAbility as Move;
        if(oldMove != null)
        {
            myPathPreview = oldMove.myPathPreview;
            oldMove.myPathPreview = null;
        }
        else
        {
            Dev.LogError("AbilitySO", "Tried to copy Move ability, but old ability was NOT Move");
        }
    }

    private float GetRange()
    {
        // Poison is checked first, so a poisoned user in a safe level still gets a range of 2.
        if (user.conditions.HasCondition("Poisoned"))
        {
            return 2;
        }
        else
        {
            if (Dev.LevelIsSafe())
            {
                return 100;
            }
            else
            {
                return range;
            }
        }
    }

    public override void OnInstantiateForPerson()
    {
        base.OnInstantiateForPerson();
        rangeCache = new FrameCache<float>(GetRange);
    }

    protected override bool highlightTargettablePositionsAsArea => true;


    #region Overrides that affect targeting
    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        // Uses current rather than predicted positions and ignores both kinds of danger.
        return CanTargetPositionFromWithPredictions(_targetPosition, _fromPosition, false, true, true);
    }
    private bool PositionIsCloseToDoor(GridPosition position)
    {
        return Lists.Doors.Any(door => Dev.MaxGridCoordDistance(door.gridPosition, position) < 2);
    }

    public virtual bool CanTargetPositionFromWithPredictions(GridPosition _targetPosition, GridPosition _fromPosition, bool _usePredictedPositions, bool _ignoreDanger = true, bool _ignoreEnemyDanger = true)
    {
        return CanTargetPositionFromWithPredictions(_targetPosition, _fromPosition, _usePredictedPositions, out _, _ignoreDanger, _ignoreEnemyDanger);
    }

    /// <summary>
    /// When the from position is corridor floor outside the green zone, this returns the wizard's
    /// nearest entrance instead. If there is no entrance, it falls back to the from position. The
    /// result is reused within the same frame for the same from position, so `NearestEntrance` runs
    /// at most once per frame per query origin.
    /// </summary>
    private GridPosition WizardReplaceCorridorFromPosition(Wizard _wiz, GridPosition _fromPosition)
    {
        if(cachedFrame != Time.frameCount || cachedFromPosition != _fromPosition || cachedReplacementPosition == GridPosition.NullGridPosition)
        {
            cachedFromPosition = _fromPosition;
            cachedReplacementPosition = _fromPosition;
            cachedFrame = Time.frameCount;
            if (Dev.PositionIsCorridorFloor(_fromPosition) && !Dev.PositionIsGreenZone(_fromPosition))
            {
                GridPosition bestEntrance = _wiz.NearestEntrance();
                if (bestEntrance != GridPosition.NullGridPosition)
                {
                    cachedReplacementPosition = bestEntrance;
                }
            }
        }
        
        return cachedReplacementPosition;
    }
    public virtual bool CanTargetPositionFromWithPredictions(GridPosition _targetPosition, GridPosition _fromPosition, bool _usePredictedPositions, out float navDistance, bool _ignoreDanger = true, bool _ignoreEnemyDanger = true)
    {
        // Every rejection path leaves `navDistance` at `float.MaxValue`.
        navDistance = float.MaxValue;

        Wizard myWizard = user as Wizard;
        bool isWizard = myWizard != null;
        if (isWizard)
        {
            _fromPosition = WizardReplaceCorridorFromPosition(myWizard, _fromPosition);
        }
        // A cheap straight-line check runs before any pathfinding.
        if (Dev.GroundDistance(_targetPosition, _fromPosition) > FloatRange)
        {
            return false;
        }

        if (_targetPosition == _fromPosition && isWizard)
        {
            // wizards should always prefer to move from one entrance to the other
            return false;
        }
        var target = Dev.SolidTargetAtPosition(_targetPosition, _usePredictedPositions);
        // The user's own body never blocks; any other solid target at the tile rejects it.
        if (target == user) target = null;
        if (target == null)
        {
            // Non-wizards can never end on corridor floor, and wizards can end there only inside
            // the green zone.
            if (Dev.PositionIsCorridorFloor(_targetPosition))
            {
                if (!isWizard)
                    return false;
                if (!Dev.PositionIsGreenZone(_targetPosition))
                    return false;
            }
            navDistance = Dev.FindNavDistanceFromAndTo(_fromPosition, _targetPosition, _ignoreDanger, _ignoreEnemyDanger, false);
            // Path length may exceed straight-line distance. With a range of 4, a tile 3 away in a
            // straight line but 4.1 away by path fails, while 4.05 passes against 4.06.
            return navDistance <= FloatRange;
        }
        return false;
    }
    #endregion

    /// <summary>
    /// Static, so every Move instance shares one highlight cache. The user and position fields
    /// decide whether it can be reused.
    /// </summary>
    private static HashSet<GridPosition> dangerHighlightPositions = new HashSet<GridPosition>();
    private static GridPosition cacheHighlightPosition = GridPosition.NullGridPosition;
    private static Person cacheHighlightUser = null;

    public override void HighlightPositionsTargetableWithAbility()
    {
        // `!cacheHighlightUser` relies on Unity's object truth test, so a destroyed user also
        // forces a rebuild.
        if (cacheHighlightPosition == GridPosition.NullGridPosition || cacheHighlightPosition != user.gridPosition || !cacheHighlightUser || cacheHighlightUser != user)
        {
            highlightPositions.Clear();
            dangerHighlightPositions.Clear();
            Managers.Level.ForEachValidPosition((_x, _z) =>
            {
                var pos = new GridPosition(_x, _z);
                // The first pass respects danger: these are the tiles reachable without crossing
                // it.
                if (CanTargetPositionFromWithPredictions(pos, user.gridPosition, false, false, true))
                {
                    highlightPositions.Add(pos);
                }
            });
            Managers.Level.ForEachValidPosition((_x, _z) =>
            {
                var pos = new GridPosition(_x, _z);
                // The second pass ignores danger. Tiles that pass only here are reachable solely
                // through danger and form the danger set.
                if (!highlightPositions.Contains(pos) && CanTargetPositionFromWithPredictions(pos, user.gridPosition, false))
                {
                    dangerHighlightPositions.Add(pos);
                }
            });

            // `highlightPositions` ends up holding all reachable tiles, while the danger subset
            // also receives its own sprite.
            highlightPositions.UnionWith(dangerHighlightPositions);
            
            cacheHighlightPosition = user.gridPosition;
            cacheHighlightUser = user;
        }
        if (dangerHighlightPositions.Count > 0)
        {
            Managers.TileSprite.PlaceTileSpriteArea(Wizards.TileSprite.TileSpriteType.MoveDanger, dangerHighlightPositions, null, null);
        }
        // This class returns true, so the per-tile branch runs only if a subclass overrides the
        // property.
        if (highlightTargettablePositionsAsArea)
        {
            if (highlightPositions.Count > 0)
            {
                Managers.TileSprite.PlaceTileSpriteArea(tileSprite, highlightPositions, null, null);
            }
        }
        else
        {
            foreach (var _validPosition in highlightPositions)
            {
                Managers.TileSprite.PlaceTileSprite(tileSprite, _validPosition, null, null, 1f);
            }
        }
        
    }

    #region WizardPrediction
    public override void WizardPreviewUseOnPosition(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        Wizard myWizard = user as Wizard;

        // The danger-avoiding test is tried first. Only if it fails is the danger-ignoring test
        // used, and that preview sets the fourth `Show` argument to true. If neither test passes,
        // no preview is shown.
        if(CanTargetPositionFromWithPredictions(_targetPosition, _fromPosition, false, false, true))
        {
            Managers.Cursor.Set(CursorManager.CursorType.action);
            PathPreview.Show(_fromPosition, _targetPosition, _targetPosition, false, myWizard != null, true);
            SignalAbilityUsePreview();
            myWizard?.PreviewEnemiesSeeingWizard();
        }else if (CanTargetPositionFromWithPredictions(_targetPosition, _fromPosition, false))
        {
            Managers.Cursor.Set(CursorManager.CursorType.action);
            PathPreview.Show(_fromPosition, _targetPosition, _targetPosition, true, myWizard != null, true);
            SignalAbilityUsePreview();
            myWizard?.PreviewEnemiesSeeingWizard();
        }
    }
    #endregion
    protected override void LogUse(GridPosition _position)
    {
        Managers.Events.Log(user.displayName, logVerb);
    }
    public override void DoSomethingOnArrival()
    {
        base.DoSomethingOnArrival();
        Managers.Turn.UnitIsActingFor(stopTime);
        // Starts the countdown that `TickTimers` advances.
        secondsSinceArrival = 0;
    }

    #region Executing Move
    public override void CommitAbility(GridPosition _position)
    {
        user.SetPreviewPosition(Dev.nullVector);
        PayForAbilityUse();
        StartAction(_position);
        Managers.Turn.UnitIsActingSignal();
        // Clears any countdown left over from a previous arrival.
        secondsSinceArrival = -1;
        Wizard myWizard = user as Wizard;

        bool canIgnoreDanger = true;
        bool canIgnoreEnemyDanger = true;
        
        if(myWizard != null)
        {
            // A wizard avoids danger whenever a safe path exists and may cross danger only when
            // there is no other way.
            if (CanTargetPositionFromWithPredictions(_position, user.gridPosition, false, false, true))
            {
                canIgnoreDanger = false;
            }
        }

        if (user?.classSO?.moveSelector?.avoidTilesHazardousToEnemies != null && user.classSO.moveSelector.avoidTilesHazardousToEnemies.HasTrueValue())
        {
            // Likewise, classes with `avoidTilesHazardousToEnemies` set avoid enemy-hazard tiles
            // only when an alternative path exists.
            if (CanTargetPositionFromWithPredictions(_position, user.gridPosition, false, true, false))
            {
                canIgnoreEnemyDanger = false;
            }
        }

        if (user.classSO.useLivSpeedMultiplier)
        {
            PlayImmediateSound();
            Managers.Time.ChangeTimeScale(0.5f, 0.2f, 0.5f, 0f);
        }
        user.PathfindToPositionIfPossible(_position.AsVector3(), this, canIgnoreDanger, canIgnoreEnemyDanger);
        Managers.Message.SendMessage("WizardAbilityUsed", this);
        if(user.classSO.character == CharacterNames.NavySeer)
        {
            Dev.Log("ZanMove", "zan moved from", user.gridPosition, _position);
            // The message name includes the level number, so level 3 sends "zanMoved3".
            Managers.Message.SendMessage("zanMoved" + Managers.Level.currentFile.GetLevelNumber(), null);
        }
        
    }
    #endregion

    public override bool IsAvailable()
    {
        if (Dev.LevelIsSafe())
        {
            // In a safe level the base availability checks and the range check are skipped.
            return user.IsAbleToAct() && user.CanUseAbility(this);
        }
        else
        {
            // Calls `GetRange` directly rather than the cache, so the value is always current.
            return base.IsAvailable() && GetRange() > 0;
        }
    }
    public override void OnSelected()
    {
        base.OnSelected();
        // Resetting the position sentinel forces the next highlight call to rebuild both sets.
        cacheHighlightPosition = GridPosition.NullGridPosition;
    }


    public override void AllUnitsCompletedActing()
    {
        base.AllUnitsCompletedActing();
        // Positions may have changed after all actions, so the highlight cache is invalidated.
        cacheHighlightPosition = GridPosition.NullGridPosition;
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        TickTimers();
    }

    protected virtual void TickTimers()
    {
        if (secondsSinceArrival != -1)
        {
            secondsSinceArrival += Time.fixedDeltaTime;
            // For example, with `stopTime` 0.5 and a fixed step of 0.02, this fires after roughly
            // 25 ticks. Resetting to -1 makes it fire once.
            if(secondsSinceArrival >= stopTime)
            {
                user.OnMoveActionFinished();
                secondsSinceArrival = -1;
            }
        }
    }

    protected override Wizards.TileSprite.TileSpriteType GetTileSpriteTypeForTargetPosition(GridPosition _targetPosition)
    {
        // Every target tile uses the same sprite type.
        return tileSprite;
    }

    #region Cache Nav
    /// <summary>
    /// Per-frame cache for `WizardReplaceCorridorFromPosition`. The null replacement value also
    /// forces a recompute.
    /// </summary>
    private GridPosition cachedFromPosition = GridPosition.NullGridPosition;
    private int cachedFrame = -1;
    private GridPosition cachedReplacementPosition = GridPosition.NullGridPosition;
    #endregion
}
