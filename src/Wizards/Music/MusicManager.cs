/*
 * Decides what music plays and on which MusicAudioSource. Ordinary tracks each get a fresh source
 * instantiated from musicSourcePrefab, which is destroyed when stopped; scene music reuses the
 * single permanentMusicSource. currentSource points at whichever one is active. After an intro or
 * level-complete, the first non-scene track is preceded by the breach sting and a delay, tracked
 * by playedBreachSting and the pending routine. Developer commentary runs on its own source, and
 * while it is active the scene, intro and gameplay entry points do nothing.
 */
using System;
using System.Collections;
using UnityEngine;
using Wizards.SaveSystem;
using Wizards.Stages;

namespace Wizards.Music
{
    public class MusicManager : MonoBehaviour
    {
        public MusicData musicData;
        public GameObject musicSourcePrefab;
        public MusicAudioSource permanentMusicSource;

        [Header("Sound Priorities (lower is more important)")]
        [Range(0, 256)]
        public int musicPriority;

        [Range(0, 256)]
        public int breachPriority;

        /// <summary>
        /// False after an intro or level complete, so the next non-scene track goes through the
        /// breach sting. Set true once a sting starts or is skipped.
        /// </summary>
        private bool playedBreachSting;
        /// <summary>
        /// Clip waiting for the sting delay to end; while it is set, requests on the skip path are
        /// refused.
        /// </summary>
        private AudioClip breachStingPendingClip;
        private Coroutine pendingBreachStingRoutine;
        /// <summary>
        /// Seconds between the sting starting and the track starting, measured in scaled time by
        /// WaitForSeconds.
        /// </summary>
        public float musicDelayAfterBreachSting;
        private MusicAudioSource currentSource;
        private MusicAudioSource commentarySource;
        private bool playingDevCommentary = false;

        [NonSerialized] public bool commentaryCanComplete = false;
        
        public AudioClip PlayingClip
        {
            get
            {
                return currentSource != null && currentSource.isPlaying && currentSource.clip != null ?
                    currentSource.clip :
                    null;
            }
        }

        public string PlayingClipName
        {
            get
            {
                return PlayingClip == null ? "<none>" : PlayingClip.name;
            }
        }

        /// <summary>
        /// Unlike PlayingClip, this still returns the clip after commentary has finished or been
        /// paused.
        /// </summary>
        AudioClip CommentaryClip
        {
            get
            {
                return commentarySource != null && commentarySource.clip != null ?
                    commentarySource.clip :
                    null;
            }
        }

        private void Update()
        {
            // Unity's overloaded equality makes a destroyed source compare equal to null. If the
            // commentary object is destroyed without StopCommentary, this clears the flag and
            // unblocks music calls.
            if( playingDevCommentary && commentarySource == null )
            {
                commentarySource = null;
                playingDevCommentary = false;
            }
        }

        MusicAudioSource InstantiateMusicSource()
        {
            return GameObject.Instantiate(musicSourcePrefab, Vector3.zero, Quaternion.identity).GetComponent<MusicAudioSource>();
        }

        /// <summary>
        /// Checks in order: active commentary, then a playing permanent source when
        /// _dontInterruptMusic is set, then an override clip, then the first SceneMusic found in
        /// the scene, otherwise a 0.5 second fade to silence. Looping is set only on the SceneMusic
        /// path.
        /// </summary>
        public void StartMusicForScene( bool _dontInterruptMusic, AudioClip _overrideClip = null, float _volumeAdjust = 1f )
        {
            if( playingDevCommentary)
                return;

            if ( _dontInterruptMusic && currentSource == permanentMusicSource && currentSource.isPlaying)
            {
                Dev.Log("MusicManager", "Scene set to no interrupt music, continuing to play:", PlayingClipName);
                return;
            }

            SceneMusic sceneMusic = FindObjectOfType<SceneMusic>();
            if (_overrideClip != null)
            {
                Dev.Log("MusicManager", "Playing track set in stage list:", _overrideClip );
                PlaySceneMusicClip(_overrideClip, _volumeAdjust);
            }
            else if (sceneMusic != null && sceneMusic.track != null)
            {
                Dev.Log("MusicManager", "Playing track from config object in scene:", sceneMusic.track.name);
                PlaySceneMusicClip(sceneMusic.track, sceneMusic.volumeAdjust);
                SetLooping(sceneMusic.looping);
            }
            else
            {
                Dev.Log("MusicManager", "Scene has no music configured, stopping music");
                StopMusic(0.5f);
            }
        }

