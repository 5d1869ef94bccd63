/*
 * Untimed step that plays its clip at once on execute; skipping it does nothing.
 */
using UnityEngine;

public class ScriptedSound : ScriptedAction
{
    public AudioClip sound;

    public override void Execute()
    {
        Managers.Sound.PlaySound(sound);
    }

    public override void InstantComplete()
    {
        
    }
}
