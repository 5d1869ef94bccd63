/*
 * Plans a melee chase in two phases. On its predicted turn the user walks up to a foresee-phase
 * distance toward a free tile beside its target and strikes on arrival if it can. After any Wizard
 * uses an ability, it queues a reaction that either strikes or steps up to the ability's range
 * closer. TargetThisPosition and PlanIsValid choose and refresh the goal tile, and
 * FindPositionAlongPathTo clips the path to a clear stopping tile for both phases. Five lazily
 * created path previews draw both phases on the Wizard's turn, and a hit sets usedThisTurn, which
 * blocks reactions and replanning until CommitAbility resets it.
 */
using Wizards;
using Wizards.Effects;
using Wizards.People;
using UnityEngine;
using System.Linq;

[CreateAssetMenu(menuName = "Abilities/ChaseMelee")]
public class ChaseMelee : PredictedAbilitySO, IReactionAbility
{
    [Header("Chase Melee")]
    [Tooltip("The maximum distance a Chaser can move for a reaction when ideal tiles are blocked")]
    public float maxReactionRange;
    /// <summary>
    /// Preferred path distance the user travels in the foresee phase; paths no longer than this end
    /// at the goal tile itself.
    /// </summary>
    public float forseeMoveRange;
    [Tooltip("The maximum distance a Chaser can move for foresee phase when ideal tiles are blocked")]
    public float maxForseeRange;
    /// <summary>
    /// Set by TriggerReaction when a Wizard uses an ability, and cleared once the reaction is
    /// performed, cancelled, or superseded by a valid plan on the predicted turn; it is the only
    /// state this class saves.
    /// </summary>
    private bool pendingReaction = false;
    /// <summary>
    /// Tile beside the planned target from which the user intends to strike; NullGridPosition means
    /// either that no move is needed or that no tile was found.
    /// </summary>
    private GridPosition plannedGoalPosition;
    /// <summary>
    /// Where the foresee-phase move actually stops: plannedGoalPosition clipped by
    /// FindPositionAlongPathTo to forseeMoveRange, equal to the goal itself when the goal is close
    /// enough.
    /// </summary>
    private GridPosition plannedMovePosition;

    private PathPreview myForeseeAttackPreview;
    private PathPreview myForeseeAttackPreviewOverlap;
    private PathPreview myForeseeMovePreview;
    private PathPreview myReactiveAttackPreview;
    private PathPreview myReactiveMovePreview;

    /// <summary>
    /// Lifts every preview 0.1 units above the user's transform.
    /// </summary>
    float pathPreviewHeight = .1f;

    /// <summary>
    /// Returning true makes the occupancy and target lookups in this class use people's previewed
    /// positions rather than their current ones.
    /// </summary>
    public override bool usePreviewOfTargetPosition {get {return true;}}
    public override bool canReplanOnPredictedTurn {get {return true;}}