        public void SetLooping(bool looping)
        {
            if (currentSource != null)
                currentSource.SetLooping(looping);
        }

        public void PlayIntroMusic(LevelFile _level, MusicTrackName _trackName)
        {
            if( playingDevCommentary)
                return;

            // With no track named, uses the act's breach intro track when the level's stage and
            // act are found and the act index fits defaultActTracks; otherwise falls back to
            // levelIntro.
            if (_trackName == MusicTrackName.None)
            {
                AudioClip _defaultTrack = null;

                LoadableStage _stage = Managers.Stage.stageList.FindStageByLevel(_level);
                if (_stage != null)
                {
                    int _actIndex = Managers.Stage.stageList.FindActIndexForStage(_stage);
                    if( _actIndex >= 0 && _actIndex < musicData.defaultActTracks.Count)
                    {
                        MusicTrackName _introTrackName = musicData.defaultActTracks[_actIndex].breachIntroTrack;
                        if (_introTrackName != MusicTrackName.None)
                        {
                            _defaultTrack = musicData.GetTrackByName(_introTrackName);
                        }
                    }
                }

                if (_defaultTrack == null)
                    _defaultTrack = musicData.levelIntro;

                PlayIntroMusic(_defaultTrack);
            }
            else
            {
                LoadableStage _stage = Managers.Stage.stageList.FindStageByLevel(_level);
                int _actIndex = Managers.Stage.stageList.FindActIndexForStage(_stage);
                PlayIntroMusic(musicData.GetTrackByName(_trackName));
            }
        }

        void PlayIntroMusic(AudioClip _clip)
        {
            if( playingDevCommentary)
                return;

            // A clip that is already playing is kept, but the sting flag is reset either way.
            if (PlayingClip != _clip)
            {
                StopMusic();
                currentSource = InstantiateMusicSource();
                currentSource.PlayTrack(_clip, 0.5f);
            }
            playedBreachSting = false;
        }

        public void PlayLevelComplete()
        {
            StopMusic(0.1f);
            playedBreachSting = false;
            // A one-shot played through the sound manager, outside currentSource, at
            // breachPriority.
            AudioSource _spotFx = Managers.Sound.PlaySound(musicData.levelComplete, SoundType.Music);
            _spotFx.priority = breachPriority;
        }

        public void PlayGameplayMusic(MusicTrackName _trackName, LevelFile _level, bool _skipBreachSting = false)
        {
            if( playingDevCommentary)
                return;

            AudioClip _track = null;
            if( _trackName != MusicTrackName.None)
                _track = musicData.GetTrackByName(_trackName);

            // A track name that is None or not found falls back to the act's default musicTrack.
            // The clip can still end up null.
            if (_track == null)
            {
                LoadableStage _stage = Managers.Stage.stageList.FindStageByLevel(_level);
                if (_stage != null)
                {
                    int _actIndex = Managers.Stage.stageList.FindActIndexForStage(_stage);
                    if (_actIndex >= 0 && _actIndex < musicData.defaultActTracks.Count)
                    {
                        MusicTrackName _defaultTrackName = musicData.defaultActTracks[_actIndex].musicTrack;
                        if (_defaultTrackName != MusicTrackName.None)
                        {
                            _track = musicData.GetTrackByName(_defaultTrackName);
                        }
                    }
                }
            }

            PlayMusicClip(_track, _skipBreachSting);
        }

