/*
 * Pounce variant that targets an Intel interactible instead of a living person. Targeting,
 * highlighting and the landing effect each search Lists.Interactibles for an Intel on the tile,
 * while the inherited morph timer, movement and arrival flow stay as they are. On landing the dog
 * uses the intel, and every Druid wizard gains one mana.
 */
using UnityEngine;
using Wizards;
using Wizards.Interactive;
using Wizards.People;

[CreateAssetMenu(menuName = "Abilities/DogIntelBite")]
public class DogIntelBite : DogPounce
{
    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        // what interactible is at the position?
        Dev.ListMemberAtPosition<Interactible>(_targetPosition, Lists.Interactibles);
        // A tile is valid only if it holds Intel and some adjacent tile can be reached to bite
        // from, found by the base class's danger-aware search.
        if (IntelAtPosition(_targetPosition) == null)
            return false;

        if (MoveDestinationForTargetTile(_targetPosition, _fromPosition) == GridPosition.NullGridPosition)
            return false;

        return true;
    }
    /// <summary>
    /// Linear scan that returns the first Intel whose grid position matches, or null.
    /// </summary>
    Interactible IntelAtPosition(GridPosition _position)
    {
        foreach (var l in Lists.Interactibles)
        {

            if (l is Intel && l.gridPosition == _position)
            {
                return l;
            }
        }

        return null;
    }
    protected override void SetTarget(GridPosition _position)
    {
        // DoSomethingOnArrival calls this again, so if the intel has gone from the tile by then,
        // target is null and the bite is skipped.
        target = IntelAtPosition(_position);
        targetPosition = _position;
        Dev.Log("DogIntel", "SetTarget to", target);
    }
    protected override void GameplayEffect(GridPosition _position)
    {
        Dev.Log("DogIntel", "GameplayEffect", target);

        user.InstantFacePosition(target.gridPosition);
        (target as Interactible).UsedBy(this.user);
        foreach (var w in Lists.Wizards)
        {
            // Mana goes to every wizard whose class is Druid, not just the user.
            if (w.classSO.character == CharacterNames.Druid)
            {
                w.AddMana(1, true);
            }
        }
    }
    public override void HighlightPositionsTargetableWithAbility()
    {
        // All interactibles are tried, but CanTargetPosition rejects those that are not Intel.
        foreach (Interactible i in Lists.Interactibles)
        {
            if (CanTargetPosition(i.gridPosition))
            {
                Managers.TileSprite.PlaceTileSprite(Wizards.TileSprite.TileSpriteType.Target,
                                                        i.gridPosition);
            }
        }
    }
}
