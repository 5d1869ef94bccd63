/*
 * Seals the door held in myInteractible: the user faces out through the door, hides the health bar
 * for the action's duration and plays the door's sealed effects, with targeting shown by the Move
 * tile sprite.
 */
using UnityEngine;
using Wizards.Interactive;
using Wizards.TileSprite;

[CreateAssetMenu(menuName = "Abilities/Seal Door")]
public class SealDoor : UseInteractibleSO
{
    public override GridPosition FindBestTargetPosition(GridPosition _fromPosition)
    {
        // Returns the door's tile when the check passes, otherwise NullGridPosition.
        if (CanTargetPositionFrom(_fromPosition, myInteractible.gridPosition))
        {
            return myInteractible.gridPosition;
        }
        return GridPosition.NullGridPosition;
    }

    protected override void StartAction(GridPosition _position)
    {
        base.StartAction(_position);

        Vector3 forwardExitPosition = myInteractible.transform.position + myInteractible.transform.forward;
        user.InstantFacePosition(forwardExitPosition);

        user.myHealthUI.forcedOffForSeconds = actionDuration;

        TriggerAnimation();
        PlayImmediateSound();
        (myInteractible as EnemyDoor).TriggerSealedEffects(false);
    }

    protected override TileSpriteType GetTileSpriteTypeForTargetPosition(GridPosition _targetPosition)
    {
        return TileSpriteType.Move;
    }
}
