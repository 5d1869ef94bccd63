/*
 * Credits map stage that advances one step per Progress call, running the branch whose position
 * matches the current stage number. Two rounds each reveal three items with staggered delays for
 * reading, then create two MustSet connections from the first item. A dialog dismissal separates
 * the rounds, and Finish ends them.
 */
using UnityEngine;
using Wizards.Stages;

public class MapCredits2 : MapStageScript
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
		// showDelay is increased before each use, so with 0.4 the three items appear at 0.4, 0.8
		// and 1.2 seconds.
		float hintDelay = 0.4f;
		float showDelay = 0.0f;
		// stageCounter++ compares and then increments, so the branches match stages 1 to 6 in
		// order; adding a branch renumbers every later one.
		int stageCounter = 1;
		if(stage == stageCounter++)
		{
			ProgressMapItemToLevelByName("Necro", 1);
			Managers.Map.customBubble.ShowCustomMessage("Guess I've got two options.", 2.5f, Wizards.People.CharacterNames.RiotPriest);

			// Marked read beforehand, so its new icon (driven by detailsRead in MapItem) does not
			// show.
			Managers.Map.FindMapItemByName("Priest").detailsRead = true;

			objective = MapStageObjectives.ReadAllItems;
			ZoomToMapItems("Priest", "KalanLeader", "KalanFrontlines");
			ActivateMapItemByName("Priest", showDelay += hintDelay);
			ActivateMapItemByName("KalanLeader", showDelay += hintDelay);
			ActivateMapItemByName("KalanFrontlines", showDelay += hintDelay);
		}
		else if(stage == stageCounter++)
		{
			objective = MapStageObjectives.CreditsChoice;
			CreateConnection("Priest", "KalanLeader", "Get into strategy", ConnectionType.MustSet, "Jida had a point, and who knows? Maybe I'll have a bigger impact too.");
			CreateConnection("Priest", "KalanFrontlines", "Lead the charge", ConnectionType.MustSet, "I can't step back now. Just one last push, while the engine's hot.");
		}
		else if(stage == stageCounter++)
		{
			objective = MapStageObjectives.DismissDialog;
		}
		else if(stage == stageCounter++)
		{
			Managers.Map.customBubble.ShowCustomMessage("What's it gonna be, Rion?", 2.5f, Wizards.People.CharacterNames.RiotPriest);
			ActivateMapItemByName("Druid", showDelay += hintDelay);
			ActivateMapItemByName("FirstChaplain", showDelay += hintDelay);
			ActivateMapItemByName("ReactorCEO", showDelay += hintDelay);

			Managers.Map.FindMapItemByName("Druid").detailsRead = true;
			objective = MapStageObjectives.ReadAllItems;
			ZoomToMapItems("Druid", "FirstChaplain", "ReactorCEO");
		}
		else if(stage == stageCounter++)
		{
			objective = MapStageObjectives.CreditsChoice;
			CreateConnection("Druid", "FirstChaplain", "Take on The Chapel", ConnectionType.MustSet, "Chaplain sounds like a tough nut to crack. Can't resist.");
			CreateConnection("Druid", "ReactorCEO", "Decapitate Reactor", ConnectionType.MustSet, "I've gotta pop a final full stop in this shitshow. Can't leave it half-cocked.");
		}
		else if(stage == stageCounter++)
		{
			Finish();
		}
	}

	/// <summary>
	/// Does not call the base Finish; it shows the done button, whose click goes to
	/// FinishCreditsStage because credits is true.
	/// </summary>
	protected override void Finish()
	{
		Managers.Map.doneButton.SetActive(true);
	}

}
