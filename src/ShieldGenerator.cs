/*
 * While unused, the generator adds a Shielded condition of healthIncrease to every living enemy at
 * level start and after each enemy turn, then shows the health signal for two seconds. Enabled
 * generators sit in a shared list. Using one removes its share of Shielded from every person, the
 * share being an even split among the still-unused generators.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using Wizards;
using Wizards.People;
using Wizards.Interactive;

public class ShieldGenerator : Interactible
{
    public AudioClip stopSound;
    public AudioClip applySound;
    public int healthIncrease;
    public GameObject onPart;
    public Animator animator;

    protected override void OnEnable()
    {
        base.OnEnable();
        Lists.ShieldGenerators.Add(this);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        Lists.ShieldGenerators.Remove(this);
    }

    public void StartOfLevel()
    {
        AddShielding();
    }

    public void OnEndOfEnemyTurn()
    {
        AddShielding();
    }

    void AddShielding()
    {
        if (!used)
        {
            Managers.Sound.PlaySound(applySound, transform.position);

            foreach (Person enemy in Lists.LivingPeopleOfAllegiance(Allegiance.Enemies))
            {
                enemy.conditions.AddCondition("Shielded", healthIncrease);
            }
            showHealthTimer.Start();
        }
    }

    /// <summary>
    /// Runs for two seconds after shielding; Update shows the health signal each frame until it
    /// completes, then stops it.
    /// </summary>
    private ManualTimer showHealthTimer = new ManualTimer(2f);
    private void Update()
    {
        if(showHealthTimer.IsRunning())
        {
            Managers.UI.ShowHealthSignal();
        }

        if(showHealthTimer.Complete)
        {
            showHealthTimer.Stop();
        }

        // The on-part and animator are re-synced from used every frame rather than only when it
        // changes.
        onPart.SetActive(!used);
        Dev.Log("ShieldGenAnim", gameObject.name, "used", used);
        animator.SetBool("on", !used);
        Dev.Log("ShieldGenAnim", "on?", animator.GetBool("on"));
    }

    public override void UsedBy(Person person)
    {
        if (!used)
        {
            Managers.Sound.PlaySound(stopSound, transform.position);


            // This generator is still unused inside this branch, so it counts itself; e.g. three
            // unused generators give a multiplier of 1/3.
            float allShieldGensMultiplier = 1f / Lists.ShieldGenerators.Where(gen => !gen.used).Count();
            foreach (Person person2 in Lists.People)
            {
                // Rounded up, so 5 Shielded with a 1/3 share removes ceil(1.67) = 2. The last
                // unused generator has a share of 1 and removes all of it.
                int adjustment = Mathf.CeilToInt(person2.conditions.GetConditionCount("Shielded") * allShieldGensMultiplier);
                person2.conditions.ChangeConditionCount("Shielded", adjustment * -1);
            }

        }
        base.UsedBy(person);
    }
}
