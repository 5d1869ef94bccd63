using UnityEngine;
using Wizards;

namespace Wizards.Music
{
    /// <summary>
    /// Plays the assigned track through the music manager when the scene starts
    /// </summary>
    public class MusicStarter : MonoBehaviour
    {
        public AudioClip track;

        private void Start()
        {
            // Goes through the sting logic, so a sting may play first unless one has already
            // played.
            Managers.Music.PlayMusicClip(track);
        }
    }
}
