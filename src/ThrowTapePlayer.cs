/*
 * Single-use instant grenade for wizards. It is available only while the Wizard flag hasTapePlayer
 * is set, and committing clears that flag before the base commit runs.
 */
using UnityEngine;
using Wizards.People;
using Wizards.Perks;

[CreateAssetMenu(menuName = "Abilities/Throw Tape Player")]
public class ThrowTapePlayer : ThrowInstantGrenade
{
    public override bool IsAvailable()
    {
        var wizard = user as Wizard;
        return wizard != null && wizard.hasTapePlayer && base.IsAvailable();
    }

    public override void CommitAbility(GridPosition _position)
    {
        Wizard wizard = user as Wizard;
        if (wizard != null)
        {
            wizard.hasTapePlayer = false;
        }
        base.CommitAbility(_position);
    }
}
