/*
 * Implements a beam ability that drags a solid target toward the user or, with the PullGround
 * perk, pulls the user across the ground to an empty tile. Targeting accepts whatever BeamAttack
 * accepts, then checks the ground-pull rules, using a predicted knockback on the user to confirm
 * the path ends exactly on the chosen tile. For a target, GameplayEffect applies damage at once
 * but defers movement: it starts pullTimer, and when FixedUpdate sees the timer ping, PullTarget
 * knocks the target toward the user through AffectTarget. For the ground case the user is sent
 * along a forced custom path instead.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Wizards;
using Wizards.People;

[CreateAssetMenu(menuName = "Abilities/PullAttack")]
public class PullAttack : BeamAttack
{
    [Header("PullAttack")]
    [Tooltip("Pull Beam Object needed for Pull-specific placement logic")]
    public GameObject pullBeamObject;
    /// <summary>
    /// Seconds between the impale in GameplayEffect and the knockback applied from FixedUpdate.
    /// </summary>
    public float pullDelay;

    EggTimer pullTimer = new EggTimer();

    /// <summary>
    /// Set by GameplayEffect and read when pullTimer pings; it is not cleared afterwards.
    /// </summary>
    TargetableObject target;

    public AudioClip impaleSound;
    public AudioClip pullSound;
    public float slowmoDuration;
    public float slowmoFade;
    public float slowmoStrength;

    public float pullGroundMoveSpeed;

    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        if (base.CanTargetPositionFrom(_targetPosition, _fromPosition))
        {
            return true;
        }

        // A solid target that BeamAttack rejected cannot be pulled, so the ground-pull rules below
        // only ever apply to empty tiles.
        if (Dev.SolidTargetAtPosition(_targetPosition) != null)
        {
            return false;
        }

        if (!user.HasSpecialPerk("PullGround"))
        {
            // Only druids can pull at the ground
            return false;
        }

        if (!Dev.PositionsAreIn8DirectionalLine(_fromPosition, _targetPosition))
        {
            return false;
        }

        int distanceFromPosition = GridPosition.MaxAxialDistance(_fromPosition, _targetPosition);
        if (distanceFromPosition > knockback + Mathf.Epsilon)
        {
            // If there's nothing there, we can only pull to within knockback distance
            return false;
        }

        if (!Dev.PositionIsOnGround(_targetPosition))
        {
            // Only pull on ground tiles
            return false;
        }

        if (Dev.TheresCoverAt(_targetPosition))
        {
            // Don't pull onto walls
            return false;
        }

        GridPosition intersectPosition;
        int hurtRounds;
        List<Vector3> path;
        // The user is predicted as the victim of a source mirrored behind the from position, so
        // the push carries them toward the target; from (2,2) to (5,2) gives a source of (-1,2)
        // and a push of 3 along +x. The pull is allowed only if that path stops on the target tile
        // with no hurt rounds.
        if (user.PredictKnockback(KnockbackSourceForVictimWhenPulledFrom(_fromPosition, _targetPosition).AsVector3(), distanceFromPosition, out intersectPosition, out hurtRounds, out path) && 
            intersectPosition == _targetPosition &&
            hurtRounds <= 0)
        {
            // Unoccupied ground position, we're within our max throw, the path hits our position, and no hurt rounds
            return true;
        }

        return false;
    }

    public override void CommitAbility(GridPosition _position)
    {
        base.CommitAbility(_position);
    }

    protected override void GameplayEffect(GridPosition _position)
    {
        // Unhappily duplicating code from Attack.GameplayEffect
        target = Dev.SolidTargetAtPosition(_position);

        // damage is a field of this ability asset, so its value is saved here and restored at the
        // end; friendly or empty targets are zeroed only for this use.
        int myDamage = damage;
        if (target == null || user.GetFriendlyTargetsList(true).Contains(target))
        {
            damage = 0;
        }

        CreateMuzzleFlash();
        Dev.BreakWindowsBetweenGroundPositions(user.gridPosition, _position);
        // end duplicate code

        if (target != null)
        {
            // Pulling a person
            if (target is Wizard && user.HasSpecialPerk("PullFriends"))
            {
                // No action point cost if our target is a wizard
                user.actionPointsRemaining += actionPointCost;
            }

            // duplicate code
            CreateImpactEffectAt(target.gridPosition);
            Dev.Log("DruidPull", "gameplay effect");
            // Knockback is 0 here: the target only takes damage now and is moved when pullTimer
            // pings in FixedUpdate.
            target.TakeDamageAndKnockback(damage, 0, user.gridPosition, user);
            ScreenshakeOnUse();
            Managers.Camera.ScreenJolt(_position.AsVector3() - user.transform.position, screenJoltAmount, 0.3f);
            // end duplicate code
            Managers.Sound.PlaySound(impaleSound, target.transform.position);

            Managers.Time.ChangeTimeScale(slowmoStrength, slowmoDuration, slowmoFade, 0.1f);

            pullTimer.SetAndStart(pullDelay);

            Person p = target as Person;
            if (p != null && p.allegiance == Allegiance.Enemies && user.HasSpecialPerk("PullBrittle"))
            {
                // This has to work whether the enemy succumbs to the beam or not, so do it right now
                p.conditions.AddCondition("Globbed", 1);
            }

            if (pullBeamObject != null)
            {
                Managers.Effects.CreateBeamTrackingGameObjectPositions(pullBeamObject, user.myMuzzle.transform, target.transform, Vector3.zero, Dev.bulletOffset);
            }
        }
        else
        {
            // With no target, the user moves to the chosen tile along a forced path at
            // pullGroundMoveSpeed instead of being knocked back.
            Managers.Sound.PlaySound(pullSound, user.transform.position);
            // Pulling the ground
            PlayUseSound();
            // target not on our tile, use ground pull
            user.ForceCustomPathTo(_position.AsVector3(), pullGroundMoveSpeed, this);
            user.moveWithoutAnimation = true;

            if (pullBeamObject != null)
            {
                Managers.Effects.CreateBeamTrackingGameObjectAndPosition(pullBeamObject, user.myMuzzle.transform, Vector3.zero, _position.AsVector3() + Dev.bulletOffset);
            }
        }

        damage = myDamage;
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();

        if (pullTimer.Ticking)
        {
            // Called on every fixed step while the timer runs, so the turn manager treats the unit
            // as still acting during the delay.
            Managers.Turn.UnitIsActingFor(0.1f);

            if (pullTimer.ReadyToPing)
            {
                pullTimer.Ping();
                Dev.Log("DruidPull", "pullTimer pings");
                if (target != null)
                {
                    // Uses the target's grid position at ping time, so PullTarget acts on whatever
                    // solid target stands there then.
                    PullTarget(target.gridPosition);
                    Managers.Sound.PlaySound(pullSound, target.transform.position);
                }           
            }
        }
    }

    protected void PullTarget(GridPosition _position)
    {
        // The local target shadows the field; if nothing solid stands at the position, neither the
        // pull nor the beam happens.
        TargetableObject target = Dev.SolidTargetAtPosition(_position);
        if (target != null)
        {
            AffectTarget(target, knockback, user.gridPosition);

            if (beamObject != null)
            {
                Managers.Effects.CreateBeamFromGameObjectToPosition(beamObject, user.myMuzzle, _position.AsVector3() + Dev.bulletOffset);
            }
        }
    }

    int KnockbackForPullSelf(GridPosition _from, GridPosition _to)
    {
        // Size of the user's self-pull in the preview, capped by knockback: with knockback 4, a
        // grid distance of 2 gives 2 and a distance of 6 gives 4.
        return Mathf.RoundToInt(Mathf.Min(knockback, Dev.MaxGridCoordDistance(_from, _to)));
    }

    GridPosition KnockbackSourceForVictimWhenPulledFrom(GridPosition victimPosition, GridPosition pullerPosition)
    {
        // Mirrors the puller through the victim, so knocking the victim away from the result moves
        // it toward the puller; victim (5,2) and puller (2,2) give (8,2), and the victim is pushed
        // along -x.
        return victimPosition + (victimPosition - pullerPosition);
    }

    protected override void AffectTarget(TargetableObject target, int kb, GridPosition kbSource)
    {
        Dev.Log("DruidPull", "AffectTarget");
        // Damage is 0 because GameplayEffect already dealt it; only kb tiles of knockback toward
        // kbSource are applied.
        target.TakeDamageAndKnockback(0, kb, KnockbackSourceForVictimWhenPulledFrom(target.gridPosition, kbSource), user);
        Person p = target as Person;
        if (p != null && conditionToApply != null)
        {
            p.conditions.AddCondition(conditionToApply.SaveName, 1);
        }
    }

    public override void WizardPreviewUseOnPosition(GridPosition _targetPosition, GridPosition _sourcePosition)
    {
        if (_targetPosition != GridPosition.NullGridPosition && _sourcePosition != GridPosition.NullGridPosition)
        {
            if (CanTargetPositionFrom(_targetPosition, _sourcePosition))
            {
                if (Dev.SolidTargetAtPosition(_targetPosition) != null)
                {
                    // Something there to pull
                    Managers.TileSprite.PlaceTileSprite(Wizards.TileSprite.TileSpriteType.Cursor, _targetPosition);
                    Managers.Cursor.Set(CursorManager.CursorType.action);
                    SignalAbilityUsePreview();

                    TargetableObject target = Dev.SolidTargetAtPosition(_targetPosition);
                    if (target != null)
                    {
                        // Previews the target pushed toward the user's current tile, mirrored the
                        // same way as KnockbackSourceForVictimWhenPulledFrom.
                        target.PreviewDamageAndKnockback(damage, knockback, _targetPosition + (_targetPosition - user.gridPosition));
                        SignalRetaliationPreviewForAttackOn(target);
                    }
                }
                else
                {
                    // Empty position
                    Managers.Cursor.Set(CursorManager.CursorType.action);
                    SignalAbilityUsePreview();
                    // For an empty tile the preview shows the user's own movement, sized by
                    // KnockbackForPullSelf and directed toward the target tile.
                    user.PreviewDamageAndKnockback(damage, KnockbackForPullSelf(_sourcePosition, _targetPosition), KnockbackSourceForVictimWhenPulledFrom(_sourcePosition, _targetPosition));
                }
            }
        }
    }
}