        public void PlayMusicClip( AudioClip _toPlay, bool _skipBreachSting = false)
        {
            PlayMusicClipInternal(_toPlay, _skipBreachSting, false, 1f);
        }

        public void PlaySceneMusicClip(AudioClip _toPlay, float _volumeAdjust = 1f )
        {
            PlayMusicClipInternal(_toPlay, true, true, _volumeAdjust);
        }

        private void PlayMusicClipInternal(AudioClip _toPlay, bool _skipBreachSting, bool _permanent, float _volumeAdjust )
        {
            Dev.Log("MusicStart", PlayingClip, _toPlay);
            // Skips only when the same clip is playing on the same kind of source, so moving a
            // clip between the permanent source and an instanced one restarts it.
            if (PlayingClip == _toPlay && _permanent == (currentSource == permanentMusicSource))
            {
                Dev.Log("MusicStart", "are the same, skipping");
                return;
            }
            Dev.Log("MusicStart", "are not the same");
            
            if (currentSource != null && currentSource.isPlaying)
            {
                Dev.Log("MusicStart", "Stopping previous track", PlayingClip);
                StopMusic(0.5f);
            }

            // If the permanent source was just stopped above, PlayTrack's fade-in replaces its
            // fade-out, because a MusicAudioSource runs one coroutine at a time. Scene music also
            // cancels any pending sting and counts the sting as played.
            if ( _permanent)
            {
                CancelBreachSting();
                playedBreachSting = true;
                currentSource = permanentMusicSource;
                currentSource.PlayTrack(_toPlay, 0.5f, _volumeAdjust);
            }
            else if (_skipBreachSting || playedBreachSting)
            {
                // A sting already in progress wins: a repeat of its clip is ignored, and a
                // different clip is refused with an error.
                if( breachStingPendingClip != null)
                {
                    if( breachStingPendingClip == _toPlay)
                    {
                        Dev.LogWarning("MusicStart", "Tried to play music clip", Dev.Quote(_toPlay), "again while breach sting in progress, doing nothing");
                        return;
                    }
                    else
                    {
                        Dev.LogError("MusicStart", "Tried to play new music clip", Dev.Quote(_toPlay), "while breach sting in progress, NOT playing new clip");
                        return;
                    }
                }
                playedBreachSting = true;
                currentSource = InstantiateMusicSource();
                currentSource.PlayTrack(_toPlay, 0.5f);
            }
            else
            {
                // StartCoroutine runs the routine up to its first yield. So playedBreachSting and
                // breachStingPendingClip are already set when this returns, and calls made during
                // the delay take the branch above.
                pendingBreachStingRoutine = StartCoroutine(BreachStingRoutine(_toPlay));
            }
        }

        private void CancelBreachSting()
        {
            // Cancels only a routine that is still waiting; the sting sound itself keeps playing.
            if (pendingBreachStingRoutine != null)
            {
                StopCoroutine(pendingBreachStingRoutine);
                pendingBreachStingRoutine = null;
                breachStingPendingClip = null;
            }
        }

        public void StopMusic(float _fadeOutTime = 0f)
        {
            CancelBreachSting();
            if (currentSource != null)
            {
                // The permanent source is only stopped, since it is reused. Instanced sources are
                // destroyed after their fade.
                if( currentSource == permanentMusicSource)
                {
                    permanentMusicSource.Stop(_fadeOutTime);
                    currentSource = null;
                }
                else
                {
                    currentSource.StopAndDestroy(_fadeOutTime);
                    currentSource = null;
                }
            }
        }

