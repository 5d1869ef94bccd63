/*
 * Instant grenade asset that only adds a configurable perkToRemove reference to its parent's
 * behavior.
 */
using UnityEngine;
using Wizards;
using Wizards.Interactive;
using Wizards.People;
using Wizards.Perks;

[CreateAssetMenu(menuName = "Abilities/Throw Prologue Grenade")]
public class ThrowPrologueGrenade : ThrowInstantGrenade
{
    public CharacterPerk perkToRemove;
}
