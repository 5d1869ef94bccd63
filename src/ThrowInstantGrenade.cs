/*
 * Grenade variant whose targeting drops the grenade-present and clear-ground rules. It notifies
 * every tile in the blast and can preview its knockback as a direct hit plus an explosion.
 */
using UnityEngine;
using UnityEngine.Serialization;
using Wizards;
using Wizards.Interactive;

[CreateAssetMenu(menuName = "Abilities/Throw Instant Grenade")]
public class ThrowInstantGrenade : ThrowGrenade
{
    /// <summary>
    /// FormerlySerializedAs lets Unity load values saved under the field's previous name,
    /// previewAsDirectAttack.
    /// </summary>
    [FormerlySerializedAs("previewAsDirectAttack")]
    public bool knockbackIsDirect;
    public bool canOnlyTargetPeople;

    public override bool CanTargetPositionWithoutLineOfSight(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        // Requires the ability to be available, a target other than the source tile, and ground at
        // the target. When canOnlyTargetPeople is set, a living person must also be there.
        return
            this.IsAvailable()
            && _targetPosition != _fromPosition
            && Dev.PositionIsOnGround(_targetPosition)
            && ((!canOnlyTargetPeople)
                || Dev.LivingPersonAtPosition(_targetPosition) != null);
    }

    protected override void NotifyTargets(GridPosition _targetPosition)
    {
        // Every tile in the blast is notified, not just the impact tile.
        Dev.ForEachTileInExplosion(_targetPosition, explosionRange, (GridPosition _pos) =>
        {
            base.NotifyTargets(_pos);
        });
    }

    public override void WizardPreviewUseOnPosition(GridPosition _targetPosition, GridPosition _sourcePosition)
    {
        if (knockbackIsDirect)
        {
            //Draw preview of direct impact
            base.WizardPreviewUseOnPosition(_targetPosition, _sourcePosition);

            //Set knockback to 0 so it won't count it again in explosion
            int oldKnockback = knockback;
            knockback = 0;
            this.WizardPreviewUseOnPositionExplosion(_targetPosition, _sourcePosition, explosionRange);
            // Restored right away so the field keeps its asset value for the real throw.
            knockback = oldKnockback;
        }
        else
        {
            this.WizardPreviewUseOnPositionExplosion(_targetPosition, _sourcePosition, explosionRange);
        }
    }
}
