using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Wizards.Stages;

public class MapDoneButton : Button {

	/// <summary>
	/// Never set in the shown code, so the guarded block runs on every click.
	/// </summary>
	private bool clicked;

	protected override void UpdateTextColour()
	{
		if(isHovering)
		{
			myText.color = activeColour;
		}
		else
		{
			myText.color = textColor;
		}
	}

	protected override void OnClicked()
	{
		base.OnClicked();

		// On the credits map the choices are saved for the credits, which load next.
		if(Managers.Map.stageScript.credits)
		{
			Managers.Map.FinishCreditsStage();
			return;
		}

		if(!clicked)
		{
			// The map stage is completed without loading the next one, and the save follows so the
			// completion is stored.
			Managers.Stage.CompleteStageOfTypeWithoutLoadingNext(StageType.Map);

			// Backup the map stuff but don't like count it as a new level
			Managers.Save.SaveMapData();
			Managers.Save.SaveStageData();

			Managers.MetaMenu.mapLock = false;
			Managers.MetaMenu.UpdateButtonCounts();
			Managers.Map.doneButton.SetActive(false);
			Managers.Map.seerBubble.Hide();
		}

	}

	protected override bool ShouldBeVisible()
	{
		return gameObject.activeInHierarchy;
	}

}
