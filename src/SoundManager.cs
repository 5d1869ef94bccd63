/*
 * Every play call instantiates the soundObject prefab at a position (the camera's when none is
 * given), assigns the clip, sets pitch and volume by SoundType, and returns the AudioSource.
 * Volume is the per-category setting times the master setting, with effects ducked while
 * commentary plays. The six volume settings are kept out of component serialization and are
 * instead saved and loaded through SaveData and LoadData.
 */
using System.Collections.Generic;
using UnityEngine;
using Wizards.SaveSystem;

public class SoundManager : SaveOptionsBehaviour, ISaveableComponent {

    [Header("Movement")]
    public List<AudioClip> footsteps = new List<AudioClip>();

    public AudioClip punchSound;
    public AudioClip rpgImpactSound;
    public AudioClip shootSound;
    public AudioClip glassBreakSound;
    public AudioClip doorBreakSound;
    public AudioClip explosionSound;
    public AudioClip bodyImpactSound;
    public AudioClip KBImpactSound;
    public AudioClip bulletHitFlesh;
    public AudioClip bulletHitArmour;
    public AudioClip bulletHitBrittle;

    public AudioClip manaGainSound;
    public AudioClip alarmSound;
    public AudioClip distantExplosion;

    [Header("Interface")]
    public List<AudioClip> typeSounds = new List<AudioClip>();
    public AudioClip defaultTypeSound;
    public AudioClip dialogueProgressSound;
    public AudioClip choiceAppearSound;
    public AudioClip objectiveAppear;
    public AudioClip objectiveComplete;
    public AudioClip levelComplete;
    public AudioClip levelTransition;
    public AudioClip selectWizard;
    public AudioClip typeWriterClack;
    public AudioClip typeWriterDing;
    public AudioClip typeWriterRoll;
    public AudioClip stageDirection;

    [Header("Ambience")]
    public AudioClip trainAmbience;

    [Header("Workings")]
    public GameObject soundObject;

    /// <summary>
    /// User volume settings in 0..1. LoadData supplies them, and these initializers stay as
    /// defaults when a key is absent.
    /// </summary>
    [System.NonSerialized]
    public float masterVolumeSetting = 1f;
    [System.NonSerialized]
    public float effectVolumeSetting = 1f;
    [System.NonSerialized]
    public float ambientVolumeSetting = 1f;
    [System.NonSerialized]
    public float dialogueVolumeSetting = 1f;
    [System.NonSerialized]
    public float musicVolumeSetting = 0.6f;
    [System.NonSerialized]
    public float commentaryVolumeSetting = 1f;

    /// <summary>
    /// Spread for DialogueTyping sounds: pitch is drawn between 1 - down and 1 + up, and volume is
    /// scaled by a factor between 1 - variation and 1. Zero disables each.
    /// </summary>
    public float typingPitchUpMax = 0;
    public float typingPitchDownMax = 0;
    public float typingVolumeVariation = 0;

    /// <summary>
    /// Same spread for GameplayFootstep, but pitch varies symmetrically around 1.
    /// </summary>
    public float footstepPitchVariation = 0;
    public float footstepVolumeVariation = 0;

    public override bool LocalOptions => true;
    public override string SaveName => "SoundManager";

    /// <summary>
    /// Category volume times master; e.g. Music at 0.6 with master 0.5 gives 0.3. Every unlisted
    /// type, such as Gameplay or GameplayFootstep, uses the effect setting.
    /// </summary>
    public float GetVolume(SoundType _type)
    {
        float volume = 1f;

        switch (_type)
        {
            case SoundType.Ambient:
                volume = ambientVolumeSetting;
                break;
            case SoundType.Music:
                volume = musicVolumeSetting;
                break;
            case SoundType.Dialogue:
            // Typing clicks share the dialogue setting, so one slider controls both.
            case SoundType.DialogueTyping:
                volume = dialogueVolumeSetting;
                break;
            case SoundType.Commentary:
                volume = commentaryVolumeSetting;
                break;

            default:
                volume = effectVolumeSetting;

                if (Managers.Music != null && Managers.Music.CommentaryIsPlaying())
                {
                    // Ducks effects under commentary; e.g. effect 1 and commentary 1 give min(1,
                    // 0.3) = 0.3. Min means ducking can only lower the effect volume.
                    volume = Mathf.Min(volume, commentaryVolumeSetting * commentaryVolumeMultiplier);
                }
                break;
        }
        volume *= masterVolumeSetting;

        return volume; 
    }

    private static readonly float commentaryVolumeMultiplier = 0.3f;

    /// <summary>
    /// Each call makes a new prefab instance, so overlapping sounds do not share a source; the
    /// returned source lets the caller stop or adjust it.
    /// </summary>
    public AudioSource PlaySound(AudioClip _sound, Vector3 _position, SoundType _type = SoundType.Gameplay) {

        Dev.Log("SoundsPlayed", _sound);
        AudioSource createdSound = Instantiate(soundObject, _position, Quaternion.identity).GetComponent<AudioSource>();
        createdSound.clip = _sound;
        ConfigureSourceForType(createdSound, _type);
        createdSound.Play();

        return createdSound;
    }

    /// <summary>
    /// The source is configured now, but SoundObjectBehaviour.PlayDelayed starts it after _delay
    /// seconds of scaled time, so slow motion stretches the wait.
    /// </summary>
    public AudioSource PlaySoundDelayed(AudioClip _sound, Vector3 _position, float _delay, SoundType _type = SoundType.Gameplay)
    {
        Dev.Log("SoundsPlayed", _sound);

        GameObject soundObj = Instantiate(soundObject, _position, Quaternion.identity);
        AudioSource created = soundObj.GetComponent<AudioSource>();
        SoundObjectBehaviour soundObjectBehaviour = soundObj.GetComponent<SoundObjectBehaviour>();
        created.clip = _sound;
        ConfigureSourceForType(created, _type);
        soundObjectBehaviour.PlayDelayed(_delay);
        return created;
    }

