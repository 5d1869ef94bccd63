/*
 * Shoots a hostile wizard that can be targeted without walls or doors in the way.
 * CanTargetPositionFrom decides which tiles are valid, and FindBestTargetPosition picks randomly
 * among the valid hostile tiles. StartAction faces the tile, applies damage and knockback to the
 * first unit hit along that direction, then plays sound and animation.
 */
using System.Collections.Generic;
using Wizards.Interactive;
using Wizards.People;

using UnityEngine;

// Deals damage to a target wizard within range.
[CreateAssetMenu(menuName = "Abilities/Shoot Wizard")]
public class ShootWizard : AbilitySO
{
    /// <summary>
    /// All three checks must hold: a hostile on the tile, the ability available, and no walls or
    /// doors between the tiles.
    /// </summary>
    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        // Must be over enemy with range.
        return Dev.ListMemberAtPosition(_targetPosition, user.GetHostileTargetsList()) != null &&
               IsAvailable() &&
               Dev.NoWallsOrDoorsBetween(_fromPosition, _targetPosition);

    }

    protected override void StartAction(GridPosition _position)
    {
        base.StartAction(_position);
        Dev.LogSingle("UseOnPosition", "ShootWizard");
        // The wizard looked up here is only logged; the damage goes to whatever unit the direction
        // trace hits first.
        Wizard _wizard = Dev.WizardAtPosition(_position);
        Dev.LogSingle("_wizard != null " + (_wizard != null).ToString(), "ShootWizard");
        Dev.LogSingle("shooting", "ShootWizard");

        user.InstantFacePosition(_position);

        // Is there anything there to hit?
        TargetableObject target = Dev.GetFirstUnitHitInDirection(user.transform.position.AsGridPosition(), _position, user, false);
        if (target != null)
        {
            // Make target fall and take damage.
            Dev.LogFormat("ShootWizard", "ShootWizard hit person: {0}", target);
            target.TakeDamageAndKnockback(damage, knockback, user.transform.position, user);
        }

        // Play sound.
        PlayUseSound();

        // Trigger animation.
        TriggerAnimation();
    }

    /// <summary>
    /// Candidates are checked from _fromPosition using each hostile's transform position. One is
    /// chosen at random, and null is returned when none qualify.
    /// </summary>
    public override GridPosition FindBestTargetPosition(GridPosition _fromPosition)
    {
        Dev.LogSingle("UseOnBestPosition", "ShootWizard");

        // Check if can use on a target from the user's current position.
        List<GridPosition> _possibleTargetLocations = new List<GridPosition>();

        foreach (Person target in user.GetHostileTargetsList())
        {
            if (CanTargetPositionFrom(target.transform.position.AsGridPosition(), _fromPosition))
            {
                _possibleTargetLocations.Add(target.gridPosition);
            }
        }

        if (_possibleTargetLocations.Count > 0)
        {
            Dev.LogSingle("_possibleTargetLocations found", "ShootWizard");

            return Dev.GetRandomElementFromList(_possibleTargetLocations);
        }

        return null;
    }
}