    /// <summary>
    /// Created or taken from the pool on first access, parented to the user and raised by
    /// pathPreviewHeight; it stays null while there is no user. The other four previews follow the
    /// same pattern.
    /// </summary>
    public virtual PathPreview ForeseeAttackPreview
    {
        get
        {
            if (myForeseeAttackPreview==null && user!=null)
            {
                myForeseeAttackPreview = Dev.InstantiateOrPool(Managers.Effects.chaserForeseeAttack, user.transform).GetComponent<PathPreview>();
                myForeseeAttackPreview.transform.MoveY(pathPreviewHeight);
            }
            return myForeseeAttackPreview;
        }
    }
    public virtual PathPreview ForeseeAttackPreviewOverlap
    {
        get
        {
            if (myForeseeAttackPreviewOverlap==null && user!=null)
            {
                myForeseeAttackPreviewOverlap = Dev.InstantiateOrPool(Managers.Effects.chaserForeseeAttackOverlap, user.transform).GetComponent<PathPreview>();
                myForeseeAttackPreviewOverlap.transform.MoveY(pathPreviewHeight);
            }
            return myForeseeAttackPreviewOverlap;
        }
    }
    public virtual PathPreview ForeseeMovePreview
    {
        get
        {
            if (myForeseeMovePreview==null && user!=null)
            {
                myForeseeMovePreview = Dev.InstantiateOrPool(Managers.Effects.chaserForeseeMove, user.transform).GetComponent<PathPreview>();
                myForeseeMovePreview.transform.MoveY(pathPreviewHeight);
            }
            return myForeseeMovePreview;
        }
    }
    public virtual PathPreview ReactiveAttackPreview
    {
        get
        {
            if (myReactiveAttackPreview==null && user!=null)
            {
                myReactiveAttackPreview = Dev.InstantiateOrPool(Managers.Effects.chaserReactiveAttack, user.transform).GetComponent<PathPreview>();
                myReactiveAttackPreview.transform.MoveY(pathPreviewHeight);
            }
            return myReactiveAttackPreview;
        }
    }
    public virtual PathPreview ReactiveMovePreview
    {
        get
        {
            if (myReactiveMovePreview==null && user!=null)
            {
                myReactiveMovePreview = Dev.InstantiateOrPool(Managers.Effects.chaserReactiveMove, user.transform).GetComponent<PathPreview>();
                myReactiveMovePreview.transform.MoveY(pathPreviewHeight);
            }
            return myReactiveMovePreview;
        }
    }

    /// <summary>
    /// Subscribes TriggerReaction so each "WizardAbilityUsed" message can queue a reaction;
    /// OnDestroy removes the subscription.
    /// </summary>
    public override void OnInstantiateForPerson()
    {
        Managers.Message.StartListening<AbilitySO>("WizardAbilityUsed", TriggerReaction);
    }

    public override void CopySceneReferences(AbilitySO _oldAbility)
    {
        base.CopySceneReferences(_oldAbility);
        // Handing over the foresee previews and nulling them on the old ability keeps the old
        // instance's OnDestroy from pooling objects this one now owns.
        ChaseMelee oldAbility = _oldAbility as ChaseMelee;
        if (oldAbility!=null)
        {
            myForeseeAttackPreview = oldAbility.myForeseeAttackPreview;
            myForeseeMovePreview = oldAbility.myForeseeMovePreview;
            oldAbility.myForeseeAttackPreview = null;
            oldAbility.myForeseeMovePreview = null;
        }
        else
        {
            Dev.LogError("AbilitySO", "Tried to copy ChaseMelee ability, but old ability was NOT ChaseMelee");
        }
    }

    void OnDestroy()
    {
        Managers.Message.StopListening<AbilitySO>("WizardAbilityUsed", TriggerReaction);
        if (myForeseeAttackPreview!=null)
        {
            Dev.PoolIfPossible(myForeseeAttackPreview);
            myForeseeAttackPreview = null;
        }
        if (myForeseeMovePreview!=null)
        {
            Dev.PoolIfPossible(myForeseeMovePreview);
            myForeseeMovePreview = null;
        }
    }

