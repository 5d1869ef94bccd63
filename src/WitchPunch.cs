/*
 * A melee ability that strikes the solid object on a reachable adjacent cell, applying damage and
 * knockback from the user's position. It can also stun a struck person. Sound, impact, shake and
 * camera jolt fire only when something was hit.
 */
using UnityEngine;
using Wizards.LevelBuilding;
using Wizards;
using Wizards.People;


    [CreateAssetMenu(menuName="Abilities/Witch Punch")]
    public class WitchPunch : AbilitySO
    {
        public GameObject beamObject;
        public int stunAmount;

        public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
        {
            TargetableObject unitThere = Dev.SolidTargetAtPosition(_targetPosition, false);
            Dev.Log("BarrelTarget","_unitThere",unitThere);
            // Requires a solid target that is not the user, the ability to be available, and a
            // melee path between the two cells.
            return unitThere != null && unitThere != user && IsAvailable() 
            && Dev.CanMeleeFromAndTo(_fromPosition, _targetPosition);
        }

        protected override void StartAction (GridPosition _position)
        {
            base.StartAction (_position);
            user.InstantFacePosition(_position);
            TriggerAnimation();
        }

        protected override void GameplayEffect(GridPosition _position)
        {
            TargetableObject target = Dev.SolidTargetAtPosition(_position, false);
            if (target != null) {
                target.TakeDamageAndKnockback(damage, knockback, user.transform.position, user);
                // The stun applies only to people and only when stunAmount is positive; other
                // targetable objects just take damage.
                if (target as Person is Person targetPerson) {
                    if (stunAmount > 0)
                        targetPerson.conditions.AddCondition("Stunned", stunAmount);
                }
                CreateImpactEffectAt(target.gridPosition);
                PlayUseSound();
                ScreenshakeOnUse();
                // The jolt direction points from the user toward the punched cell.
                Managers.Camera.ScreenJolt(_position.AsVector3() - user.transform.position, 1, 0.3f);
            }
        }
    }
