/*
 * Perk-menu row for one ability, or for innate perks when ability is null. AssignAbility sets the
 * label and icon, sorts the character's perks by SortName, and hands them one each to the pooled
 * PerkPurchaseButtons, hiding the rest. AssignSinglePerk shows one perk in showcase mode instead.
 * Hovering selects or deselects the ability in the perks menu and lifts icon and text alpha. The
 * description, refund and innate panels run on one-frame signals set through the Show methods,
 * which Update applies and then clears, so callers repeat them each frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Wizards;
using Wizards.People;
using Wizards.Perks;

public class PerkAbilityButton : Button
{
    float iconAlpha;
    float textAlpha;
    Sprite defaultIcon;

    public Image icon;

    [Header("Assign Ability per Instance")]
    public AbilitySO ability = null;

    public GameObject pip;
    public TMPro.TextMeshProUGUI pipText;
    public GameObject descriptionPanel;
    public TMPro.TextMeshProUGUI descriptionText;
    public bool descriptionSignal;
    public GameObject refundPanel;
    public TMPro.TextMeshProUGUI refundText;
    public GameObject innatePerkPanel;

    public List<PerkPurchaseButton> perkButtons = new List<PerkPurchaseButton>();

    TopPanelMode topPanelMode;

    public bool showingSinglePerk;

    Wizards.People.CharacterNames character;

    protected override void Awake()
    {
        base.Awake();

        // The alphas found in Awake are the dimmed levels used when the row is not highlighted.
        iconAlpha = icon.color.a;
        textAlpha = myText.color.a;
        defaultIcon = icon.sprite;

        descriptionPanel.SetActive(false);
    }

    /// <summary>
    /// Empty, so clicking the row does nothing; selection happens through hover and the perk
    /// buttons.
    /// </summary>
    protected override void OnClicked()
    {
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
        descriptionSignal = true;
    }

    public void ShowRefundTip(string _text)
    {
        topPanelMode = TopPanelMode.refund;
        refundText.text = _text;
    }

    public void ShowInnateTip()
    {
        topPanelMode = TopPanelMode.innate;
    }

    public void AssignAbility(AbilitySO _ability, Wizards.People.CharacterNames _character)
    {
        ability = _ability;
        character = _character;

        myText.text = ability == null
            ? "Charms"
            : ability.displayName;

        icon.sprite = ability == null
            ? defaultIcon
            : ability.icon;


        // PerksList is a lazy query, so it is copied into a list before sorting.
        List<CharacterPerk> perks = new List<CharacterPerk>(PerksList);
        perks.Sort((x, y) => x.SortName().CompareTo(y.SortName()));

        // perkButtons must hold at least as many entries as there are perks; with 3 perks and 5
        // buttons, buttons 0–2 are filled and 3–4 hidden.
        for (int i = 0; i < perks.Count(); i++)
        {
            perkButtons[i].AssignPerk(perks.ElementAt(i));
            perkButtons[i].myAbilityBar = this;
            perkButtons[i].gameObject.SetActive(true);
        }

        for(int i = perks.Count(); i < perkButtons.Count; i++)
        {
            perkButtons[i].gameObject.SetActive(false);
        }
    }

    public void AssignSinglePerk(AbilityPerk _perk)
    {
        ability = _perk.ApplicableAbility;
        character = _perk.ApplicableCharacter;

        myText.text = ability.displayName;

        icon.sprite = ability.icon;

        showingSinglePerk = true;

        perkButtons[0].AssignPerk(_perk);
        perkButtons[0].myAbilityBar = this;
        perkButtons[0].perkShowcaseMode = true;
        // Only buttons after the first are hidden; the first is not re-activated here.
        for (int i = 1; i < perkButtons.Count; i++)
        {
            perkButtons[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// When an ability is set, each read also sets activeColour to the character's signature
    /// colour, including reads from ShouldBeVisible. Innate perks come back unfiltered. Ability
    /// perks marked hideUntilUnlocked appear only once acquired.
    /// </summary>
    IEnumerable<CharacterPerk> PerksList
    {
        get
        {
            if (ability == null)
            {
                return Managers.Perks.GetInnateCharacterPerks(character);
            }

            activeColour = Managers.Characters.GetClassData(character).signatureColour;

            return Managers.Perks.GetAbilityPerks(character, ability).Where(_perk => _perk.hideUntilUnlocked == false || Managers.Perks.IsAcquired(_perk));
        }
    }

    int AvailablePerksCount =>
        PerksList.Count(perk => !Managers.Perks.IsAcquired(perk, false));

    protected override bool ShouldBeVisible()
    {
        // Needs an active object and a perks manager. In a menu it also needs at least one perk to
        // list; on the perk unlock screen it shows regardless.
        return
            gameObject.activeInHierarchy &&
            Managers.Perks != null &&
            (

                (Mode.AnyMenu() && PerksList.Count() > 0)
                || Mode.PerkUnlockScreen()
            );

    }

    bool ShouldBeHighlighted()
    {
        // Lit when the menu has this ability selected or the cursor is over the row.
        return Managers.PerksMenu.AbilityIsSelected(ability) || isHovering;
    }

    protected override Color GetImageColour()
    {
        Color col = icon.color;
        col.a = ShouldBeHighlighted() ? 1f : iconAlpha;
        return col;
    }

    protected override void UpdateTextColour()
    {
        // In showcase mode the text colour is left untouched.
        if (showingSinglePerk)
        {
            return;
        }

        if (!Managers.PerksMenu.AbilityIsSelected(ability))
        {
            Color col = unselectedColour;
            col.a = ShouldBeHighlighted() ? 1f : textAlpha;
            myText.color = col;
        }
        else
        {
            myText.color = activeColour;
        }
    }

    protected override void Update()
    {
        base.Update();

        descriptionPanel.SetActive(descriptionSignal);
        // Read and then cleared, so the panel stays up only while ShowTooltip is called every
        // frame.
        descriptionSignal = false;

        refundPanel.SetActive(topPanelMode == TopPanelMode.refund);

        innatePerkPanel.SetActive(topPanelMode == TopPanelMode.innate);
        // Reset so the refund or innate panel shows only in frames where its Show method was
        // called.
        topPanelMode = TopPanelMode.none;
    }

    enum TopPanelMode
    {
        none, refund, innate
    }
}
