/*
 * Base types for casual speech scripts driven by an integer stage. The triggered variant waits at
 * stage 0 until a subclass calls TriggerSpeech. On the next Update it plays its speech once, marks
 * the state complete, and moves past stage 1. OnDestroy lets subclasses remove message listeners,
 * and does so only while the message manager exists.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Wizards.Dialog.Speech
{
    public abstract class CasualSpeechScript
    {
        public int stage;

        public abstract string displayName { get; }

        public abstract string saveName { get; }

        public abstract void Update(CasualSpeechState _state);

        public void Progress()
        {
            stage++;
        }

        public virtual void OnDestroy()
        {
            // Override to clean up events
        }
    }

    public abstract class TriggeredCasualSpeechScript : CasualSpeechScript
    {
        public abstract void PlaySpeech(CasualSpeechState _state);

        /// <summary>
        /// Sealed so that each triggered script plays through the same sequence: at stage 1 it
        /// plays, completes, and moves to stage 2, so later Updates do nothing.
        /// </summary>
        public sealed override void Update(CasualSpeechState _state)
        {
            if (stage == 1)
            {
                PlaySpeech(_state);
                _state.MarkComplete();
                Progress();
            }
        }

        protected void TriggerSpeech()
        {
            // Only moves 0 to 1, so repeated triggers before playback, or any trigger after it,
            // change nothing.
            if (stage == 0) Progress();
        }
        
        public override void OnDestroy()
        {
            base.OnDestroy();

            if (Managers.Message != null)
            {
                OnRemoveListeners();
            }
        }

        public virtual void OnRemoveListeners()
        {
            // Override to remove message listeners
        }
    }
}
