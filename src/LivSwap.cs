/*
 * Defines a swap ability that can swap with any solid targetable object and does not notify
 * targets. It is available only when the user can afford it, is alive and on the ground, and is
 * neither Stunned nor Off.
 */
using UnityEngine;
using Wizards;

[CreateAssetMenu(menuName = "Abilities/Liv Swap")]
public class LivSwap : Swap
{
    public override bool IsAvailable()
    {
        Managers.Turn.IsWizardTurn(); //Guard forconditions after someone just died on wizard turn - turn ending happens async
        return user != null && user.CanAffordAbility(this) && user.Alive() && user.IAmOnGround()&& (!user.conditions.HasCondition("Stunned")) && (!user.conditions.HasCondition("Off"));
    }
    /// <summary>
    /// Left empty, so swapped targets get no notification.
    /// </summary>
    protected override void NotifyTargets(GridPosition _position)
    {
        
    }

    public override void CommitAbility(GridPosition _position)
    {
        Dev.Log("PreEmpt", "swap CommitAbility");
        base.CommitAbility(_position);
    }


    /// <summary>
    /// Any solid target counts; an empty tile returns null.
    /// </summary>
    protected override GameObject SwappableObjectAtPosition(GridPosition position)
    {
        TargetableObject targ = Dev.SolidTargetAtPosition(position);
        if(targ == null)
        {
            return null;
        }
        return targ.gameObject;
    }
}
