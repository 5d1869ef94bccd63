/*
 * Per-scene music settings that MusicManager.StartMusicForScene looks up and plays.
 */
using UnityEngine;

namespace Wizards.Music
{
    public class SceneMusic : MonoBehaviour
    {
        public AudioClip track;
        public bool looping;
        public float volumeAdjust = 1f;
    }
}
