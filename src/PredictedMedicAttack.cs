/*
 * Medic ability that either revives a dead ally or, when canTargetHostiles is set, strikes a
 * hostile in melee, after walking to a tile next to the target within moveRange.
 * ResurrectTargetsList decides which corpses count. Player targeting (TargetThisPosition,
 * CanTargetPositionFrom) and AI choice (FindBestTargetPosition, RankSourcePosition) both use
 * FindBestMovePositionToAttackPositionFrom to pick the adjacent tile and its path distance. The
 * chosen tile and target are kept in movePosition and plannedTarget; OnPredictedTurn walks there,
 * DoSomethingOnArrival starts the action, and GameplayEffect either schedules the revival or deals
 * damage. Two lazily created path previews, one for revives and one for attacks, show the plan
 * during the wizard turn.
 */
using UnityEngine;
using Wizards.People;
using Wizards.Effects;
using System.Linq;
using Wizards.SaveSystem;
using System;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "Abilities/Predicted Medic Attack")]
public class PredictedMedicAttack : PredictedAbilitySO
{
    public int moveRange = 3;
    /// <summary>
    /// Adjacent tile chosen by TargetThisPosition; null until a target is set, and cleared again by
    /// CancelPlan.
    /// </summary>
    GridPosition movePosition = null;
    float pathPreviewHeight = 0.1f;
    [Header("Predicted Medic Attack")]
    public bool resurrectWithHalfHealth;
    public string resurrectAnimTrigger;
    public string resurrectLogVerb;
    /// <summary>
    /// Always true, so every target lookup in this class uses units' previewed positions rather
    /// than their current ones.
    /// </summary>
    public override bool usePreviewOfTargetPosition { get { return true; } }
    private PathPreview myPathPreview;
    /// <summary>
    /// Created on first access from the pooled melee preview prefab, parented to the user and
    /// lifted by pathPreviewHeight; returns null while there is no user.
    /// </summary>
    public PathPreview PathPreview
    {
        get
        {
            if (myPathPreview == null && user != null)
            {
                myPathPreview = Dev.InstantiateOrPool (Managers.Effects.meleePathPreview, user.transform).GetComponent<PathPreview>();
                myPathPreview.transform.MoveY(pathPreviewHeight);
            }
            return myPathPreview;
        }
    }

    private PathPreview myMedicPathPreview;
    /// <summary>
    /// Created lazily in the same way as PathPreview but from the medic preview prefab;
    /// ShowPrediction uses this one when the planned target is a corpse to revive.
    /// </summary>
    public PathPreview MedicPathPreview
    {
        get
        {
            if (myMedicPathPreview == null && user != null)
            {
                myMedicPathPreview = Dev.InstantiateOrPool (Managers.Effects.medicPathPreview, user.transform).GetComponent<PathPreview>();
                myMedicPathPreview.transform.MoveY(pathPreviewHeight);
            }
            return myMedicPathPreview;
        }
    }
    public float resurrectDelay;
    public bool canTargetHostiles;

    /// <summary>
    /// Hands both preview objects to the new ability instance and nulls them on the old one, so the
    /// old instance's OnDestroy does not pool a preview the new one still uses.
    /// </summary>
    public override void CopySceneReferences(AbilitySO _oldAbility)
    {
        base.CopySceneReferences(_oldAbility);
        PredictedMedicAttack _oldPredictedAbility = _oldAbility as PredictedMedicAttack;
        if (_oldPredictedAbility != null)
        {
            myPathPreview = _oldPredictedAbility.myPathPreview;
            myMedicPathPreview = _oldPredictedAbility.myMedicPathPreview;
            _oldPredictedAbility.myPathPreview = null;
            _oldPredictedAbility.myMedicPathPreview = null;
        }
        else
        {
            Dev.LogError("AbilitySO", "Tried to copy PredictedMedicAttack ability, but old ability was NOT PredictedMedicAttack");
        }
    }

