/*
 * Poisoned wizard whose health is set to 3 after the base level setup.
 */
using UnityEngine;
using Wizards;

public class PoisonedSeer : PoisonedWizard {
    public override void StartOfLevel()
    {
        base.StartOfLevel();
        currentHealth = 3;
    }
}
