/*
 * Timed step that animates a chapter line in on execute or snaps it in on InstantComplete.
 */
using UnityEngine;

public class ScriptedShowChapterLine : TimedScriptedAction
{
    public ChapterLineBehaviour chapter;

    private void Awake()
    {
        description = "Show chapter " + chapter.gameObject.name;
    }

    public override void Execute()
    {
        base.Execute();

        chapter.Appear();
    }

    public override void InstantComplete()
    {
        timer.Stop();
        chapter.AppearInstant();
    }

    public override bool IsComplete()
    {
         // A chapter that cannot be shown counts as complete at once, so the list moves on without
         // waiting for the timer or the display.
         if(!chapter.canBeShown)
        {
            return true;
        }

        return base.IsComplete() && chapter.finishedDisplaying;
    }
}
