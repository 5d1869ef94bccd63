/*
 * Ability that grants extra action points to a friend by throwing an instant, zero-knockback
 * grenade whose damage value is actionsTransferred. The TimeBoostBigTime perk widens targeting
 * from a single living friendly to any ground tile, gives the grenade a blast of range 1, and
 * changes the preview to match. Targeting, the throw and the preview each check the perk on their
 * own.
 */
using System.Linq;
using UnityEngine;
using Wizards;
using Wizards.Interactive;
using Wizards.People;
using Wizards.SaveSystem;
using Wizards.UI;

[CreateAssetMenu(menuName = "Abilities/Time Boost")]
public class TimeBoost : AbilitySO, ILineOfSightAbility
{
    [Header("Time Boost")]
    public int actionsTransferred;
    public int manaTransferred;
    public string saveName;
    /// <summary>
    /// The save key comes from the asset's saveName, so assets sharing this class can keep separate
    /// data.
    /// </summary>
    public override string AbilityClassName
    {
        get { return saveName; }
    }

    protected override bool highlightTargettablePositionsAsArea
    {
        get { return true; }
    }

    public bool useLineOfSight
    {
        get { return true; }
    }

    public bool blockedByTargets
    {
        get { return false; }
    }

    public bool blockedByCover
    {
        get { return false; }
    }

    public bool blockedByShields
    {
        get { return false; }
    }

    public GridPosition lineOfSightSource
    {
        get { return user.gridPosition; }
    }

    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        return CanTargetPositionWithoutLineOfSight(_targetPosition, _fromPosition)
            && Dev.NoWallsOrDoorsBetween(_fromPosition, _targetPosition);
    }

    /// <summary>
    /// Without the perk, the target tile must hold a living person who appears in the user's
    /// friendly list.
    /// </summary>
    public bool CanTargetPositionWithoutLineOfSight(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        if (IsAvailable() && Dev.PositionIsOnGround(_targetPosition))
        {
            //With the big time perk, can boost anyone
            if (user.HasSpecialPerk("TimeBoostBigTime"))
            {
                return true;
            }
            else
            {
                Person target = Dev.LivingPersonAtPosition(_targetPosition);
                if (user.GetFriendlyTargetsList(false).Contains(target))
                {
                    return true;
                }
            }
        }
        return false;
    }

    protected override void StartAction(GridPosition _position)
    {
        base.StartAction(_position);

        user.InstantFacePosition(_position);
        TriggerAnimation();
    }

    protected override void GameplayEffect(GridPosition _position)
    {
        PlayImmediateSound();
        GameObject boostPrefab = Instantiate(projectilePrefab, user.transform.position, Quaternion.identity);
        Managers.Level.SetObjectsContainer(boostPrefab);

        var extraRange = user.HasSpecialPerk("TimeBoostBigTime") ? 1 : 0;
        Grenade grenade = boostPrefab.GetComponent<Grenade>();
        // Damage carries actionsTransferred, knockback is 0, detonation is instant, and the range
        // is 1 with the perk, else 0.
        grenade.Configure(actionsTransferred, 0, description, true, extraRange, user, false);
        grenade.Throw(_position.AsVector3());
    }

    public override void WizardPreviewUseOnPosition(GridPosition _targetPosition, GridPosition _sourcePosition)
    {
        if (user.HasSpecialPerk("TimeBoostBigTime"))
        {
            WizardPreviewUseOnPositionExplosion(_targetPosition, _sourcePosition, 1);
        }
        else
        {
            base.WizardPreviewUseOnPosition(_targetPosition, _sourcePosition);
        }
    }

    /// <summary>
    /// Adds a +N status item for action points and one for mana, each only when its amount is above
    /// 0.
    /// </summary>
    public override void ShowStatusItems(StatusItemList _statusItems)
    {
        base.ShowStatusItems(_statusItems);
        if (actionsTransferred > 0)
        {
            _statusItems.ShowStatusItem("+" + Dev.SpaceTagEm(0.2f) + actionsTransferred, Managers.StatusItems["AddActionPoint"]);
        }
        if (manaTransferred > 0)
        {
            _statusItems.ShowStatusItem("+" + Dev.SpaceTagEm(0.2f) + manaTransferred, Managers.StatusItems["AddMana"]);
        }
    }
}
