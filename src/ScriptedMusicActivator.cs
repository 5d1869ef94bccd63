/*
 * When executed, either stops music through the music manager or starts musicTrack for the scene,
 * passing the interrupt flag and volume adjustment through.
 */
using UnityEngine;

public class ScriptedMusicActivator : TimedScriptedAction
{
	[Header("Music Activator")]
	public AudioClip musicTrack;
	public bool dontInterruptMusic;
	public bool stopMusicInstead;
	public float volumeAdjust = 1;

	public override void Execute()
	{
		base.Execute();

		if (stopMusicInstead)
		{
			Managers.Music.StopMusic(0f);
		}
		else
		{
			Managers.Music.StartMusicForScene(dontInterruptMusic, musicTrack, volumeAdjust);
		}
	}
}
