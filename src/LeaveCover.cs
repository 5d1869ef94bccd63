/*
 * Defines an ability that makes a unit stand up out of cover. Targeting ignores the tile and only
 * asks whether the user is taking cover, so the user's own tile is always the one shown and
 * chosen. On use, a wizard is marked as having stood this turn, the unit stands and the ability
 * instance removes itself.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Wizards;
using Wizards.People;

[CreateAssetMenu(menuName = "Abilities/Leave Cover")]
public class LeaveCover: AbilitySO
{
    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _sourcePosition) 
    {
        return user.IsTakingCover();
    }

    public override bool IsAvailable()
    {
        // A negative maxUses means unlimited uses; otherwise at least one use must remain.
        return user != null && CanTargetPosition(user.gridPosition) && (usesRemainingInternal > 0 || maxUses < 0);
    }

    //Overridden to always highlight your own position in white (target color) 
    public override void HighlightPositionsTargetableWithAbility()
    {
        Managers.TileSprite.PlaceTileSprite(Wizards.TileSprite.TileSpriteType.Target, user.gridPosition);
        if(useImmediatelyWhenSelected)
        {
            SignalAbilityUsePreview();
        }
    }

    /// <summary>
    /// The AI only ever picks the tile it is asked about, or none when the user is not in cover.
    /// </summary>
    public override GridPosition FindBestTargetPosition(GridPosition _fromPosition)
    {
        if(CanTargetPosition(_fromPosition))
        {
            return _fromPosition;
        }
        else
        {
            return GridPosition.NullGridPosition;
        }

    }

    protected override void StartAction(GridPosition _position)
    {
        base.StartAction(_position);
        if(CanTargetPosition(_position))
        {
            Wizard w = user as Wizard;
            if(w!=null)
            {
                w.stoodUpThisTurn = true;
            }

            PlayImmediateSound();            

            user.StandUp();

            // Runs after StandUp, so this ability instance is gone once the unit has left cover.
            RemoveAndDestroy();
        }
    }
}
