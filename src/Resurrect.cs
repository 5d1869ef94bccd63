/*
 * Revives a dead person on a tile within range and line of sight; a living friendly wizard can
 * also be targeted, taking damage equal to its maxHealth as part of the effect. Targeting runs in
 * two passes: CanTargetPositionWithoutLineOfSight checks range, self-targeting and who stands on
 * the tile, then CanTargetPositionFrom adds walls, doors, shields, blocking units and cover.
 * CommitAbility picks the person on the tile and sets a temporary mana override for hostile
 * enemies before the base flow runs; StartAction schedules the revival, and GameplayEffect applies
 * damage and conditions and then clears the stored target.
 */
using UnityEngine;
using System.Linq;
using Wizards;
using Wizards.LevelBuilding;
using Wizards.People;

[CreateAssetMenu(menuName = "Abilities/Resurrect")]
public class Resurrect : AbilitySO, ILineOfSightAbility
{
    [Header("Resurrect")]
    public float resurrectDelay;
    public AudioClip resurrectSound;
    public float resurrectSoundDelay;
    public string aliveAnimationTrigger;
    public string saveName;

    /// <summary>
    /// Set in CommitAbility, read by StartAction and GameplayEffect, and cleared at the end of
    /// GameplayEffect.
    /// </summary>
    protected Person target;

    /// <summary>
    /// Negative means no override; CommitAbility sets 0 around base.CommitAbility for an enemy not
    /// allied with the wizards, then returns it to -1.
    /// </summary>
    int manaCostOverride = -1;

    public bool useLineOfSight { get  { return true; } }
    public bool blockedByTargets { get { return true; } }
    public bool blockedByCover { get { return true; } }
    public bool blockedByShields { get { return true; } }
    /// <summary>
    /// Line of sight is traced from the user's current tile, not from the from position passed to
    /// targeting.
    /// </summary>
    public GridPosition lineOfSightSource { get  { return user.gridPosition; } }

    public override string AbilityClassName { get { return saveName; } }

    /// <summary>
    /// Always the inspector value, whatever the override is.
    /// </summary>
    public override int MaxManaCost { get { return inspectorManaCost; } }

