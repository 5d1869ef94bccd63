/*
 * Timed step that optionally clears speech bubbles, then either pauses the conversation or
 * unpauses it and advances the story once, or twice with extraAdvance. Execute does not call the
 * base, so the inherited sound is not played.
 */
using UnityEngine;

public class ScriptedToggleConvoPause : TimedScriptedAction
{
    public bool clearConvoHistory = true;
    public bool pause;
    public bool extraAdvance;

    public override void Execute()
    {
        if (clearConvoHistory)
        {
            Managers.Conversation.ClearSpeechBubbles();
        }

        if (pause)
        {
            Managers.Conversation.paused = true;
        }
        else
        {
            Managers.Conversation.paused = false;
            Managers.Conversation.ProgressStory(true);
            if (extraAdvance)
            {
                Managers.Conversation.ProgressStory(true);
            }
        }
    }
}
