/*
 * Shows one ability, or the character's innate perks under "Charms" when the ability is null,
 * along with its perk buttons and a rating the player sets. AssignAbility or AssignSinglePerk
 * fills the name, icon and PerkRatingButton children. Clicking cycles the rating, which is stored
 * in the perk ratings panel's abilityRatings and keyed by ability class name. Hovering selects the
 * ability in the perks menu. The description panel stays open only on frames where ShowTooltip was
 * called, because Update clears descriptionSignal after using it.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Wizards;
using Wizards.People;
using Wizards.Perks;
using Wizards.UI;

public class PerkRatingAbilityButton : Button
{
    public GameObject pip;
    public TextMeshProUGUI pipText;
    public GameObject descriptionPanel;
    public TextMeshProUGUI descriptionText;
    public bool descriptionSignal = false;

    [Header("Assign Ability per Instance")]
    public AbilitySO ability;
    public Image icon;
    float iconAlpha;
    float textAlpha;
    Sprite defaultIcon;

    public List<PerkRatingButton> perkButtons = new List<PerkRatingButton>();

    public bool showingSinglePerk = false;

    public Image abilityRatingBackground;
    public TextMeshProUGUI abilityRatingText;

    private CharacterNames character;

    /// <summary>
    /// The getter returns a fresh "none" rating without storing it; the setter does nothing for a
    /// null ability, so the Charms row never keeps a rating.
    /// </summary>
    private AbilityRating rating
    {
        get
        {
            if (ability != null && Managers.InGameMenu.perkRatingsPanel.abilityRatings.ContainsKey(ability.AbilityClassName))
            {
                return Managers.InGameMenu.perkRatingsPanel.abilityRatings[ability.AbilityClassName];
            }
            return new AbilityRating(character, PerkRatings.none);
        }
        set
        {
            if (ability != null)
            {
                Managers.InGameMenu.perkRatingsPanel.abilityRatings[ability.AbilityClassName] = value;
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // Un-highlighted alphas and the icon used for a null ability are captured once.
        iconAlpha = icon.color.a;
        textAlpha = myText.color.a;
        defaultIcon = icon.sprite;

        descriptionPanel.SetActive(false);
    }

    protected override void OnClicked()
    {
        base.OnClicked();
        // Wraps using the count of enum names, so it relies on values running from 0 upward: with
        // 4 names, value 3 goes back to 0.
        PerkRatings newRating = (PerkRatings)(((int)rating.rating + 1) % System.Enum.GetNames(typeof(PerkRatings)).Length);
        rating = new AbilityRating(character, newRating);
    }
    protected override void OnHoverEnter()
    {
        base.OnHoverEnter();

        Managers.PerksMenu.SelectPerkAbility(ability);
    }
    protected override void OnHoverExit()
    {
        base.OnHoverExit();

        Managers.PerksMenu.DeselectAbility();
    }

    public void ShowTooltip(string _text)
    {
        descriptionText.text = _text;
        // Consumed by the next Update; it must be set again each frame to keep the panel open.
        descriptionSignal = true;
    }

    public void AssignAbility(AbilitySO _ability, CharacterNames _character)
    {
        ability = _ability;
        character = _character;
        // Show ability name & icon
        myText.text = ability == null ? "Charms" : ability.displayName;
        icon.sprite = ability == null ? defaultIcon : ability.icon;

        // Assign perks in list if any, deactivate additional perk buttons

        // Set and activate perks available
        for (int i = 0; i < PerksList.Count(); i++)
        {
            // PerksList is re-evaluated on each pass; perkButtons needs at least as many entries
            // as there are listed perks, and the extra buttons are hidden below.
            perkButtons[i].AssignPerk(PerksList.ElementAt(i));
            perkButtons[i].myAbilityBar = this;
            perkButtons[i].gameObject.SetActive(true);
        }
        // Clear previous perk data, deactivate buttons
        for (int i = PerksList.Count(); i < perkButtons.Count; i++)
        {
            perkButtons[i].gameObject.SetActive(false);
        }
    }

    public void AssignSinglePerk(AbilityPerk _perk)
    {
        ability = _perk.ApplicableAbility;
        character = _perk.ApplicableCharacter;
        // Show ability name & icon
        myText.text = ability.displayName;
        icon.sprite = ability.icon;

        showingSinglePerk = true;
        // Only the first button is used, in showcase mode, so it shows the description of an
        // acquired perk without hover.
        perkButtons[0].AssignPerk(_perk);
        perkButtons[0].myAbilityBar = this;
        perkButtons[0].perkShowcaseMode = true;
        // Clear previous perk data, deactivate buttons
        for (int i = 1; i < perkButtons.Count; i++)
        {
            perkButtons[i].gameObject.SetActive(false);
        }
    }

    private IEnumerable<CharacterPerk> PerksList
    {
        get
        {
            // Get innate perks
            if (ability == null)
            {
                // A null ability stands for the innate perks.
                return Managers.Perks.GetInnateCharacterPerks(character);
            }

            // Reading the list also sets activeColour to the character's signature colour.
            activeColour = Managers.Characters.GetClassData(character).signatureColour;

            // Get non-innate perks and filter out sequence perks
            return Managers.Perks.GetAbilityPerks(character, ability)
                .Where(_perk => !_perk.hideUntilUnlocked || Managers.Perks.IsAcquired(_perk));
        }
    }

    /// <summary>
    /// Available perks for this character and ability
    /// </summary>
    private int AvailablePerksCount => PerksList.Count(perk => !Managers.Perks.IsAcquired(perk));

    protected override bool ShouldBeVisible()
    {
        // In menus the button shows only when the ability lists perks; on the perk unlock screen
        // it always shows.
        return gameObject.activeInHierarchy && Managers.Perks != null && ((Mode.AnyMenu() && PerksList.Count() > 0) || Mode.PerkUnlockScreen());
    }

    private bool ShouldBeHighlighted()
    {
        return Managers.PerksMenu.AbilityIsSelected(ability) || isHovering;
    }

    protected override Color GetImageColour()
    {
        Color targetColour = icon.color;
        // Full opacity when the ability is selected or hovered, otherwise the alpha captured in
        // Awake.
        targetColour.a = ShouldBeHighlighted() ? 1f : iconAlpha;
        return targetColour;
    }

    protected override void UpdateTextColour()
    {
        // Single-perk showcase keeps its text colour unchanged.
        if (showingSinglePerk)
        {
            return;
        }

        if (Managers.PerksMenu.AbilityIsSelected(ability))
        {
            myText.color = activeColour;
            return;
        }

        Color targetColour = unselectedColour;
        targetColour.a = ShouldBeHighlighted() ? 1f : textAlpha;
        myText.color = targetColour;
    }

    protected override void Update()
    {
        base.Update();

        descriptionPanel.SetActive(descriptionSignal);
        descriptionSignal = false;

        if (rating.rating == PerkRatings.none)
        {
            abilityRatingBackground.gameObject.SetActive(false);
        }
        else
        {
            abilityRatingBackground.gameObject.SetActive(true);
            abilityRatingBackground.color = Managers.InGameMenu.perkRatingsPanel.GetRatingColor(rating.rating);

            // The rating's enum name, upper-cased, is the label.
            abilityRatingText.text = rating.rating.ToString().ToUpper();
        }
        
    }
}
