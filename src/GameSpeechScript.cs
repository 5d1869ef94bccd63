/*
 * Base class for per-conversation scripts. It holds a stage counter that Progress increments, and
 * virtual hooks for messages and per-frame updates. Subclasses override the virtual properties for
 * display name, skipping the end screen and moving the camera to the speaker.
 */
using UnityEngine;
using System.Linq;
using Wizards.People;

public class GameSpeechScript
{
    public int stage;

    public bool gameplayHasBegun = false;

    public virtual bool skipEndScreen => false;

    public virtual string displayName => "Not Set";

    public virtual bool moveCameraToSpeaker => true;

    public void Progress()
    {
        stage++;
        Dev.Log("rewindMessage", "progress called, stage changed to", stage);
    }

    public virtual void HandleMessage(Message message)
    {

    }

    public virtual void Update() { }

    /// <summary>
    /// Counts only enemies that are alive and not currently moving.
    /// </summary>
    protected int EnemyCount() => Lists.Enemies.Where(enemy => enemy.Alive() && !enemy.IsMoving).Count();

    /// <summary>
    /// A character counts as alive when it can still be found in gameplay.
    /// </summary>
    protected bool CharacterIsAlive(CharacterNames name) => Managers.Characters.FindCharacterInGameplay(name) != null;
}