    public override int ManaCost
    {
        get
        {
            if (manaCostOverride < 0) return base.ManaCost;
            else return manaCostOverride;
        }
    }

    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        if (CanTargetPositionWithoutLineOfSight(_targetPosition, _fromPosition))
        {
            if (Dev.NoWallsDoorsOrShieldsBetween(_fromPosition, _targetPosition))
            {
                // Logging is limited to the tile under the cursor, so only the hovered position
                // writes failure reasons.
                bool log = _targetPosition == Managers.Control.CursorGridPosition;
            
                // No TargetableObjects on top of you that you can't see
                foreach (TargetableObject o in Lists.Targets)
                {
                    if (o != user && o.gridPosition == _targetPosition)
                    {
                        Person p = o as Person;
                        if (p == null)
                        {
                            LogIf(log, o, "not a person");
                            continue;
                        }

                        if (Dev.ShotBlockedByOtherUnit(_fromPosition, p, user, true))
                        {
                            // Is there a dude in the way
                            LogIf(log, o, "blocked by other unit");
                            continue;
                        }

                        if (p.Alive())
                        {
                            // If alive, then takes precedence, don't matter if corpse in same position
                            LogIf(log, o, "is alive");
                            if (Dev.TargetIsInCoverFrom(p, _fromPosition, false))
                            {
                                // will the person you're targeting be protected by cover via a straight shot?
                                // If so, then we need to be standing somewhere in particular to target them, and that's obstructed
                                LogIf(log, o, "is in cover from us, can't rez");
                                continue;
                            }

                            LogIf(log, o, "is valid! Can target if have LoS");
                            return true;
                        }
                        else
                        {
                            // A body in cover from the from position is rejected, but the loop
                            // continues so another person on the same tile may still qualify.
                            if (Dev.PositionIsInCoverFrom(_targetPosition, _fromPosition))
                            {
                                // corpses never block if the "away" tile is a wall or door (walls don't take damage, <- !!! unlike other abilities)
                                LogIf(log, o, "in cover");
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                }
            }
        }
        // Reached when no person on the tile passes, or when the range, occupant, wall, door or
        // shield checks fail.
        return false;
    }

    void LogIf(bool _should, params object[] _objects)
    {
        if (_should) Dev.Log("RezFail", _objects);
    }

    bool InRange(GridPosition _fromPosition, GridPosition _targetPosition)
    {
        // A negative range disables the limit: with range -1 every distance passes, and with range
        // 3 a distance of 4 fails.
        if (GridPosition.Distance(_fromPosition, _targetPosition) > range && range >= 0)
        {
            return false;
        }
        return true;
    }

    public bool CanTargetPositionWithoutLineOfSight(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        bool log = _targetPosition == Managers.Control.CursorGridPosition;
        if (!InRange(_targetPosition, _fromPosition))
        {
            //out of range
            LogIf(log, "Too far away");
            return false;
        }
               
        if (_targetPosition == _fromPosition)
        {
            //self target
            LogIf(log, "targeting self");
            return false;
        }

        Person inPosition = Dev.LivingPersonAtPosition(_targetPosition);
        if (inPosition != null)
        {
            // Friendly skeleton in the way?
            if (inPosition.conditions.HasCondition("Inorganic")
                || inPosition.allegiance != Allegiance.Wizards)
            {
                return false;
            }
        }

        foreach (TargetableObject o in Lists.Targets)
        {
            // Friendly skeleton elsewhere?
            if (o != user && o.gridPosition == _targetPosition)
            {
                Person p = o as Person;
                if (p == null)
                {
                    LogIf(log, o, "not a person");
                    continue;
                }
                
                if (p.conditions.HasCondition("Inorganic"))
                {
                    LogIf(log, o, "is inorganic");
                    continue;
                }

                if (p.Alive())
                {
                    LogIf(log, o, "is alive");
                    if (p.allegiance != Allegiance.Wizards)
                    {
                        LogIf(log, o, "is not friend, can't rez");
                        continue;
                    }
                    
                    LogIf(log, o, "is valid! Can target if have LoS");

                    return true;
                }
                else
                {
                    // non conscious unit already at this location
                    return true;
                }
            }
        }

        return false;
    }

    public override bool IsAvailable()
    {
        return base.IsAvailable();
    }

    public override void CommitAbility(GridPosition _position)
    {
        // Is the clicked on target alive?
        target = Dev.LivingPersonAtPosition(_position);
        // Fallbacks when nobody living stands there: first a person of the user's allegiance on
        // the tile, then anyone on it.
        if (target == null) target = Lists.People.FirstOrDefault((person)=>person.gridPosition == _position && person.allegiance == user.allegiance);
        if (target == null) target = Lists.People.FirstOrDefault((person) => person.gridPosition == _position);

        // Did we get one of the original four?
        Wizard wizard = target as Wizard;
        if (wizard != null && wizard.AliveAndReal())
        {
            Managers.Steam.SetAchievement("ACH_LIVE_RES");
        }

        bool diedWithoutBeingSummoned = false;
        Enemy enemy = target as Enemy;
        if (enemy != null && enemy.allegiance != Allegiance.Wizards)
        {
            diedWithoutBeingSummoned = true;
        }

        Managers.Message.SendMessage("Resurrecting", target);

        if (diedWithoutBeingSummoned)
        {
            manaCostOverride = 0;
        }

        // The override lasts only for this call, so the mana cost read inside base.CommitAbility
        // is 0 for a hostile enemy.
        base.CommitAbility(_position);
        manaCostOverride = -1;
    }

    public override GridPosition FindBestTargetPosition(GridPosition _fromPosition)
    {
        GridPosition result = GridPosition.NullGridPosition;
        // Scans adjacent tiles; the last valid one visited wins, and NullGridPosition is returned
        // when none is valid.
        Dev.ForEachAdjacentTile(_fromPosition, (_targetAdjacent) =>
        {
            if (CanTargetPositionFrom(_targetAdjacent, _fromPosition))
            {
                result = _targetAdjacent;
            }
        });
        return result;
    }

    protected override void StartAction(GridPosition _position)
    {
        base.StartAction(_position);

        user.InstantFacePosition(_position);

        PlayImmediateSound();

        bool isWand = false;
        // A living target plays aliveAnimationTrigger, a body the ability's default animation.
        if (target.Alive())
        {
            user.myAnimator.TriggerAbility(aliveAnimationTrigger);

            // When this transference is valid, revival and its sound are not scheduled here.
            if (TransferenceObject.ValidTransferenceForProtectee(target))
            {
                isWand = true;
            }
        }
        else
        {
            TriggerAnimation();
        }

        if (!isWand)
        {
            // Wands deal with transferring the person directly
            target.ResurrectIn(resurrectDelay);
            Managers.Sound.PlaySoundDelayed(resurrectSound, _position.AsVector3(), resurrectSoundDelay);
        }
    }

    protected override void GameplayEffect(GridPosition _position)
    {
        bool isWand = false;
        if (target.Alive())
        {
            if (TransferenceObject.ValidTransferenceForProtectee(target))
            {
                isWand = true;
            }

            // A living target takes damage equal to its maxHealth, with no knockback, from the
            // user's tile.
            target.TakeDamageAndKnockback(target.maxHealth, 0, user.gridPosition.AsVector3(), user, true);
        }

        PlayUseSound();
        CreateMuzzleFlash();

        if (!isWand)
        {
            // A hostile enemy comes back Confused and Stunned, as the logged message describes.
            Enemy enemy = target as Enemy;
            if (enemy != null && enemy.allegiance != Allegiance.Wizards)
            {
                enemy.conditions.AddCondition("Confused", 1);
                enemy.conditions.AddCondition("Stunned", 1);
                Managers.Events.Log(enemy.displayName, "came back Confused: considers everyone hostile, and is Stunned for 1 turn");
            }

            // A revived wizard has its mana set to 1.
            if (target as Wizard != null)
            {
                // Failsafe
                target.mana = 1;
            }
        }

        base.GameplayEffect(_position);

        // The next use needs CommitAbility to set target again before StartAction and
        // GameplayEffect read it.
        target = null;
    }

    public override void HighlightPositionsTargetableWithAbility()
    {
        // highlightPositions is static state shared through AbilitySO, so it is cleared before
        // being refilled.
        AbilitySO.highlightPositions.Clear();

        Dev.ForEachTileInRadius(user.gridPosition, range,
            (_targetPosition) =>
            {
                if (InRange(_targetPosition, user.gridPosition))
                {
                    AbilitySO.highlightPositions.Add(_targetPosition);

                    // Every in-range tile joins the Range area; only targetable ones also get a
                    // Target sprite.
                    if (CanTargetPosition(_targetPosition))
                    {
                        Managers.TileSprite.PlaceTileSprite(Wizards.TileSprite.TileSpriteType.Target, _targetPosition);
                    }
                }
            });

        if (AbilitySO.highlightPositions.Count > 0)
        {
            Managers.TileSprite.PlaceTileSpriteArea(Wizards.TileSprite.TileSpriteType.Range, AbilitySO.highlightPositions);
        }
    }    

    public override void FinishLoadingData()
    {
        base.FinishLoadingData();

        // Resets the override after loading so a leftover value cannot make the ability free.
        manaCostOverride = -1;
    }
}
