/*
 * Runs a looping particle system as a poolable effect. A play request only sets a flag, and the
 * next Update starts the system. A graceful Stop halts emission and waits for the remaining
 * particles to die before the object returns to the pool. EnableObject and DisableObject are the
 * pool hooks, and DisableObject resets every flag so a reused instance can play again.
 */
using UnityEngine;
using Wizards;

namespace Wizards.Effects
{
    public class ContinuousParticleEffect : MonoBehaviour, PoolableObject
    {
        public bool                 playWhenSpawned = true;
        /// <summary>
        /// Not serialized, so it stays false unless code sets it before playback; Update copies it
        /// into the system's prewarm setting at the moment it calls Play.
        /// </summary>
        [System.NonSerialized]
        public bool                 prewarm         = false;

        private ParticleSystem      myParticleSystem;
        private bool                played;
        private bool                readyToPlay;
        private bool                cleaningUp;

        public PoolableObject       createdFrom { get; set; }
        GameObject                  PoolableObject.gameObject   { get   { return gameObject; } }

        private void Awake()
        {
            // Takes the first ParticleSystem on this object or its children; the Play(true),
            // Stop(true) and Clear(true) calls then also cover that system's child systems.
            myParticleSystem = GetComponentInChildren<ParticleSystem>();

            var main = myParticleSystem.main;
            // Play on awake is switched off so that Update decides when playback starts; forcing
            // playWhenSpawned on keeps the same visible result when the object is spawned.
            if (main.playOnAwake) {
                playWhenSpawned = true;     // It happens anyway, because the system is enabled when the object is
                main.playOnAwake = false;
            }

            if (!main.loop) {
                Dev.LogWarning("PFX", "ContinuousParticleEffect created with non-looping particle system:", name);
            }
        }

        private void Update()
        {
            if (readyToPlay && !played) {
                Dev.Log("WindowBurst", "actually play");
                var main    = myParticleSystem.main;
                main.prewarm = prewarm;
                myParticleSystem.Play(true);
                played      = true;
            }
            // Pooling happens here only after Stop has set cleaningUp and every particle has died,
            // so a running effect is never cut off by this path.
            if (!myParticleSystem.IsAlive() && cleaningUp) {
                transform.localRotation = Quaternion.identity;
                transform.localScale = Vector3.one;
                ReturnToPool();
            }
        }

        public void Play()
        {
            readyToPlay = true;
            Dev.Log("WindowBurst", "Play()");
        }

        public void Stop(bool _immediate = false)
        {
            if (_immediate) {
                ReturnToPool();
            }
            else {
                // StopEmitting halts new emission but leaves live particles, so Update keeps
                // polling IsAlive until they are gone.
                myParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);   // can't pool until ejections are done eiher
                readyToPlay = false;
                cleaningUp = true;
            }
        }

        private void ReturnToPool()
        {
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
            Dev.PoolIfPossible(this);
        }

        public void EnableObject()
        {
            gameObject.SetActive(true);
            if (playWhenSpawned) {
                readyToPlay = true;
            }
        }

        public void DisableObject()
        {
            myParticleSystem.Stop(true);
            myParticleSystem.Clear(true);
            played          = false;
            readyToPlay     = false;
            cleaningUp      = false;
            gameObject.SetActive(false);
        }
    }
}
