/*
 * Wraps the AudioSource on the same GameObject as one music or commentary voice, adding fades,
 * pause and rewind. At most one fade coroutine runs at a time, tracked in running. While running
 * is set the coroutine owns the volume; once it clears, Update takes over and keeps the volume in
 * line with the sound settings. Music instances duck under commentary, which MusicManager plays on
 * a separate instance.
 */
using System.Collections;
using UnityEngine;
using Wizards;

namespace Wizards.Music {
    public class MusicAudioSource : MonoBehaviour
    {
        /// <summary>
        /// Ceiling for music volume while commentary is playing.
        /// </summary>
        private static readonly float musicBehindCommentaryVolume = 0.1f;
        private AudioSource mySource;
        private Coroutine running;
        /// <summary>
        /// Per-track multiplier applied on top of the volume from the sound settings.
        /// </summary>
        private float volumeAdjust;
        private bool isCommentary = false;

        public bool isPlaying { get { return mySource.isPlaying; } }
        public AudioClip clip { get { return mySource.clip; } }

        void Awake()
        {
            mySource = GetComponent<AudioSource>();
            mySource.loop = true;
            running = null;
            volumeAdjust = 1f;
            isCommentary = false;
        }

        public void SetLooping(bool looping)
        {
            mySource.loop = looping;
        }

        public void SetAsCommentary(bool _isCommentary = true)
        {
            isCommentary = _isCommentary;
            // Commentary also skips listener effects.
            mySource.bypassListenerEffects = _isCommentary;
        }

        void Update()
        {
            if (running == null && mySource.isPlaying)
            {
                float _newVolume = (isCommentary ?
                    Managers.Sound.GetVolume(SoundType.Commentary) :
                    Managers.Sound.GetVolume(SoundType.Music)) * volumeAdjust;

                // adjust our volume down if the commentary source is playing
                if( !isCommentary )
                {
                    // Music moves toward its target at one volume unit per unscaled second instead
                    // of jumping. Going from 0.8 down to the 0.1 ceiling takes about 0.7 seconds,
                    // and the ramp still runs when time scale is zero.
                    float _targetVolume = Managers.Music.CommentaryIsPlaying() ? Mathf.Min(_newVolume, musicBehindCommentaryVolume) : _newVolume;

                    if( mySource.volume < _targetVolume )
                        _newVolume = Mathf.Min(mySource.volume + Time.unscaledDeltaTime, _targetVolume);
                    else if( mySource.volume > _targetVolume )
                        _newVolume = Mathf.Max(mySource.volume - Time.unscaledDeltaTime, _targetVolume);
                    else
                        _newVolume = _targetVolume;
                }

                mySource.volume = _newVolume;
            }
        }

        /// <summary>
        /// Stopping the previous coroutine first keeps a fade-in and a fade-out from both writing
        /// the volume.
        /// </summary>
        private void Run(IEnumerator _routine)
        {
            if (running != null) StopCoroutine(running);
            running = StartCoroutine(_routine);
        }

        public void PlayTrack(AudioClip _clip, float _fadeInTime = 0f, float _volumeAdjust = 1f)
        {
            mySource.priority = Managers.Music.musicPriority;
            volumeAdjust = _volumeAdjust;

            // volumeAdjust is set before this check, so a repeat call for the same clip still
            // changes the multiplier that Update applies.
            if( mySource.isPlaying && _clip == mySource.clip )
            {
                Dev.Log("Music", "already playing clip:", _clip.name, "ignoring PlayTrack()");
                return;
            }

            if (_fadeInTime <= 0f)
            {
                // Cancelling the coroutine here also cancels a fade-out that would have destroyed
                // this object.
                if (running != null) { StopCoroutine(running); running = null; }
                mySource.clip = _clip;
                mySource.Play();
            }
            else
            {
                mySource.clip = _clip;
                Run(FadeInRoutine(_fadeInTime));
            }
        }

        public void Stop(float _fadeOutTime = 0f)
        {
            if (mySource.isPlaying && _fadeOutTime > 0f)
                Run(FadeOutRoutine(_fadeOutTime, false));
            else
                mySource.Stop();
        }

        public void PlayOrPause()
        {
            if (mySource.isPlaying)
                mySource.Pause();
            else
                mySource.Play();
        }

        public void Pause()
        {
            if (mySource.isPlaying)
                mySource.Pause();
        }

        public float Progress()
        {
            return mySource.time;
        }

        public void Rewind()
        {
            // Jumps back 30 seconds, clamped to the start of the clip.
            mySource.time = Mathf.Max(0f, mySource.time - 30f);
        }

        public void StopAndDestroy(float _fadeOutTime = 0f)
        {
            if (mySource.isPlaying && _fadeOutTime > 0f)
                Run(FadeOutRoutine(_fadeOutTime, true));
            else
            {
                mySource.Stop();
                gameObject.SetActive(false);
                Destroy(gameObject);
            }
        }

        private IEnumerator FadeInRoutine(float _fadeTime)
        {
            // Stop then Play restarts the clip from the beginning. The volume then ramps from 0 to
            // the full Music level times volumeAdjust.
            mySource.Stop();
            mySource.Play();

            for (float _timer = 0; _timer < _fadeTime; _timer += Time.unscaledDeltaTime)
            {
                mySource.volume = (_timer / _fadeTime) * Managers.Sound.GetVolume(SoundType.Music) * volumeAdjust;
                yield return null;
            }
            mySource.volume = Managers.Sound.GetVolume(SoundType.Music) * volumeAdjust;
            // Clearing running hands volume control back to Update.
            running = null;
        }

        private IEnumerator FadeOutRoutine(float _fadeTime, bool _destroy)
        {
            // Current volume as a fraction of the full level, so a ducked track fades from where
            // it is. At 0.1 with a full level of 0.5 this gives 0.2, and the fade runs from 0.1
            // down to 0.
            float _initialVolume = mySource.volume / (Managers.Sound.GetVolume(SoundType.Music) * volumeAdjust);
            // Lower priority numbers are more important, so a fading track gives up voices to the
            // incoming one.
            mySource.priority += 1;
            for (float _timer = 0; _timer < _fadeTime; _timer += Time.unscaledDeltaTime)
            {
                mySource.volume = (1f - (_timer / _fadeTime)) * _initialVolume * Managers.Sound.GetVolume(SoundType.Music) * volumeAdjust;
                yield return null;
            }
            mySource.Stop();

            if (_destroy)
            {
                gameObject.SetActive(false);
                Destroy(gameObject);
            }
            running = null;
        }
    }
}
