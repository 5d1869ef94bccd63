/*
 * Wizard that gets one Poisoned condition at level start. Between 2 and 3 seconds later, once in
 * game mode, it sends a SeerPoisoned message and plays its poison sound; stopping the timer makes
 * this happen only once.
 */
using UnityEngine;
using Wizards;
using Wizards.People;

public class PoisonedWizard : Wizard
{
    ManualTimer annotationTimer = new ManualTimer(1);

    public override void StartOfLevel()
    {
        base.StartOfLevel();
        conditions.AddCondition("Poisoned", 1);
        annotationTimer.SetAndStart(2f + Random.Range(0, 1f));

    }
    protected override void Update()
    {
        base.Update();

        if (annotationTimer.Complete && Mode.Game())
        {
            Managers.Message.SendMessage("SeerPoisoned", this);
            Managers.Sound.PlaySound(poisonSound, SoundType.Gameplay);

            annotationTimer.Stop();
        }
    }
    public AudioClip poisonSound;
}
