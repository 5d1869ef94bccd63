/*
 * Shows an auto-granted perk. AssignPerk puts the perk's message into both the word-by-word text
 * and spaceHolder, then hands the perk to the ability button. Find returns the first such screen
 * found in the scene.
 */
using Wizards;
using Wizards.Dialog.Speech;
using Wizards.Interactive;
using Wizards.Perks;
using Wizards.People;
using UnityEngine;
using TMPro;

public class PerkGrantedScreen : MonoBehaviour
{
    public PerkAbilityButton    abilityButton;
    public WordByWordText       blurb;
    public TextMeshProUGUI      spaceHolder;

    public static PerkGrantedScreen Find()
    {
        return FindObjectOfType<PerkGrantedScreen>();
    }

    public void AssignPerk(AbilityPerk perk)
    {
        
        blurb.eventualText = perk.autoGrantMessage;
        spaceHolder.text = perk.autoGrantMessage;
        
        abilityButton.AssignSinglePerk(perk);
    }
}
