/*
 * A grenade-style shot whose tile at the centre of the blast gets its own damage and knockback,
 * pushed away from the shooter, while other tiles in the explosion use the inherited values pushed
 * away from the centre. An empty centre tile holding cover has that cover destroyed, and the nav
 * mesh is rebuilt after each explosion. FindBestTargetPosition prefers the nearest hostile the
 * user can hit, and failing that the nearest throwable cover beside a hostile in cover. Damage
 * previews are drawn by ShowExplosionPrediction rather than automatically.
 */
using UnityEngine;
using UnityEngine.Serialization;
using Wizards.LevelBuilding;
using Wizards.People;

[CreateAssetMenu(menuName = "Abilities/RocketShot")]
public class RocketShot : PredictedThrowInstantGrenade
{
    /// <summary>
    /// Lets values saved under the old field name load into this one.
    /// </summary>
    [FormerlySerializedAs("damageToCentralTarget")]
    public int standardDamageToCentralTarget;
    /// <summary>
    /// A negative value means no separate value for the increased enemy damage option.
    /// </summary>
    public int hardDamageToCentralTarget = -1;
    public int knockbackToCentralTarget;

    public override bool automaticPredictedDamage { get { return false; } }

    public int damageToCentralTarget
    {
        get
        {
            // With standard 3 and hard 5, increased enemy damage gives 5 and other settings give
            // 3; with hard -1 the result is always 3.
            if (hardDamageToCentralTarget >= 0 && Managers.Options != null && Managers.Options.enemyDamage == Difficulty.EnemyDamage.increased)
            {
                return hardDamageToCentralTarget;
            }
            else
            {
                return standardDamageToCentralTarget;
            }
        }
    }

    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        if (_targetPosition == GridPosition.NullGridPosition) return false;
        if (!Dev.NoWallsDoorsOrShieldsBetween(_fromPosition, _targetPosition)) return false;

        TargetableObject t = Dev.SolidTargetAtPosition(_targetPosition);
        // Empty tiles are allowed so cover can be shot; a solid target must not be in cover from
        // the from position.
        if (t != null && Dev.TargetIsInCoverFrom(t, _fromPosition, false)) return false;

