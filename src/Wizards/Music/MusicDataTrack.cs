/*
 * A serializable pair that links a music track name to the audio clip used for it.
 */
using System;
using UnityEngine;

namespace Wizards.Music
{
    [Serializable]
    public struct MusicDataTrack
    {
        public MusicTrackName name;

        public AudioClip audioClip;
    }
}
