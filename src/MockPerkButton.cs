/*
 * When it starts, fills a perk button's name and description texts from its assigned perk.
 */
using TMPro;
using UnityEngine;
using Wizards.Perks;

public class MockPerkButton : MonoBehaviour
{
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI description;
    public CharacterPerk perkMaster;

    void Start()
    {
        nameText.text = perkMaster.displayName;
        description.text = perkMaster.description;
    }
}
