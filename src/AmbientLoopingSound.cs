/*
 * Fades a looping audio source in over one second while isOn is set, scaling its inspector volume
 * by the ambient volume setting; turning it off silences it at once.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AmbientLoopingSound : MonoBehaviour
{
    AudioSource audio;
    float configuredVolume;
    public bool isOn;
    float fadeInProgress;

    void Awake()
    {
        audio = GetComponent<AudioSource>();
        configuredVolume = audio.volume;
    }

    void Update()
    {
        if (isOn)
        {
            fadeInProgress += Time.deltaTime;
            if (fadeInProgress > 1.0f)
            {
                fadeInProgress = 1.0f;
            }
        }
        else
        {
            fadeInProgress = 0;
        }

        // e.g. halfway through the fade, with ambient volume 0.8 and configured volume 0.5, this
        // gives 0.5 * 0.8 * 0.5 = 0.2.
        float volume = fadeInProgress * Managers.Sound.GetVolume(SoundType.Ambient) * configuredVolume;
        if (!Mathf.Approximately(audio.volume, volume))
        {
            audio.volume = volume;
        }
    }
}
