using UnityEngine;
using UnityEngine.UI;
using Wizards;

/// <summary>Simplified, non-triggering button to use in UI stuff while things are under construction.</summary>
public class MockAbilityButton : MonoBehaviour
{
	public TMPro.TextMeshProUGUI label;
	public Image icon;
    public AbilitySO abilityMaster;

	/// <summary>
	/// Reads the ability asset in Start, so abilityMaster must be set before then.
	/// </summary>
	void Start()
	{
        label.text = abilityMaster.displayName;
        icon.sprite = abilityMaster.icon;
	}
}
