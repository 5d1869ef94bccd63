using UnityEngine;
using Wizards.SaveSystem;


public class GameplaySound: MonoBehaviour
{
    public AudioClip sound;
    
    void Start() {
        // Plays once at the object's position when it first appears.
        Managers.Sound.PlaySound(sound, transform.position, SoundType.Gameplay);
    }
    
    // Update is called once per frame
    void Update()
    {
            
    }
}
