using System.Linq;
using Wizards;
using UnityEngine;

/// <summary>
/// Keeps the attached Audio Source's volume updated updated to configured volume
/// and the proper sound volume from the SoundManager.
/// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class ActivatableGameplaySound : MonoBehaviour
    {
        AudioSource audio;
        float configuredVolume;

        void Awake()
        {
            audio = GetComponent<AudioSource>();
            // The AudioSource's authored volume is captured once, so later changes to it in the
            // Inspector are ignored.
            configuredVolume = audio.volume;
            SetVolume();
        }

        void Update()
        {            
            // Reapplied every frame so a volume setting change takes effect at once.
            SetVolume();               
        }

        void SetVolume()
        {
            // Without a sound manager the volume keeps its last value.
            if (Managers.Sound != null) {
                audio.volume = configuredVolume * Managers.Sound.GetVolume(SoundType.Gameplay);
            }
        }
    }
