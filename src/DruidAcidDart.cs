/*
 * Beam dart that may only target a tile holding a living person, after which BeamAttack's checks
 * apply. On a hit it can strip a Gasmask condition when the user has the perk.
 */
using Wizards;
using UnityEngine;
using Wizards.People;

[CreateAssetMenu(menuName = "Abilities/DartShot")]
public class DruidAcidDart : BeamAttack
{
    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        // no living entities on target tile
        if(Dev.LivingPersonAtPosition(_targetPosition) == null)
        {
            return false;
        }

        return base.CanTargetPositionFrom(_targetPosition, _fromPosition);
    }
    protected override void AffectTarget(TargetableObject target, int kb, GridPosition kbSource)
    {
        target.Alive();
        // The knockback source is the tile mirrored behind the target: user (0,0) and target (2,1)
        // give (4,2), so the push is computed from the far side of the target.
        base.AffectTarget(target, kb, target.gridPosition + (target.gridPosition-user.gridPosition));
        if (user.HasSpecialPerk("DartGasmask"))
        {
            var p = target as Person;
            if(p != null && p.conditions.HasCondition("Gasmask"))
            {
                p.conditions.ClearCondition("Gasmask");
                Managers.UI.ShowAnnotation(p, "Gasmask Destroyed", Managers.StatusItems["Gasmask"], Sentiment.positive);
            }
        }
    }
}
