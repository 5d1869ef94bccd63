/*
 * Plays the marker or erase clip through the shared sound manager as gameplay sounds.
 */
using UnityEngine;

public class MarkerSounds : MonoBehaviour
{
	public AudioClip markerSound;
	public AudioClip eraseSound;
	
	public void squiggle(){
		Managers.Sound.PlaySound(markerSound, SoundType.Gameplay);
	}
	public void erase(){
		Managers.Sound.PlaySound(eraseSound, SoundType.Gameplay);
	}
}
