/*
 * Ability that sends a seer wizard from the user's position along a nav path to a chosen tile.
 * Targeting needs both ground distance and nav distance within range, and a tile free of solid
 * targets other than the user. StartAction spawns the seer, copies the user's transform, runs its
 * level and turn start, forces the path and leaves it no Move uses. After arrival, FixedUpdate
 * counts up to stopTime and then finishes the user's move action.
 */
using Wizards;
using UnityEngine;
using UnityEngine.AI;
using Wizards.People;
using Wizards.Interactive;



[CreateAssetMenu(menuName = "Abilities/False Prophet")]
public class FalseProphet : AbilitySO
{
    [Header("False Prophet")]
    public float stopTime;

    public GameObject seerPrefab;

    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        return CanTargetPositionFrom(_targetPosition, _fromPosition, false);
    }
    public bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition, bool _usePredictedPositions)
    {
        // The cheap ground-distance check rejects far tiles before any nav path search.
        float groundDistance = Dev.GroundDistance(_targetPosition, _fromPosition);
        if (groundDistance > range)
        {
            return false;
        }

        if (groundDistance < 0.1f && user as Wizard != null)  
        {
            // Wizards can't use this on their own tile
            return false;
        }
        // You cannot target enemies
        TargetableObject solidTarget = Dev.SolidTargetAtPosition(_targetPosition, false);

        // You CAN target yourself though
        if (solidTarget == user)
        {
            // Treating the user as absent lets a non-wizard user pick its own tile; wizards were
            // already turned away above.
            solidTarget = null;
        }
        // Nav distance can exceed ground distance around walls, so both must be within range.
        return solidTarget == null &&
            Dev.FindNavDistanceFromAndTo(_fromPosition, _targetPosition, true, true, false) <= range;
    }

    protected override void LogUse(GridPosition _position)
    {
        Managers.Events.Log(user.displayName, logVerb);
    }
    public override void DoSomethingOnArrival()
    {
        base.DoSomethingOnArrival();
        Managers.Turn.UnitIsActingFor(stopTime);
        secondsSinceArrival = 0;
    }

    public override void CommitAbility(GridPosition _position)
    {
        Dev.Log("Premonition", "CommitAbility");
        base.CommitAbility(_position);
    }
    protected override void StartAction(GridPosition _position)
    {
        Dev.Log("Premonition", "StartAction");
        base.StartAction(_position); 
        Dev.Log("Premonition", "GameplayEffect");
        
        TriggerAnimation();

        var seerGO = Instantiate(seerPrefab);
        var seer = seerGO.GetComponent<Wizard>();
        seerGO.CopyTransformFrom(user.transform);
        seer.StartOfLevel();
        seer.StartOfTurn();

        // The seer follows a path computed from the user's current world position to the target
        // tile.
        NavPath p = NavPath.FromNavMeshPath(Dev.FindPathFromAndTo(user.transform.position, _position.AsVector3(), true, true, false));
        seer.ForceCustomPath(p, null);
        seer.ConfigureProphet(user.InstanceID);


        seer.illusionTurnCompleted = false;
        // With no remaining Move uses, the seer cannot move on its own.
        seer.GetAbilityOfType<Move>().UsesRemaining = 0;
    }
    /// <summary>
    /// -1 means no countdown is running; DoSomethingOnArrival sets it to 0 to start one.
    /// </summary>
    float secondsSinceArrival = -1;
    public override void FixedUpdate()
    {
        base.FixedUpdate();
        if(secondsSinceArrival != -1)
        {
            secondsSinceArrival += Time.fixedDeltaTime;
            if (secondsSinceArrival >= stopTime)
            {
                // Resetting to -1 makes the finish fire once per arrival.
                user.OnMoveActionFinished();
                secondsSinceArrival = -1;
            }
        }
    }
    protected override void GameplayEffect(GridPosition _position)
    {
        base.GameplayEffect(_position);
        PlayUseSound();
    }

    protected override Wizards.TileSprite.TileSpriteType GetTileSpriteTypeForTargetPosition(GridPosition _targetPosition)
    {
        return Wizards.TileSprite.TileSpriteType.Move;
    }
}
