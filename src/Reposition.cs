/*
 * Lets a wizard, on the first turn and before using any ability, move from corridor floor to
 * another deployment spot: a starting position, a corridor tile at a door's breach or opposite
 * breach position, or a corridor tile held by another eligible wizard, with whom it swaps places.
 * AvailableForUser and ValidPosition gate targeting, the preview shows a tooltip naming the
 * outcome, and CommitAbility places the units directly.
 */
using UnityEngine;
using System.Linq;
using Wizards;
using Wizards.Interactive;
using Wizards.LevelBuilding;
using Wizards.People;

[CreateAssetMenu(menuName = "Abilities/Reposition")]
public class Reposition : AbilitySO
{
    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        return AvailableForUser(user) && ValidPosition(_targetPosition);
    }

    static bool ValidPosition(GridPosition _targetPosition)
    {
        TargetableObject target = Dev.SolidTargetAtPosition(_targetPosition);
        if (target != null)
        {
            Wizard w = target as Wizard;
            // An occupied tile is valid only for a swap with another wizard who could reposition
            // too.
            if (w == null) return false;
            if (!AvailableForUser(w)) return false;

            return Dev.PositionIsCorridorFloor(_targetPosition);
        }
        else
        {
            if (Dev.PositionIsCorridorFloor(_targetPosition))
            {
                foreach (Door d in Lists.Doors)
                {
                    if (d.BreachFromPosition == _targetPosition || d.OppositeBreachPosition == _targetPosition)
                    {
                        return true;
                    }
                }
            }

            foreach (StartingPosition sp in Lists.StartingPositions)
            {
                if (sp.GridPosition == _targetPosition)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public override void WizardPreviewUseOnPosition(GridPosition _targetPosition, GridPosition _sourcePosition)
    {
        base.WizardPreviewUseOnPosition(_targetPosition, _sourcePosition);

        if (CanTargetPositionFrom(_targetPosition, _sourcePosition))
        {
            // "Breach here" is shown when any door can be targeted from the chosen tile.
            bool foundDoor = Lists.Doors.Any((Door _door) => _door.CanTargetPositionFrom(_door.gridPosition, _targetPosition));
            if (foundDoor)
            {
                Managers.UI.deployTooltip.ShowTooltip(user, "Breach here", true);
            }
            else
            {
                Managers.UI.deployTooltip.ShowTooltip(user, "Deploy " + user.displayName + " here", true);
            }
        }
        else
        {
            Managers.UI.deployTooltip.ShowTooltip(user, "Deploy " + user.displayName, false);
        }
    }

    protected override void LogUse(GridPosition _position)
    {
        // Logs only the user's name and verb, without the position.
        Managers.Events.Log(user.displayName, logVerb);
    }

    public override void CommitAbility(GridPosition _position)
    {
        user.SetPreviewPosition(Dev.nullVector);

        // duplicate CommitAbility junk, to avoid using costs, dealing with synergy, becoming primary, etc.
        StartAction(_position);

        PlayImmediateSound();

        Managers.Turn.UnitIsActingSignal();

        Person p = Dev.LivingPersonAtPosition(_position);
        if (p != null && p != user)
        {
            p.SetPreviewPosition(Dev.nullVector);
            // The other person takes the user's old place before the user is moved, because the
            // user's transform still holds that position at this point.
            p.transform.position = user.transform.position;
            Dev.LookAtNearestDoor(p);
            p.OnArrive();
        }
        // Units are placed by setting transform.position rather than walking; each then faces the
        // nearest door and gets OnArrive.
        user.transform.position = _position.AsVector3();
        Dev.LookAtNearestDoor(user);
        user.OnArrive();

        AbilitySO breach = user.GetAbilityOfType<BreachDoor>();
        if (Managers.Characters.NavySeer == user && breach != null) Managers.Instructions.HandleMessage(InstructionManager.zanRepositionBreachMessage);
    }

    public static bool AvailableForUser(Person _user)
    {
        return Managers.Turn.FirstTurn
            && _user.abilitiesUsedThisTurn == 0
            && _user is Wizard
            && Dev.PositionIsCorridorFloor(_user.transform.position);
    }

    public static bool RepositionsExistForUser(Person _user)
    {
        // Checks every level position except the user's own, so with no other valid spot this
        // returns false.
        return AvailableForUser(_user) && Managers.Level.ValidPositions.Any((GridPosition _pos) => _pos != _user.gridPosition && ValidPosition(_pos));
    }

    public override void HighlightPositionsTargetableWithAbility()
    {
        base.HighlightPositionsTargetableWithAbility();
    }
}
