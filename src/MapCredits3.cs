/*
 * Single-round credits map stage on the same stage-counter pattern: it reveals three items 0.7
 * seconds apart for reading, offers two MustSet connections from the first item, waits for a
 * dialog dismissal, then finishes.
 */
using UnityEngine;
using Wizards.Stages;

public class MapCredits3 : MapStageScript
{
	
	public override bool credits
	{
		get
		{
			return true;
		}
	}

	public override void Progress()
	{
		base.Progress();
		Mode.ChangeToMap();
		float hintDelay = 0.7f;
		float showDelay = 0.0f;
		int stageCounter = 1;
		if(stage == stageCounter++)
		{
			ProgressMapItemToLevelByName("Necro", 1);
			Managers.Map.customBubble.ShowCustomMessage("Guess it's just me left...", 2.5f, Wizards.People.CharacterNames.NavySeer);

			Managers.Map.FindMapItemByName("Seer").detailsRead = true;

			objective = MapStageObjectives.ReadAllItems;
			ZoomToMapItems("Seer", "AdviseInKalan", "RetireToLiboli");
			ActivateMapItemByName("Seer", showDelay += hintDelay);
			// Reveal order differs from the zoom order: RetireToLiboli appears at 1.4 seconds and
			// AdviseInKalan at 2.1.
			ActivateMapItemByName("RetireToLiboli", showDelay += hintDelay);
			ActivateMapItemByName("AdviseInKalan", showDelay += hintDelay);
		}
		else if(stage == stageCounter++)
		{
			objective = MapStageObjectives.CreditsChoice;
			CreateConnection("Seer", "AdviseInKalan", "Consult for the Resistance", ConnectionType.MustSet, "I'd like to be useful, if I can.");
			CreateConnection("Seer", "RetireToLiboli", "Retire", ConnectionType.MustSet, "Bread? Bread.");
		}
		else if(stage == stageCounter++)
		{
			objective = MapStageObjectives.DismissDialog;
		}
		else if(stage == stageCounter++)
		{
			Finish();
		}
	}

	/// <summary>
	/// Shows a closing message through the overload that also starts an 8-second duration timer,
	/// then enables the done button.
	/// </summary>
	protected override void Finish()
	{
		Managers.Map.seerBubble.ShowDoneMessage("Guess that's everyone. One last look, before we all split?", 8);
		Managers.Map.doneButton.SetActive(true);
	}

}
