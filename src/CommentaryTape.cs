/*
 * A pickup that exists only while developer commentary is enabled: it removes itself at level
 * start, or after loading outside the level editor, when the option is off. When a person uses it,
 * it starts commentary playback and destroys itself.
 */
using System.Collections.Generic;
using UnityEngine;

using Wizards.Interactive;
using Wizards.LevelBuilding;
using Wizards.People;

public class CommentaryTape : Interactible, PlaceableOnCover
{
    public override void StartOfLevel()
    {
        base.StartOfLevel();
        Debug.Log("Start of Level!");

        if (!Managers.Options.CommentaryEnabled)
        {
            // Deactivating first hides the tape at once, because Unity's Destroy only takes effect
            // at the end of the frame.
            gameObject.SetActive(false);
            Destroy(gameObject);
        }
    }

    public override void UsedBy(Person person)
    {
        base.UsedBy(person);

        Wizard w = person as Wizard;
        // Only a Wizard gets the tape-player flag, but any person using the tape still starts
        // playback.
        if (w != null)
        {
            w.hasTapePlayer = true;
        }

        Managers.Level.PlayDeveloperCommentary();
        Destroy(gameObject);
    }

    public override bool CanTargetPositionFrom(GridPosition targetPosition, GridPosition fromPosition)
    {
        // Also lets the tape be targeted from the tile it sits on, on top of whatever the base
        // rule allows.
        return targetPosition == fromPosition || base.CanTargetPositionFrom(targetPosition, fromPosition);
    }

    public List<Transform> GetIntelTransforms(bool _includeInactive = false)
    {
        return transform.FindChildrenWithName("IntelPlaceholder", _includeInactive);
    }

    public override void FinishLoadingData()
    {
        base.FinishLoadingData();

        // In the level editor the tape is kept even with commentary off, so it can still be placed
        // and edited.
        if(Managers.Level.returnMode != LevelManager.ReturnMode.LevelEditor && !Managers.Options.CommentaryEnabled)
        {
            gameObject.SetActive(false);
            Destroy(gameObject);
        }
    }
}
