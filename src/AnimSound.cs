/*
 * Plays gameplay sounds at this object's position, either a passed clip or one chosen by index
 * from the sounds list.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimSound : MonoBehaviour
{
	public List<AudioClip> sounds = new List<AudioClip> { null };

	public void PlayCustomSound(AudioClip _sound)
	{
        Managers.Sound.PlaySound(_sound, transform.position, SoundType.Gameplay);
	}

	public void PlaySound(int _index)
	{
		// An out-of-range index plays nothing.
		if (sounds.HasIndex(_index))
		{
			Managers.Sound.PlaySound(sounds[_index], transform.position, SoundType.Gameplay);
		}
	}
}
