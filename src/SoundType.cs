/// <summary>
/// What a sound is, so its volume and mixing follow the matching setting.
/// </summary>
public enum SoundType
{
    Gameplay,
    GameplayFootstep,
    Dialogue,
    DialogueTyping,
    Music,
    Ambient,
    Commentary
}
