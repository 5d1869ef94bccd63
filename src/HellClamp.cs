/*
 * Allows targeting only a Person from the user's hostile list at the target cell, while the
 * ability is available and no wall or door lies between.
 */
using UnityEngine;
using Wizards.People;

[CreateAssetMenu(menuName = "Abilities/Hellclamp")]
public class HellClamp : AbilitySO {

    public GameObject clampEffect;

    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition) {
        return Dev.ListMemberAtPosition<Person>(_targetPosition, user.GetHostileTargetsList(true)) != null &&
            IsAvailable() &&
            Dev.NoWallsOrDoorsBetween(_fromPosition, _targetPosition);
    }
}
