using UnityEngine;
using Wizards.People;

// Grants all friendlies armor.
[CreateAssetMenu(menuName = "Abilities/SpectralKevlar")]
public class SpectralKevlar : AbilitySO
{
    [Header("Spectral Kevlar")]
    public int armourAmount = 1;

    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        return true;
    }

    /// <summary>
    /// A constant low rank means every source position is valued the same.
    /// </summary>
    public override int RankSourcePosition(GridPosition _usePosition)
    {
        return 1; //it's somewhat a priority, but better off waiting for higher ones if possible.
    }

    protected override void StartAction(GridPosition _position)
    {
        base.StartAction(_position);

        // Grant armour to friendies that currently have less armour than this armour amount
        foreach (Person _friendly in user.GetFriendlyTargetsList(false))
        {
            // Units already at or above armourAmount are skipped. The condition is built with a
            // fixed value of 1, not armourAmount.
            if (_friendly.currentArmour < armourAmount)
            {
                _friendly.conditions.ReplaceCondition(new SpectralKevlarCondition(1));
            }
        }

        //Play shared kevlar sound
        PlayUseSound();

        // Trigger animation.
        TriggerAnimation();
    }

    protected override void LogUse(GridPosition _position)
    {
        Managers.Events.Log(user.displayName, "used", displayName);
    }
}