    /// <summary>
    /// Any position is accepted here; TargetThisPosition only forms a plan when a person stands
    /// there.
    /// </summary>
    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _sourcePosition)
    {
        return true;
    }

    public void TriggerReaction(AbilitySO _ability)
    {
        // No reaction is queued after a hit this turn, and only abilities used by a Wizard trigger
        // one.
        if (!usedThisTurn)
        {
            if (_ability.user is Wizard)
            {
                pendingReaction = true;
            }
        }
    }

    public bool NeedToReact()
    {
        return pendingReaction;
    }

    public void CancelReaction()
    {
        pendingReaction = false;
    }

    /// <summary>
    /// Refreshes the plan first, because the target may have moved since the plan was formed.
    /// Strikes if already in melee reach of the target; otherwise moves toward the goal by at most
    /// range, the reaction-phase distance, searching out to maxReactionRange when tiles are
    /// blocked. The pending flag is cleared whether or not anything happens.
    /// </summary>
    public void PerformReaction()
    {
        if (!PlanIsValid())
        {
            UpdatePlan();
        }
        if (TargetIsTargetable() && Dev.CanMeleeFromAndTo(user.gridPosition, plannedTarget.gridPosition))
        {
            NotifyTargets(plannedTarget.gridPosition);
            StartAction (plannedTarget.gridPosition);
        }
        else if (plannedGoalPosition != GridPosition.NullGridPosition)
        {
            GridPosition closest = FindPositionAlongPathTo(user.gridPosition, plannedGoalPosition, false);
            if (closest != GridPosition.NullGridPosition)
            {
                if (user.classSO.useLivSpeedMultiplier)  //only time will slow for melee people
                {
                    PlayImmediateSound();
                    Managers.Time.ChangeTimeScale (.5f, .2f, .5f, 0f);
                }
                user.PathfindToPositionIfPossible (closest.AsVector3(), null);
            }
        }
        pendingReaction = false;
    }

    /// <summary>
    /// Prefers an enemy already in melee reach of _fromPosition. Otherwise it finds the nearest
    /// reachable attack tile beside any enemy and returns the enemy in reach of that tile, falling
    /// back to the tile itself, or NullGridPosition when no tile is reachable. Example: no enemy is
    /// adjacent, and the nearest free tile beside enemy E is T; PersonToAttack(T) finds E, so E's
    /// previewed position is returned.
    /// </summary>
    public override GridPosition FindBestTargetPosition(GridPosition _fromPosition)
    {
        Person enemy= PersonToAttack(_fromPosition);
        if (enemy != null)
        {
            return enemy.PreviewedGridPosition;
        }
        else
        {
            enemy = null;
            GridPosition foreseeMove = FindBestReactionMovePosition(_fromPosition);
            if (foreseeMove != GridPosition.NullGridPosition)
            {
                enemy = PersonToAttack(foreseeMove);
            }
            if (enemy != null)
            {
                return enemy.PreviewedGridPosition;
            }
            return foreseeMove;
        }
    }

    /// <summary>
    /// Checks every walkable tile beside each hostile's previewed position from which melee is
    /// possible, and keeps the one with the shortest complete nav path from _fromPosition. A tile
    /// holding the user still counts as free. Strict less-than keeps the first tile found when
    /// lengths are equal.
    /// </summary>
    private GridPosition FindBestReactionMovePosition(GridPosition _fromPosition)
    {
        GridPosition result = GridPosition.NullGridPosition;
        float closestDistance = float.MaxValue;
        UnityEngine.AI.NavMeshPath shortestPath = null;
        foreach (var enemy in user.GetHostileTargetsList(true))
        {
            Dev.ForEachAdjacentTile(enemy.PreviewedGridPosition, delegate (GridPosition tile){
                TargetableObject target = Dev.SolidTargetAtPosition(tile, usePreviewOfTargetPosition);
                if (Dev.PositionIsWalkableGround(tile))
                {
                    if (target==null || target == user)
                    {
                        if (Dev.CanMeleeFromAndTo(tile, enemy.PreviewedGridPosition))
                        {
                            UnityEngine.AI.NavMeshPath currentPath = Dev.FindPathFromAndTo(_fromPosition.AsVector3(), tile.AsVector3(), false, false, false);
                            // Partial or invalid paths are ignored, so an enemy walled off from
                            // the user contributes no tile.
                            if (currentPath.status == UnityEngine.AI.NavMeshPathStatus.PathComplete)
                            {
                                float length = currentPath.Length();
                                if (length<closestDistance)
                                {
                                    result = tile;
                                    closestDistance = length;
                                    shortestPath = currentPath;
                                }
                            }
                        }
                    }
                }
            });
        }
        return result;
    }

    /// <summary>
    /// Picks the tile where a move toward _toPosition should stop. The foresee phase uses
    /// forseeMoveRange and maxForseeRange; the reaction phase uses range and maxReactionRange. A
    /// path within the search range stops at _toPosition; a longer one is probed for clear ground,
    /// first backward and then forward, in 0.5 steps. Example: searchRange 3 and maxRange 4 probe
    /// 3, 2.5, 2, 1.5, 1, 0.5, then 3.5 and 4.
    /// </summary>
    private GridPosition FindPositionAlongPathTo(GridPosition _fromPosition, GridPosition _toPosition, bool _forForseePhase)
    {
        if (_fromPosition == GridPosition.NullGridPosition || _toPosition == GridPosition.NullGridPosition)
            return GridPosition.NullGridPosition;
        // Already at the goal, so no path query is needed.
        if (_fromPosition == _toPosition)
            return _toPosition;
        UnityEngine.AI.NavMeshPath pathToSpot = Dev.FindPathFromAndTo(_fromPosition.AsVector3(), _toPosition.AsVector3(), false, false, false);
        GridPosition closest = GridPosition.NullGridPosition;
        float searchRange = _forForseePhase ? forseeMoveRange : range;
        float maxRange = _forForseePhase ? maxForseeRange : maxReactionRange;

        if (pathToSpot!=null && pathToSpot.status == UnityEngine.AI.NavMeshPathStatus.PathComplete)
        {
            if (pathToSpot.Length()<=searchRange) //short path can stop at the end
            {
                closest = _toPosition;
            }
            else //else step along its path
            {
                float searchDist = searchRange;
                // Backing off first prefers stopping short of the search range over overshooting
                // it; the loop ends once searchDist drops to 0.
                while (closest == GridPosition.NullGridPosition && searchDist >0)
                {
                    var currentPoint = FindPosOnPath(pathToSpot, searchDist);
                    if (currentPoint!=GridPosition.NullGridPosition)
                    {
                        closest = currentPoint;
                    }
                    else
                    {
                        searchDist-=.5f;
                    }
                }
                // Only reached when nothing at or below the search range was clear; the forward
                // probe stops at maxRange.
                searchDist = searchRange + .5f;
                while (closest == GridPosition.NullGridPosition && searchDist <= maxRange)
                {
                    var currentPoint = FindPosOnPath(pathToSpot, searchDist);
                    if (currentPoint!=GridPosition.NullGridPosition)
                    {
                        closest = currentPoint;
                    }
                    else
                    {
                        searchDist+=.5f;
                    }
                }
            }
        }
        // A stop inside Seer overwatch is discarded, so the chaser stays put rather than moving
        // into it.
        if (SeerOverwatch.PositionIsInOverwatch(closest))
        {
            Dev.LogWarning("ChaseMelee", "Chase Melee would run into Seer Overwatch, choosing not to move");
            closest = GridPosition.NullGridPosition;
        }
        return closest;
    }

    /// <summary>
    /// Maps the point _range along the path to a grid tile and accepts it only if that tile is
    /// clear ground.
    /// </summary>
    private static GridPosition FindPosOnPath(UnityEngine.AI.NavMeshPath _path, float _range)
    {
        var currentPoint = Dev.GetPositionOnPath(_path, _range).AsGridPosition();
        if (Dev.PositionIsClearGround(currentPoint))
        {
            return currentPoint;
        }
        else
        {
            return GridPosition.NullGridPosition;
        }
    }

    /// <summary>
    /// Plans a chase only when a person stands on the target tile and some free tile beside it
    /// allows melee; otherwise no goal is set. The user's preview position moves to the foresee
    /// stop so that other predictions see where the user will be.
    /// </summary>
    public override void TargetThisPosition(GridPosition _targetPosition)
    {
        base.TargetThisPosition(_targetPosition);
        Person target = Dev.SolidTargetAtPosition(_targetPosition, usePreviewOfTargetPosition) as Person;
        if (target!=null)
        {
            GridPosition moveTo = FindBestMovePositionToAttackFrom(_targetPosition, user.gridPosition);
            if (moveTo != GridPosition.NullGridPosition)
            {
                plannedTarget = target;
                plannedGoalPosition = moveTo;
                SetPlannedMovePosition();
                user.SetPreviewPosition(plannedMovePosition.AsVector3()); //expecting chaser to move this turn
            }
        }
    }

    /// <summary>
    /// Among walkable tiles beside _targetPosition that are empty or hold the user and from which
    /// melee reaches it, returns the one with the shortest nav distance from _fromPosition. Ground
    /// distance is checked first so the nav query is skipped for tiles already farther than the
    /// best so far. The &lt;= comparisons let a later tile win a tie. Returns NullGridPosition when
    /// no tile qualifies.
    /// </summary>
    private GridPosition FindBestMovePositionToAttackFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        float closestDistanceSoFar = float.MaxValue;
        GridPosition result = GridPosition.NullGridPosition;
        Dev.ForEachAdjacentTile(_targetPosition, delegate (GridPosition _targetAdjacent)
        {
            TargetableObject target = Dev.SolidTargetAtPosition(_targetAdjacent, usePreviewOfTargetPosition);
            if (Dev.PositionIsWalkableGround(_targetAdjacent))
            {
                if (target==null || target == user)
                {
                    if (Dev.CanMeleeFromAndTo(_targetAdjacent, _targetPosition))
                    {
                        float groundDist = Dev.GroundDistance(_fromPosition, _targetAdjacent);
                        if (groundDist <= closestDistanceSoFar)
                        {
                            float navDist = Dev.FindNavDistanceFromAndTo(_fromPosition, _targetAdjacent, false, false);
                            if (navDist <= closestDistanceSoFar)
                            {
                                closestDistanceSoFar = navDist;
                                result = _targetAdjacent;
                            }
                        }
                    }
                }
            }
        });
        return result;
    }

    /// <summary>
    /// Runs after a chase move completes. The goal and stop are cleared. If the planned target is
    /// now in reach, the user strikes it; otherwise the user picks any hostile in reach and only
    /// turns to face it.
    /// </summary>
    public override void DoSomethingOnArrival()
    {
        base.DoSomethingOnArrival();
        plannedGoalPosition = GridPosition.NullGridPosition;
        plannedMovePosition = GridPosition.NullGridPosition;
        if (TargetIsTargetable() && Dev.CanMeleeFromAndTo(user.gridPosition, plannedTarget.gridPosition))
        {
            NotifyTargets(plannedTarget.gridPosition);
            StartAction(plannedTarget.gridPosition);
        }
        else
        {
            plannedTarget = PersonToAttack(user.gridPosition);
            if (plannedTarget != null)
            {
                user.TurnToFacePosition(plannedTarget.gridPosition);
            }
        }
    }

    /// <summary>
    /// Returns a hostile on a tile adjacent to _fromPosition that can be hit in melee from there;
    /// when several qualify, the last tile visited wins. Returns null when none qualifies.
    /// </summary>
    private Person PersonToAttack(GridPosition _fromPosition)
    {
        Person result = null;
        Dev.ForEachAdjacentTile(_fromPosition, delegate (GridPosition tile)
        {
            Person enemy = Dev.SolidTargetAtPosition(tile, usePreviewOfTargetPosition) as Person;
            if (enemy!=null && enemy!=user)
            {
                if (user.GetHostileTargetsList(true).Contains(enemy) && Dev.CanMeleeFromAndTo(_fromPosition, enemy.PreviewedGridPosition))
                {
                    result = enemy;
                }
            }
        });
        return result;
    }

    public override void CancelPlan()
    {
        base.CancelPlan();
        plannedTarget = null;
        plannedGoalPosition = GridPosition.NullGridPosition;
        plannedMovePosition = GridPosition.NullGridPosition;
    }

    protected override bool CanFormNewPlan()
    {
        return !usedThisTurn;
    }

    /// <summary>
    /// Besides checking validity, this repairs the plan in place. A missing goal is first set to
    /// the user's tile. If melee from the goal reaches the target's previewed position, the plan
    /// holds. Otherwise a new goal is chosen; if that goal equals the user's tile it is cleared, so
    /// OnPredictedTurn strikes from where the user stands. Returns false only when no attack tile
    /// exists or the basic checks fail.
    /// </summary>
    public override bool PlanIsValid()
    {
        if (!usedThisTurn && base.PlanIsValid() && plannedTarget!=null && TargetIsTargetable())
        {
            if (plannedGoalPosition == GridPosition.NullGridPosition)
            {
                plannedGoalPosition = user.gridPosition;
                SetPlannedMovePosition();
            }
            if (Dev.CanMeleeFromAndTo(plannedGoalPosition, plannedTarget.PreviewedGridPosition))
            {
                return true;
            }
            else
            {
                plannedGoalPosition = FindBestMovePositionToAttackFrom(plannedTarget.PreviewedGridPosition, user.gridPosition);
                SetPlannedMovePosition();
                if (plannedGoalPosition == GridPosition.NullGridPosition)
                {
                    return false;
                }
                else //if goal position is where user will end up or current position
                {
                    if (plannedGoalPosition == user.gridPosition)
                    {
                        plannedGoalPosition = GridPosition.NullGridPosition;
                        SetPlannedMovePosition();
                    }
                    return true;
                }
            }
        }
        else
            return false;
    }

    /// <summary>
    /// Derives the stop from the current goal using the foresee-phase ranges, so it is called after
    /// each change to plannedGoalPosition.
    /// </summary>
    private void SetPlannedMovePosition()
    {
        if (plannedGoalPosition != GridPosition.NullGridPosition)
        {
            plannedMovePosition = FindPositionAlongPathTo(user.gridPosition, plannedGoalPosition, true);
        }
        else
        {
            plannedMovePosition = GridPosition.NullGridPosition;
        }
    }

    /// <summary>
    /// A valid plan supersedes any pending reaction. If the foresee stop differs from the user's
    /// tile, the user moves there. The call passes the reaction-range stop as well, and falls back
    /// to the single-position call when the first one fails. Otherwise the user strikes the target
    /// from where it stands.
    /// </summary>
    public override void OnPredictedTurn()
    {
        base.OnPredictedTurn();
        if (PlanIsValid())
        {
            pendingReaction = false;
            if (plannedMovePosition != GridPosition.NullGridPosition && plannedMovePosition != user.gridPosition)
            {
                if (user.classSO.useLivSpeedMultiplier)  //only fast livs affect the time when they move towards their Melee position
                {
                    PlayImmediateSound();
                    Managers.Time.ChangeTimeScale (.1f, .2f, 1.4f, 0f);
                }
                GridPosition closestPathing = FindPositionAlongPathTo(user.gridPosition, plannedGoalPosition, false);
                if (!user.PathfindToPositionIfPossible (plannedMovePosition.AsVector3(), closestPathing.AsVector3(), this))
                {
                    user.PathfindToPositionIfPossible (plannedMovePosition.AsVector3(), this);
                }

            }
            else if (plannedTarget!=null)
            {
                NotifyTargets(plannedTarget.gridPosition);
                StartAction (plannedTarget.gridPosition);
            }
        }
    }

    /// <summary>
    /// Drawn only on the Wizard's turn while no unit is acting. If the target is already in reach,
    /// the reactive attack and damage preview are shown from the current tile. Otherwise the
    /// reactive move shows the reaction-phase stop, followed by one of two things. If the foresee
    /// stop is the goal, the foresee attack is shown (the overlap variant when the reaction stop
    /// already reaches the goal) with damage previewed from the goal. If not, the foresee move runs
    /// from the reaction stop to the foresee stop.
    /// </summary>
    public override void ShowPrediction(bool _isWizardTurn)
    {
        base.ShowPrediction(_isWizardTurn);
        if (_isWizardTurn && !Managers.Turn.GetUnitIsActing() && TargetIsTargetable())
        {
            if (Dev.CanMeleeFromAndTo(user.gridPosition, plannedTarget.PreviewedGridPosition))
            {
                ReactiveAttackPreview.Show(user.gridPosition, user.gridPosition, plannedTarget.PreviewedGridPosition, true, false, true);
                plannedTarget.PreviewDamageAndKnockback(damage, knockback, user.gridPosition);
            }
            else
            {
                GridPosition closestPathing = FindPositionAlongPathTo(user.gridPosition, plannedGoalPosition, false);
                ReactiveMovePreview.Show(user.gridPosition, closestPathing, closestPathing, true, false, true);
                if (plannedGoalPosition == plannedMovePosition)
                {
                    if (closestPathing == plannedGoalPosition)
                    {
                        ForeseeAttackPreviewOverlap.Show(closestPathing, plannedGoalPosition, plannedTarget.PreviewedGridPosition, false, false, false);
                    }
                    else
                    {
                        ForeseeAttackPreview.Show(closestPathing, plannedGoalPosition, plannedTarget.PreviewedGridPosition, false, false, false);
                    }
                    plannedTarget.PreviewDamageAndKnockback(damage, knockback, plannedGoalPosition);
                }
                else
                {
                    ForeseeMovePreview.Show(closestPathing, plannedMovePosition, plannedMovePosition, true, false, true);
                }
            }
            // Broadcasts the plan with the user as payload, then moves the user's preview position
            // to the foresee stop when one exists.
            Managers.Message.SendMessage("ChaserPlan", user);
            if (plannedMovePosition != GridPosition.NullGridPosition)
                user.SetPreviewPosition(plannedMovePosition.AsVector3());
        }
    }

    /// <summary>
    /// Checks the backing fields rather than the properties, since the getters would create a
    /// preview only to hide it.
    /// </summary>
    public override void ClearPrediction()
    {
        base.ClearPrediction();
        if (myForeseeAttackPreview != null)
        {
            ForeseeAttackPreview.Hide();
        }
        if (myForeseeAttackPreviewOverlap != null)
        {
            ForeseeAttackPreviewOverlap.Hide();
        }
        if (myForeseeMovePreview != null)
        {
            ForeseeMovePreview.Hide();
        }
        if (myReactiveAttackPreview != null)
        {
            ReactiveAttackPreview.Hide();
        }
        if (myReactiveMovePreview != null)
        {
            ReactiveMovePreview.Hide();
        }
    }

    protected override void StartAction(GridPosition _position)
    {
        base.StartAction(_position);
        // The user snaps to face the target before the animation starts.
        user.InstantFacePosition(_position);
        TriggerAnimation();
    }

    /// <summary>
    /// Hits only while a target is still planned; usedThisTurn then blocks further reactions and
    /// replanning this turn.
    /// </summary>
    protected override void GameplayEffect(GridPosition _position)
    {
        Dev.Log("Chaser", "committed");
        if (plannedTarget != null)
        {
            Dev.Log("Chaser", "attacking", plannedTarget);
            PlayUseSound();
            CreateMuzzleFlash();
            user.InstantFacePosition(_position);
            CreateImpactEffectAt(plannedTarget.gridPosition);
            plannedTarget.TakeDamageAndKnockback(damage, knockback, user.gridPosition, user);
            usedThisTurn = true;
        }
    }

    /// <summary>
    /// Resets per-turn state on commit: the cost is paid, the old target and reaction are dropped,
    /// this becomes the user's predicted ability, and usedThisTurn is cleared so that it can react
    /// and plan again.
    /// </summary>
    public override void CommitAbility(GridPosition _position)
    {
        PayForAbilityUse();
        plannedTarget = null;
        pendingReaction = false;
        user.predictedAbility = this;
        usedThisTurn = false;
    }

    public override void SaveData (Wizards.SaveSystem.IDataBlockRecorder _writer)
    {
        base.SaveData (_writer);
        // Only pendingReaction is written, under a key prefixed with AbilityClassName.
        _writer.WriteData (AbilityClassName + "PendingReaction", pendingReaction);
    }
    
    public override void LoadData(Wizards.SaveSystem.DataBlock _data)
    {
        base.LoadData (_data);
        pendingReaction = _data.GetBoolValueOrDefault(AbilityClassName + "PendingReaction");
    }

    public override void FinishLoadingData()
    {
        base.FinishLoadingData();
        // The goal and stop are not saved, so they are cleared after loading.
        plannedGoalPosition = null;
        plannedMovePosition = null;
    }
}
