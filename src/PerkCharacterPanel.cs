using UnityEngine;
using UnityEngine.UI;

using Wizards;
using Wizards.Perks;
using Wizards.People;

public class PerkCharacterPanel : MonoBehaviour
{
	public CharacterNames character;
	
	void Start()
	{
		// for some reason, the 'normal' clone panel retains an Image, while the rest work fine
		Image img = GetComponent<Image>();
		if(img != null)
		{
			// Destroy is deferred, so the Image still exists for the rest of this frame.
			Destroy(img);
		}
	}
	
	public void ShowPanel()
	{
		this.gameObject.SetActive(true);
	}
	
	public void HidePanel()
	{
		this.gameObject.SetActive(false);
	}
}