        return true;
    }

    public override GridPosition FindBestTargetPosition(GridPosition _fromPosition)
    {
        // Is there a close shot on a person first
        GridPosition bestPos = GridPosition.NullGridPosition;
        float minDistance = Dev.maxDistanceInALevel;
        foreach (Person p in user.GetHostileTargetsList(true))
        {
            if (Dev.ShooterCanHitVictimFrom(user, p, _fromPosition, false))
            {
                float distance = GridPosition.Distance(_fromPosition, p.gridPosition);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    bestPos = p.gridPosition;
                }
            }
        }

        if (bestPos != GridPosition.NullGridPosition) return bestPos;

        // Is there a close shot on cover around a person that will explode on a person - if so, we're only looking at one-tile cardinal spread
        minDistance = Dev.maxDistanceInALevel;
        foreach (Person p in user.GetHostileTargetsList(true))
        {
            if (GridPosition.Distance(_fromPosition, p.gridPosition) < minDistance &&
                Dev.NoWallsDoorsOrShieldsBetween(_fromPosition, p.gridPosition) &&
                Dev.PositionIsInCoverFrom(p.gridPosition, _fromPosition))
            {
                // Only cardinal neighbours with a positive dot product with this vector lie on the
                // shooter's side: for a hostile straight east of the shooter just the west
                // neighbour qualifies, and for one offset on both axes two neighbours do.
                Vector3 directionToShooter = (_fromPosition - p.gridPosition).AsVector3();

                foreach (GridPosition cardinalConsideration in Dev.cardinalDirections)
                {
                    GridPosition considerCoverPosition = p.gridPosition + cardinalConsideration;

                    // Is the cover at the indicated position between the shooter and the target?
                    if (Vector3.Dot(directionToShooter, cardinalConsideration.AsVector3()) > 0 &&
                        Dev.NoWallsDoorsOrShieldsBetween(_fromPosition, considerCoverPosition)) // is there other cover between the shooter and the object?
                    {
                        // Is there cover there, where we would knock the cover from to behind the person and cause an explosion
                        GameObject coverAtConsider = Dev.CoverObjectAt(considerCoverPosition);
                        // The cover must also pass a radius-1 explosion check against the
                        // hostile's tile.
                        if (coverAtConsider != null && Dev.TileIsInExplosion(considerCoverPosition, p.gridPosition, 1))
                        {
                            // Is this cover a throwable cover
                            bool isThrowable = false;

                            // Throwable means a placeholder tile of type Cover or DoubleCover, or
                            // a ThrowableCover object.
                            PlaceholderTile tileInPossibleCover = coverAtConsider.GetComponent<PlaceholderTile>();
                            if (tileInPossibleCover != null &&
                                (tileInPossibleCover.type == TileType.Cover || tileInPossibleCover.type == TileType.DoubleCover))
                            {
                                isThrowable = true;
                            }
                            else if (Dev.ThrowableCoverAt(considerCoverPosition) != null)
                            {
                                isThrowable = true;
                            }

                            if (isThrowable)
                            {
                                float dist = GridPosition.Distance(_fromPosition, considerCoverPosition);
                                if (dist < minDistance)
                                {
                                    minDistance = dist;
                                    bestPos = considerCoverPosition;
                                }
                            }
                        }
                    }
                }
            }
        }

        // NullGridPosition when neither pass found anything.
        return bestPos;
    }

    protected override void ShowExplosionPrediction(bool _isWizardTurn)
    {
        // Prediction appears only on the wizards' turn; each tile sprite receives its explosion
        // index plus one.
        if (_isWizardTurn)
        {
            Dev.ForEachTileInExplosionIndexed(targetPosition, explosionRadius, (_pos, _index) =>
            {
                Managers.TileSprite.PlaceTileSprite(Wizards.TileSprite.TileSpriteType.HeavyTurretHazard, _pos, GridPosition.NullGridPosition, null, null, _index + 1);

                Person p = Dev.LivingPersonAtPosition(_pos);
                if (p != null)
                {
                    PreviewDamageToTarget(p);
                }
            });
        }
    }

    protected override void PreviewDamageToTarget(Person _target)
    {
        if (_target.gridPosition == targetPosition)
        {
            _target.PreviewDamageAndKnockback(damageToCentralTarget, knockbackToCentralTarget, targetPosition);
        }
        else
        {
            base.PreviewDamageToTarget(_target);
        }
    }

    protected override void Explode(GridPosition _targetPosition)
    {
        base.Explode(_targetPosition);
        // Rebuilt after the blast because it can destroy cover and knock units around.
        Dev.RebuildNavMesh();
    }

    protected override void AffectTile(GridPosition _targetPosition, GridPosition _centerOfBlast)
    {
        TargetableObject p = Dev.SolidTargetAtPosition(_targetPosition);

        if (p != null)
        {
            // Direct hit affects people even if cover, and even if the shot wouldn't succeed
            if (_targetPosition == _centerOfBlast)
            {
                // The knockback source is the user's tile, so the central target is pushed away
                // from the shooter rather than from the blast centre.
                p.TakeDamageAndKnockback(damageToCentralTarget, knockbackToCentralTarget, user.gridPosition, user, ignoresArmour);
            }
            else
            {
                p.TakeDamageAndKnockback(damage, knockback, _centerOfBlast, user, ignoresArmour);
            }
            
            Person p2 = p as Person;
            // applyCondition is added to every Person hit, central or not.
            if (p2 != null && !string.IsNullOrEmpty(applyCondition))
            {
                p2.conditions.AddCondition(applyCondition, 1);
            }
        }
        else if (_targetPosition == _centerOfBlast)
        {
            // If the position the shot was aimed at has no target, but has cover, the cover gets knocked out to create a hazard afterwards
            GameObject cover = Dev.CoverObjectAt(_targetPosition);
            if (cover != null)
            {
                // A placeholder tile is told it was destroyed; then throwable cover is broken,
                // while any other cover is deactivated and destroyed.
                PlaceholderTile tile = cover.GetComponent<PlaceholderTile>();
                if (tile != null)
                {
                    tile.DestroyedInGameplay();
                }

                ThrowableCover tc = Dev.ThrowableCoverAt(_targetPosition);
                if (tc != null)
                {
                    tc.Break();
                }
                else
                {
                    cover.SetActive(false);
                    Destroy(cover);
                }
            }
        }
    }
}
