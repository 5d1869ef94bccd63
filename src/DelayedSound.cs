/*
 * Plays one clip through the sound manager as gameplay audio after a configured delay, in real or
 * game time.
 */
using UnityEngine;

public class DelayedSound : MonoBehaviour
{
	public AudioClip sound;
	public float delay;
	public bool useRealTime;

	ManualTimer timer;

	void Start()
	{
		timer = new ManualTimer(delay, useRealTime);
		timer.Start ();
	}

	void Update()
	{
		if(timer.Complete)
		{
			Managers.Sound.PlaySound(sound, SoundType.Gameplay);
			timer.Stop();
		}
	}
}