    public override void CommitAbility(GridPosition _position)
    {
        base.CommitAbility(_position);
        Dev.Log("MedicCover", "Medic commit");

        Wizards.People.Enemy _enemyUser = user as Wizards.People.Enemy;
        _enemyUser.UseTakeCoverIfWeHaveIt();
    }

    /// <summary>
    /// Empty while the user is Confused or Rabid, which blocks reviving entirely. Otherwise yields
    /// dead members of the user's own allegiance other than the user, skipping Inorganic ones and
    /// any lying on ground that is not clear. Each call builds the sequence anew, so it reflects
    /// conditions at that moment.
    /// </summary>
    IEnumerable<Person> ResurrectTargetsList()
    {
        if (user.conditions.HasCondition("Confused") || user.conditions.HasCondition("Rabid"))
        {
            return Enumerable.Empty<Person>();
        }
        else
        {
            return Lists.DeadPeopleOfAllegiance(user.allegiance)
                 .Where(p => p != user && !p.conditions.HasCondition("Inorganic") && Dev.PositionIsClearGround(p.gridPosition));
        }
    }

    /// <summary>
    /// Hostiles count only when canTargetHostiles is set; revivable corpses always count.
    /// </summary>
    bool CanTargetUnit(TargetableObject _unit)
    {
         return (user.GetHostileTargetsList(true).Contains(_unit) && canTargetHostiles) || ResurrectTargetsList().Contains(_unit);
    }

    protected override bool TargetIsTargetable()
    {
        return plannedTarget != null && CanTargetUnit(plannedTarget);
    }
    /// <summary>
    /// True only when the unit at the target position is targetable and at least one adjacent tile
    /// can be reached from _fromPosition within moveRange.
    /// </summary>
    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        //Did we click a valid unit?
        TargetableObject _targetAtPosition = GetTargetAtPosition(_targetPosition);
        float _distance;
        bool _noMovePosition = FindBestMovePositionToAttackPositionFrom (_targetPosition, _fromPosition, out _distance) == null;
        if (CanTargetUnit(_targetAtPosition) && !_noMovePosition)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// A revivable corpse on the tile wins; only when there is none does it fall back to the solid
    /// target there, using previewed positions.
    /// </summary>
    TargetableObject GetTargetAtPosition(GridPosition _targetPosition)
    {
        TargetableObject _targetAtPosition = Dev.ListMemberAtPosition<Person>(_targetPosition, ResurrectTargetsList());
        if (_targetAtPosition == null)
        {
            _targetAtPosition = Dev.SolidTargetAtPosition(_targetPosition, usePreviewOfTargetPosition);
        }
        return _targetAtPosition;
    }

