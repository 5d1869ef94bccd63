/*
 * Keeps the owner's particle effect in step with the condition's count. On each Update it rebuilds
 * the first emission burst so that it fires once for every count.
 */
using UnityEngine;

namespace Wizards.People
{
    [CreateAssetMenu(menuName = "Conditions/GlobbedCondition")]
    public class GlobbedCondition : Condition, UpdateableCondition
    {
        public override void OnOwnerHealthChanged(int _change)
        {
            base.OnOwnerHealthChanged(_change);
        }

        public override void OnAdd()
        {
            base.OnAdd();
        }
        
        public void Update()
        {
            // Without a personPFX there is nothing to adjust, so it only logs a warning.
            if (personPFX == null)
            {
                Dev.LogWarning("GlobbedCondition", "Globbed has no personPFX to adjust, owner:", owner);
                return;
            }
            ParticleSystem particleSystem = personPFX.GetComponent<ParticleSystem>();
            var burst = particleSystem.emission.GetBurst(0);
            // Rebuilds only when cycleCount differs from count; e.g. a count of 4 gives one
            // particle per cycle, repeated 4 times at 2.5 second intervals.
            if (burst.cycleCount != count)
            {
                ParticleSystem.Burst newBurst = new ParticleSystem.Burst(0f, 1);
                newBurst.repeatInterval = 10f / count;
                newBurst.cycleCount = count;
                particleSystem.emission.SetBurst(0, newBurst);
            }
        }
    }
}
