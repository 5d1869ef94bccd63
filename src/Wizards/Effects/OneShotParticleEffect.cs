/*
 * Plays a non-looping particle system once and returns the object to the pool after its particles
 * die. Playback is requested through Play, or on spawn when playWhenSpawned is set, and it starts
 * in the next Update. DisableObject stops and clears the system and resets the flags so a pooled
 * instance can play again.
 */
using UnityEngine;
using Wizards;

namespace Wizards.Effects
{
    public class OneShotParticleEffect : MonoBehaviour, PoolableObject
    {
        public bool                 playWhenSpawned     = true;

        private ParticleSystem myParticleSystem;
        private bool played;
        private bool readyToPlay;

        public PoolableObject       createdFrom         { get; set; }
        GameObject                  PoolableObject.gameObject   { get   { return gameObject; } }

        private void Awake()
        {
            myParticleSystem = GetComponentInChildren<ParticleSystem>();
            // A looping system never stops being alive, so it would never reach the pooling check
            // in Update.
            if (myParticleSystem.main.loop) {
                Dev.LogError("PFX", "OneShotParticleEffect created with looping particle system:", name);
            }
        }

        private void Update()
        {
            if (readyToPlay && !played) {
                Dev.Log("WindowBurst", "actually play");
                myParticleSystem.Play(true);
                played = true;
            }
            // The played guard keeps the object out of the pool before it has started, when the
            // system is also not alive.
            if (!myParticleSystem.IsAlive() && played) {
                Dev.PoolIfPossible(this);
            }
        }

        public void Play()
        {
            readyToPlay = true;
            Dev.Log("WindowBurst", "Play()");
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
            played = false;
            readyToPlay = false;
            gameObject.SetActive(false);
        }
    }
}