    /// <summary>
    /// Scans the tiles next to the target and returns the one with the shortest nav distance from
    /// _fromPosition, at most moveRange, or null if none qualifies. _distance receives that
    /// distance, or moveRange when nothing is found. Melee must be possible from the tile to the
    /// target. Example: with moveRange 3 and reachable neighbours at 2.5 and then 2, the result is
    /// the tile at 2 with _distance 2. Ties go to the later tile because of the &lt;= test.
    /// </summary>
    GridPosition FindBestMovePositionToAttackPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition, out float _distance)
    {
        float _closestDistanceSoFar = moveRange;
        GridPosition _result = null;
        Dev.ForEachAdjacentTile(_targetPosition, (GridPosition _targetAdjacent) =>
        {
            TargetableObject _victim = Dev.SolidTargetAtPosition(_targetAdjacent, usePreviewOfTargetPosition);
            bool _moveAdjacentPositionIsClear = true;
            Dev.Log("NoZeroPath", "abs distance", GridPosition.Distance(user.gridPosition, _targetAdjacent));
            if (_victim == null)
            {
                Dev.Log("NoZeroPath", "Nothing in the way");
                // The flag ends up false exactly when the tile is empty or holds only the user,
                // and the check below requires it to be false, so only those tiles become
                // candidates.
                _moveAdjacentPositionIsClear = false;
            }
            if (_victim == user)
            {
                Dev.Log("NoZeroPath", "Only I am in the way");
                _moveAdjacentPositionIsClear = false;
            }

            // The cheap ground distance is tested first, so the costlier nav-distance search runs
            // only for tiles that could still beat the current best.
            if (!_moveAdjacentPositionIsClear && Dev.CanMeleeFromAndTo(_targetAdjacent, _targetPosition) && Dev.GroundDistance(_fromPosition, _targetAdjacent) <= _closestDistanceSoFar)
            {
                float _moveDistance = Dev.FindNavDistanceFromAndTo(_fromPosition, _targetAdjacent, true, true, false);
                Dev.Log("NoZeroPath", "_moveDistance", _moveDistance);
                if (_moveDistance <= _closestDistanceSoFar)
                {
                    Dev.Log("NoZeroPath", "is a candidate");
                    Dev.Log("MeleePaths", "adjacent spot", _targetAdjacent.x, _targetAdjacent.z, "distance", _moveDistance);
                    _closestDistanceSoFar = _moveDistance;
                    _result = _targetAdjacent;
                }
            }
        });
        Dev.Log("MeleePaths", "done");
        _distance = _closestDistanceSoFar;
        return _result;
    }

    /// <summary>
    /// Scores a source position for AI planning. It returns 0 when nothing can be reached,
    /// otherwise 1 plus a hundred times the distance left within moveRange. Example: moveRange 3
    /// and a best distance of 1.5 give 1 + 150 = 151. A target exactly at moveRange still scores 1,
    /// which ranks above unreachable.
    /// </summary>
    public override int RankSourcePosition(GridPosition _position)
    {
        float _distance;
        // scoringOnly stops FindBestTargetPosition from claiming a corpse in the resurrection
        // planner while positions are only being scored; the finally block resets it even if the
        // search throws.
        scoringOnly = true;
        GridPosition _bestTargetPosition;
        try
        {
            _bestTargetPosition = FindBestTargetPosition(_position, out _distance);
        }
        finally
        {
            scoringOnly = false;
        }
        bool _cantHit = _bestTargetPosition == null;
        if (_cantHit)
        {
            return 0;
        }
        else
        {
            return 1 + Mathf.RoundToInt((moveRange - _distance) * 100);
        }
    }

    /// <summary>
    /// True only while RankSourcePosition is running its search.
    /// </summary>
    private bool scoringOnly;

    public override GridPosition FindBestTargetPosition (GridPosition _fromPosition)
    {
        float _distance;
        return FindBestTargetPosition(_fromPosition, out _distance);
    }
    /// <summary>
    /// Corpses take priority. Among dead allies not yet claimed by another medic and with a
    /// reachable adjacent tile, the one with the highest maxHealth wins, and among equal maxHealth
    /// the closer one wins. Only when no corpse is chosen, and only if canTargetHostiles is set,
    /// are live AI-seen hostiles considered. Returns the target's previewed grid position or null,
    /// with the travel distance in _distance (moveRange when nothing is found).
    /// </summary>
    GridPosition FindBestTargetPosition (GridPosition _fromPosition, out float _distance)
    {
        GridPosition _currentTarget = null;
        Person _targetPerson = null;
        float _currentDistance = moveRange;
        int _currentHealth = 0;
        foreach (Person _deadFriend in ResurrectTargetsList())
        {
            float thisDistance;
            // The maxHealth test drops corpses weaker than the current pick before any pathing is
            // done. Example: after picking a corpse with maxHealth 10 at distance 2, one with
            // maxHealth 5 is skipped, another with maxHealth 10 replaces it only if closer than 2,
            // and one with maxHealth 12 replaces it at any reachable distance.
            if (!_deadFriend.Alive() && _deadFriend.maxHealth >= _currentHealth && !Managers.ResurrectionPlanner.ResurrectionAssignedToPerson(_deadFriend))
            {
                if (FindBestMovePositionToAttackPositionFrom(_deadFriend.PreviewedGridPosition, _fromPosition, out thisDistance) != null)
                {
                    if (_deadFriend.maxHealth > _currentHealth || thisDistance < _currentDistance)
                    {
                        _currentTarget = _deadFriend.PreviewedGridPosition;
                        _targetPerson = _deadFriend;
                        _currentDistance = thisDistance;
                        _currentHealth = _deadFriend.maxHealth;
                    }
                }
            }
        }
        if (_currentTarget != null)
        {
            // Claims the ally so other medics planning this turn choose someone else. This is
            // skipped during RankSourcePosition scoring.
            if (!scoringOnly)
            {
                Managers.ResurrectionPlanner.AssignResurrectionToPerson(_targetPerson);
            }
        }
        else if (canTargetHostiles)
        {
            // _currentDistance still equals moveRange here, since this branch runs only when no
            // corpse was chosen.
            foreach (Person _hostilePerson in user.GetHostileTargetsList(true))
            {
                if (_hostilePerson.Alive() && _hostilePerson.SeenByAI)
                {
                    UpdateTarget(_fromPosition, _hostilePerson, ref _currentTarget, ref _currentDistance);
                }
            }
        }
        _distance = _currentDistance;
        return _currentTarget;
    }
    /// <summary>
    /// Replaces the current pick when the target is reachable and no farther away, so among equal
    /// distances the later hostile in the list wins.
    /// </summary>
    void UpdateTarget(GridPosition _fromPosition, Person _target, ref GridPosition _currentPosition, ref float _currentDistance)
    {
        float thisDistance;
        if (FindBestMovePositionToAttackPositionFrom(_target.PreviewedGridPosition, _fromPosition, out thisDistance) != null && thisDistance <= _currentDistance)
        {
            _currentDistance = thisDistance;
            _currentPosition = _target.PreviewedGridPosition;
        }
    }

    /// <summary>
    /// The move tile is searched from the user's actual grid position, and the user's preview is
    /// moved onto it so later predictions start from there.
    /// </summary>
    public override void TargetThisPosition(GridPosition _targetPosition)
    {
        base.TargetThisPosition(_targetPosition);
        plannedTarget = GetTargetAtPosition(_targetPosition) as Person;
        if (plannedTarget != null)
        {
            Dev.Log("MeleePaths", "TargetThisPosition found a valid one");
            float unused;
            movePosition = FindBestMovePositionToAttackPositionFrom(_targetPosition, user.gridPosition, out unused);
            user.SetPreviewPosition(movePosition.AsVector3());
        }
    }
    public override void Update()
    {
        base.Update();
        // Countdown set by GameplayEffect. When it drops below zero, a single delayed muzzle flash
        // plays and the value is pinned at -1 so the flash does not repeat.
        if (secondsUntilMuzzleFlash > 0)
        {
            secondsUntilMuzzleFlash -= Time.deltaTime;
            if (secondsUntilMuzzleFlash < 0 && user != null)
            {
                CreateMuzzleFlash();
                secondsUntilMuzzleFlash = -1;
            }
        }
    }

    public override void OnPredictedTurn()
    {
        base.OnPredictedTurn();
        if (PlanIsValid())
        {
            // The user stands up from cover before the pathfinding that follows.
            if (user.IsTakingCover()) { user.StandUp(); }
            user.PathfindToPositionIfPossible(movePosition.AsVector3(), this, true, true);
            PlayImmediateSound();
        }
    }

    /// <summary>
    /// The action is aimed at the target's actual transform position, not its previewed one.
    /// </summary>
    public override void DoSomethingOnArrival()
    {
        StartAction(plannedTarget.transform.position.AsGridPosition());
    }

    protected override void StartAction(GridPosition _position)
    {
        base.StartAction(_position);

        user.InstantFacePosition(plannedTarget.transform.position);
        // A live target gets the normal attack sound and animation; a corpse gets the resurrect
        // animation trigger instead.
        if (plannedTarget.Alive())
        {
            PlayUseSound();
            TriggerAnimation();
        }
        else
        {
            user.myAnimator.TriggerAbility(resurrectAnimTrigger);
        }
    }

    /// <summary>
    /// The same alive check as StartAction chooses between logVerb and resurrectLogVerb.
    /// </summary>
    protected override void LogUse(GridPosition _position)
    {
        if (plannedTarget.Alive())
        {
            Managers.Events.Log(user.displayName, logVerb, plannedTarget.displayName);
        }
        else
        {
            Managers.Events.Log(user.displayName, resurrectLogVerb, plannedTarget.displayName);
        }
    }

    public float secondsUntilMuzzleFlash;
    protected override void GameplayEffect(GridPosition _position)
    {
        base.GameplayEffect(_position);
        if (plannedTarget != null)
        {
            Dev.Log("UnitIsActing", "ActivateOnPositionNow");

            user.PlaySound(impactSound);
            secondsUntilMuzzleFlash = 2;
            // Whether this is a revive is decided again at the moment of effect, from the current
            // revivable list rather than from the plan.
            if (ResurrectTargetsList().Contains(plannedTarget))
            {

                plannedTarget.QuickResurrectIn(resurrectDelay, resurrectWithHalfHealth);
                // The use sound is delayed by resurrectDelay, the same delay passed to the
                // revival.
                Managers.Sound.PlaySoundDelayed(useSound, _position.AsVector3(), resurrectDelay, SoundType.Gameplay);
            }
            else
            {
                CreateMuzzleFlash();
                plannedTarget.TakeDamageAndKnockback(damage, knockback, user.transform.position, user, false);
                ScreenshakeOnUse();
                Managers.Time.ChangeTimeScale(0, 0, 1, 0.05f);
            }

            // Enemy-side units broadcast EnemyFired after either outcome.
            if (user.allegiance == Allegiance.Enemies)
            {
                Managers.Message.SendMessage("EnemyFired", user);
            }
        }
    }

    public override void ShowPrediction(bool _isWizardTurn)
    {
        base.ShowPrediction(_isWizardTurn);
        // Previews appear only on the wizard turn, for a still-targetable target, and while no
        // unit is mid-action.
        if (TargetIsTargetable() && !Managers.Turn.GetUnitIsActing() && _isWizardTurn)
        {
            if (ResurrectTargetsList().Contains(plannedTarget))
            {
                MedicPathPreview.Show(user.gridPosition, movePosition, plannedTarget.PreviewedPosition.AsGridPosition(), true, false, true);
            }
            else
            {
                PathPreview.Show(user.gridPosition, movePosition, plannedTarget.PreviewedPosition.AsGridPosition(), true, false, true);
            }
        }
    }

    /// <summary>
    /// The backing fields are checked first so that clearing never creates a preview through the
    /// lazy getters.
    /// </summary>
    public override void ClearPrediction()
    {
        base.ClearPrediction();
        if (myMedicPathPreview != null)
        {
            MedicPathPreview.Hide();
        }
        if (myPathPreview != null)
        {
            PathPreview.Hide();
        }
    }

    /// <summary>
    /// No new plan can be formed while any unit is acting.
    /// </summary>
    protected override bool CanFormNewPlan()
    {
        return base.CanFormNewPlan() && !Managers.Turn.GetUnitIsActing();
    }

    /// <summary>
    /// Re-checks the plan against the target's current previewed position, so a target that has
    /// moved out of reach or is no longer revivable invalidates it.
    /// </summary>
    public override bool PlanIsValid()
    {
        return TargetIsTargetable() && CanTargetPosition(plannedTarget.PreviewedGridPosition) && base.PlanIsValid();
    }

    /// <summary>
    /// Returns the user's preview to its real position and drops the target and the move tile.
    /// </summary>
    public override void CancelPlan()
    {
        base.CancelPlan();
        user.SetPreviewPosition(user.transform.position);
        plannedTarget = null;
        movePosition = null;
        PathPreview.Hide();
    }
    void OnDestroy()
    {
        if (myPathPreview != null)
        {
            Dev.PoolIfPossible(myPathPreview);
            myPathPreview = null;
        }
    }
}
