/*
 * Restarts a non-looping particle system each time Play is requested, at most once per frame;
 * several Play calls in one frame give a single restart. Awake logs errors if the system loops or
 * plays on awake, since either would leave it running outside these requests.
 */
using UnityEngine;
using Wizards;

namespace Wizards.Effects
{
    public class RepeatableParticleEffect : MonoBehaviour
    {
        ParticleSystem myParticleSystem;
        bool readyToPlay;

        private void Awake()
        {
            myParticleSystem = GetComponentInChildren<ParticleSystem>();
            if (myParticleSystem.main.loop) {
                Dev.LogError("PFX", "RepeatableParticleEffect created with looping particle system:", name);
            }
            if (myParticleSystem.main.playOnAwake) {
                Dev.LogError("PFX", "RepeatableParticleEffect created with playOnAwake:", name);
            }
        }

        private void Update()
        {
            if (readyToPlay) {
                // A system still playing is stopped first, so the following Play starts the effect
                // over from the beginning.
                if (myParticleSystem.isPlaying) {
                    // not an error, because we will often hit this as the last ripple has just finished - there's usually another queued in 
                    myParticleSystem.Stop(true);
                }
                readyToPlay = false;
                myParticleSystem.Play(true);
            }
        }

        public void Play()
        {
            readyToPlay = true;
        }
    }
}
