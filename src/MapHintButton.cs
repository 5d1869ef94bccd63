/*
 * Counts each click and asks the map for a hint; visible only while a hintable connection exists
 * and the map is not a credits map.
 */
using UnityEngine;
using UnityEngine.UI;
using Wizards;
using TMPro;

public class MapHintButton : MapButton {

	public MapDialogueBubble seerBubble;
	
	protected override void OnClicked()
	{
		base.OnClicked();
		Dev.Log("hintButton", "onclick");
		Managers.Map.hintCount++;
		Managers.Map.ShowHint();
	}

	protected override bool ShouldBeVisible()
	{
		return base.ShouldBeVisible() && Managers.Map != null &&  Managers.Map.GetRandomHintableConnection() != null && !Managers.Map.stageScript.credits;
	}

}