        private IEnumerator BreachStingRoutine(AudioClip _musicClip)
        {
            // While commentary is active nothing plays, and playedBreachSting stays false.
            if( playingDevCommentary)
                yield break;

            playedBreachSting = true;
            breachStingPendingClip = _musicClip;
            AudioSource _spotFx = Managers.Sound.PlaySound(musicData.breachSting, SoundType.Music);
            _spotFx.priority = breachPriority;

            yield return new WaitForSeconds(musicDelayAfterBreachSting);
            // After the delay the track starts on a new source with a 0.1 second fade-in, and the
            // pending state is cleared.
            currentSource = InstantiateMusicSource();
            currentSource.PlayTrack(_musicClip, 0.1f);
            breachStingPendingClip = null;
            pendingBreachStingRoutine = null;
        }

        private void PlayCommentaryClip(AudioClip _toPlay)
        {
            // The same clip is skipped even after it has finished, because CommentaryClip does not
            // check whether it is playing. A different clip replaces the old source at once, with
            // no fade.
            if (CommentaryClip == _toPlay)
            {
                Dev.Log("MusicStart", "are the same, skipping");
                return;
            }

            if (commentarySource != null)
            {
                Dev.Log("MusicStart", "Stopping previous track", PlayingClip);
                commentarySource.StopAndDestroy();
                commentarySource = null;
            }

            commentarySource = InstantiateMusicSource();
            commentarySource.SetAsCommentary(true);
            commentarySource.SetLooping(false);
            commentarySource.PlayTrack(_toPlay);
        }

        public bool PlayDeveloperCommentary(string _name)
        {
            if (string.IsNullOrWhiteSpace(_name))
                return false;

            // The lookup is nearest-name, so any non-empty commentary list yields a clip; the
            // false return below happens only when the list is empty.
            AudioClip _track = musicData.GetCommentaryTrackForName(_name);

            if (_track != null)
            {
                PlayDeveloperCommentary(_track);
                return true;
            }

            Dev.LogError("DevCommentary", "Did not find AudioClip for commentary name:", _name);
            return false;
        }
        private void PlayDeveloperCommentary(AudioClip _track) 
        {
            // The flag is set before playing, so music entry points are blocked from here on.
            // commentaryCanComplete starts true only if playback actually began.
            playingDevCommentary = true;
            PlayCommentaryClip(_track);
            commentaryCanComplete = commentarySource.isPlaying;
        }

        /// <summary>
        /// Paused commentary is also not playing, so pausing clears commentaryCanComplete to keep
        /// it from reading as complete. Only a playing clip that then stops counts.
        /// </summary>
        public bool CommentaryIsComplete() { return playingDevCommentary && commentaryCanComplete && commentarySource != null && !commentarySource.isPlaying; }
        public void PlayOrPauseCommentary() 
        {
            if (playingDevCommentary && commentarySource != null)
            {
                commentarySource.PlayOrPause();
                commentaryCanComplete = commentarySource.isPlaying;
            }
        }
        public void PauseCommentary()
        {
            if (playingDevCommentary && commentarySource != null)
            {
                commentarySource.Pause();
                commentaryCanComplete = commentarySource.isPlaying;
            }
        }
        public bool CommentaryIsPlaying() { return playingDevCommentary && commentarySource != null && commentarySource.isPlaying; }
        public void RewindCommentary()
        {
            if (playingDevCommentary && commentarySource != null)
            {
                commentarySource.Rewind();
            }
        }
        
        /// <summary>
        /// Returns remaining duration in seconds of the commentary. 0 if there is no commentary.
        /// </summary>
        public float TimeRemaining()
        {
            if (playingDevCommentary && commentarySource != null)
            {
                // Clip length minus playback position, e.g. a 120 s clip at 45 s gives 75.
                return CommentaryClip.length - commentarySource.Progress();
            }
            return 0f;
        }

        public void StopCommentary()
        {
            if (playingDevCommentary && commentarySource != null)
            {
                // Destroys the source at once and resets all commentary state.
                commentarySource.StopAndDestroy();
                commentarySource = null;
                playingDevCommentary = false;
                commentaryCanComplete = false;
            }
        }
    }

}
