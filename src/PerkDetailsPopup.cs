/*
 * A popup holding title and description text that starts hidden and is shown or hidden by
 * switching its GameObject's active state.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

using Wizards;
using Wizards.Perks;
using Wizards.People;

public class PerkDetailsPopup : MonoBehaviour
{
	public TextMeshProUGUI title;
	public TextMeshProUGUI description;
	
	/// <summary>
	/// Hiding in Start keeps the popup invisible until ShowPopup is called.
	/// </summary>
	private void Start()
	{
		HidePopup();
	}
	
	public void SetContents(CharacterPerk _perk)
	{
		throw new System.Exception("PerkDetailsPopup is outdated.  If you want to use it, you'll need to fix perk.DisplayDescription()");
	}
	
	public void ShowPopup()
	{
		this.gameObject.SetActive(true);
	}
	
	public void HidePopup()
	{
		this.gameObject.SetActive(false);
	}
}