    /// <summary>
    /// _volume multiplies the category volume; e.g. 0.5 with an effect setting of 0.8 and master 1
    /// gives 0.4.
    /// </summary>
    public AudioSource PlaySound(AudioClip _sound, Vector3 _position, float _volume, SoundType _type = SoundType.Gameplay)
    {
        AudioSource createdSound = Instantiate(soundObject, _position, Quaternion.identity).GetComponent<AudioSource>();
        createdSound.clip = _sound;
        ConfigureSourceForType(createdSound, _type, _volume);
        createdSound.Play();

        return createdSound;
    }

    void ConfigureSourceForType(AudioSource _source, SoundType _type, float _volumeAdjust = 1f)
    {
        if (_type == SoundType.DialogueTyping)
        {
            // E.g. typingPitchDownMax 0.1 and typingPitchUpMax 0.2 put the pitch between 0.9 and
            // 1.2.
            _source.pitch = Random.Range(1f - typingPitchDownMax, 1f + typingPitchUpMax);
            // Variation only lowers volume: typingVolumeVariation 0.3 gives a factor from 0.7 to
            // 1.
            _source.volume = Random.Range(1f - typingVolumeVariation, 1f) * GetVolume(_type) * _volumeAdjust;
        }
        else if(_type == SoundType.GameplayFootstep)
        {
            _source.pitch = Random.Range(1f - footstepPitchVariation, 1f + footstepPitchVariation);
            _source.volume = Random.Range(1f - footstepVolumeVariation, 1f) * GetVolume(_type) * _volumeAdjust;
        }
        else
        {
            // Other types get a pitch of exactly 1 and no random volume.
            _source.pitch = 1f;
            _source.volume = GetVolume(_type) * _volumeAdjust;
        }
    }

    public void PlayFootstep(Vector3 _position, float _volume = 1f)
    {
        PlaySound(Dev.GetRandomElementFromList(footsteps), _position, _volume, SoundType.GameplayFootstep);
    }

    public AudioClip RandomTypeSound()
    {
        return Dev.GetRandomElementFromList(typeSounds);
    }

    public AudioSource PlaySound(AudioClip _sound, SoundType _type = SoundType.Gameplay) {
        // This overload checks for a null clip and returns null instead of creating a source, so
        // callers must handle a null return.
        if (_sound == null)
        {
            return null;
        }

        Dev.Log("TypeSounds", _sound);
        return PlaySound(_sound, Managers.Camera.camera.transform.position, _type);
    }

    public AudioSource PlaySound(AudioClip _sound, float _volume, SoundType _type = SoundType.Gameplay)
    {
        
        return PlaySound(_sound, Managers.Camera.camera.transform.position, _volume, _type);

    }

    /// <summary>
    /// Looping sources bypass ConfigureSourceForType, so pitch is left as the prefab has it and
    /// there is no random variation. Volume is _volume times the category volume, and the source
    /// plays until the caller stops or destroys it.
    /// </summary>
    public AudioSource PlayLoopingSound(AudioClip _sound, float _volume, SoundType _type = SoundType.Gameplay)
    {
        Transform cameraTransform = Managers.Camera.camera.transform;
        AudioSource createdSound = Instantiate(soundObject, cameraTransform.position, Quaternion.identity).GetComponent<AudioSource>();
        createdSound.clip = _sound;
        createdSound.volume = _volume * GetVolume(_type);
        createdSound.loop = true;
        createdSound.Play();

        return createdSound;
    }

    /// <summary>
    /// These key names must match the ones LoadData reads, or saved values fall back to defaults.
    /// </summary>
    public void SaveData(IDataBlockRecorder _writer)
    {
        _writer.WriteData("masterVolume", masterVolumeSetting);
        _writer.WriteData("effectVolume", effectVolumeSetting);
        _writer.WriteData("ambientVolume", ambientVolumeSetting);
        _writer.WriteData("dialogueVolume", dialogueVolumeSetting);
        _writer.WriteData("musicVolume", musicVolumeSetting);
        _writer.WriteData("commentaryVolume", commentaryVolumeSetting);
    }

    public void LoadData(DataBlock _data)
    {
        // Each value keeps its current setting when its key is absent and is then clamped; e.g. a
        // stored 1.5 loads as 1 and -0.2 as 0.
        masterVolumeSetting = Mathf.Clamp01(_data.GetFloatValueOrDefault("masterVolume", masterVolumeSetting));
        effectVolumeSetting = Mathf.Clamp01(_data.GetFloatValueOrDefault("effectVolume", effectVolumeSetting));
        ambientVolumeSetting = Mathf.Clamp01(_data.GetFloatValueOrDefault("ambientVolume", ambientVolumeSetting));
        dialogueVolumeSetting = Mathf.Clamp01(_data.GetFloatValueOrDefault("dialogueVolume", dialogueVolumeSetting));
        musicVolumeSetting = Mathf.Clamp01(_data.GetFloatValueOrDefault("musicVolume", musicVolumeSetting));
        commentaryVolumeSetting = Mathf.Clamp01(_data.GetFloatValueOrDefault("commentaryVolume", commentaryVolumeSetting));
    }

    /// <summary>
    /// Nothing to finish, since GetVolume reads the settings directly on each play.
    /// </summary>
    public void FinishLoadingData()
    {
    }
}
