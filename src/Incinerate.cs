/*
 * Defines an ability that spends all of the user's current mana as damage against one living
 * person. Targeting needs a living person on the tile and no walls or doors in between. Preview
 * and commit both copy the mana into damage first, so the previewed number matches the hit. On
 * effect the person takes that damage, and gets the configured condition if they can take fire
 * damage.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Wizards;
using Wizards.People;

[CreateAssetMenu(menuName = "Abilities/Incinerate")]
public class Incinerate: AbilitySO
{
    
    public Condition conditionToApply;

    /// <summary>
    /// The cost is whatever mana the user holds, so a user with 7 mana pays 7 and deals 7.
    /// </summary>
    public override int ManaCost 
    { get
        {return user.mana;}
    }

    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _sourcePosition)
    {
        bool success = true;

        if(!Dev.NoWallsOrDoorsBetween(_targetPosition,_sourcePosition))
        {
            success = false;
        }
        if(Dev.LivingPersonAtPosition(_targetPosition) == null)
        {
            success = false;
        }
        
        return success;
    }

    public override void CommitAbility(GridPosition _position)
    {
        // Mana is read here, before the base commit runs, so damage reflects the mana held at the
        // moment of use.
        damage = ManaCost;
        base.CommitAbility(_position);
    }

    protected override void StartAction(GridPosition _position)
    {
        TriggerAnimation();
        base.StartAction(_position);
    }

    public override void WizardPreviewUseOnPosition(GridPosition _targetPosition, GridPosition _sourcePosition)
    {
        damage = ManaCost;
        
        base.WizardPreviewUseOnPosition(_targetPosition, _sourcePosition);
    }

    protected override void GameplayEffect(GridPosition _position)
    {
        base.GameplayEffect(_position);

        Person p = Dev.LivingPersonAtPosition(_position);
        if(p != null)
        {
            p.TakeDamage(damage, user.gridPosition, user);

            // The condition is added only after damage, and only for people who can take fire
            // damage.
            if(Dev.CanTakeFireDamage(p))
            {
                p.conditions.AddCondition(conditionToApply.SaveName);
            }
        }

        PlayUseSound();
    }

}
