/*
 * Shows one perk as a menu button. Each frame it sets the checkmark, background colour and title
 * from whether the perk is acquired or its prerequisites are met, sends the perk description to a
 * tooltip on hover, and draws a rating badge. Ratings live in the shared perkRatings dictionary on
 * the in-game menu's ratings panel, keyed by perk, so every button for the same perk shows and
 * changes the same rating. AssignPerk sets the perk, finds the parent ability bar and picks the
 * highlight colour, and a click steps the rating on.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using TMPro;
using Wizards;
using Wizards.People;
using Wizards.Perks;
using Wizards.UI;
using Wizards.Interactive;

public class PerkRatingButton : Button
{
    public TextMeshProUGUI title;
    public TextMeshProUGUI cost;
    public Image checkmark;

    [Header("Assign Perk per Instance")]
    public CharacterPerk perk;

    [Header("Quick Perks")]
    public bool quickPerksMenu = false;
    /// <summary>
    /// When set and its hasAllPerks is true, the perk is drawn as owned and its description is
    /// revealed even if it is not acquired.
    /// </summary>
    public ClassData characterOverride;

    public Color selectedBackgroundColor;
    /// <summary>
    /// Captured in Start from the background image, and restored whenever the perk is not drawn as
    /// owned.
    /// </summary>
    Color defaultBackgroundColor;

    public PerkRatingAbilityButton myAbilityBar;

    [FormerlySerializedAs("alwaysHovered")]
    public bool perkShowcaseMode = false;

    public Image perkRatingBackground;
    public TextMeshProUGUI perkRatingText;

    protected override void Start()
    {
        checkmark.gameObject.SetActive(false);
        if (newBackground != null)
        {
            defaultBackgroundColor = newBackground.color;
        }
    }

    protected override void Update()
    {
        base.Update();

        if (perk != null)
        {
            // The owned look covers both truly acquired perks and an override class that has every
            // perk.
            if (PerkIsAcquired ||
                (characterOverride != null && characterOverride.hasAllPerks))
            {
                cost?.gameObject?.SetActive(false);
                checkmark.gameObject.SetActive(true);

                if (newBackground != null)
                {
                    newBackground.color = selectedBackgroundColor;
                }

                title.text = perk.displayName;
            }
            else
            {
                cost?.gameObject?.SetActive(false);
                checkmark.gameObject.SetActive(false);

                if (newBackground != null)
                {
                    newBackground.color = defaultBackgroundColor;
                }

                // Unowned perks keep their name only when prerequisites are met; otherwise the
                // title becomes the "?" placeholder.
                if (PurchasablePerkTools.PrereqsFulfilled(perk, false))
                {
                    title.text = perk.displayName;
                }
                else
                {
                    title.text = lockedName;
                }
            }

            // In showcase mode an acquired perk writes its description to the ability bar tooltip
            // every frame, without needing a hover.
            if (perkShowcaseMode)
            {
                Dev.Log("PerkDesc", "ShowcaseMode", perk.displayName);
                if (PerkIsAcquired)
                {
                    Dev.Log("PerkDesc", "isacquired", perk.displayName);
                    if (myAbilityBar != null)
                        myAbilityBar.ShowTooltip(perk.description);
                }
            }

            // The hover text starts as a generic hint. It is replaced by the real description only
            // when prerequisites are met or the override has all perks, and story perks get an
            // extra note unless the perks menu is read-only. The text goes to the parent ability
            // bar if one was found, otherwise to the perks menu.
            if (isHovering && perk.description != "")
            {
                string _description = "There are more attunements for this ability still to be discovered.";
                if (PurchasablePerkTools.PrereqsFulfilled(perk, false) || (characterOverride != null && characterOverride.hasAllPerks))
                {
                    _description = perk.description;
                    if (PerkIsStoryPerk && !Managers.ActivePerksMenu.PerksReadOnly)
                        _description += "\n" + Dev.TextInColour("Story Perk", activeColour) + ": permanently unlocked";
                }

                if (myAbilityBar != null)
                {
                    myAbilityBar.ShowTooltip(_description);
                }
                else
                {
                    Managers.ActivePerksMenu.ShowPerkDescription(_description);
                }
            }

            // With no rating the badge is hidden and the method returns early, so nothing below
            // runs for unrated perks.
            if (this.rating == PerkRatings.none)
            {
                perkRatingBackground.gameObject.SetActive(false);
                return;
            }
            perkRatingBackground.gameObject.SetActive(true);
            perkRatingBackground.color = Managers.InGameMenu.perkRatingsPanel.GetRatingColor(this.rating);
            perkRatingText.text = this.rating.ToString().ToUpper();
        }
    }

    bool PerkIsStoryPerk
    {
        get
        {
            // Single-level perks and perks granted in the campaign both count as story perks.
            return perk is SingleLevelCharacterPerk || perk.grantedInCampaign;
        }
    }

    bool PerkIsAcquired
    {
        get
        {
            // A single-level perk counts as acquired without asking the perks manager; for any
            // other perk, quickPerksMenu is passed through to the check.
            return (perk is SingleLevelCharacterPerk || Managers.Perks.IsAcquired(perk, quickPerksMenu));
        }
    }

    static readonly string lockedName = "?";

    PerkRatings rating
    {
        get
        {
            // Perks missing from the dictionary read as none, so a fresh perk starts unrated.
            if (Managers.InGameMenu.perkRatingsPanel.perkRatings.ContainsKey(perk))
            {
                return Managers.InGameMenu.perkRatingsPanel.perkRatings[perk];
            }
            return PerkRatings.none;
        }
        set
        {
            if (this.perk != null)
            {
                Managers.InGameMenu.perkRatingsPanel.perkRatings[this.perk] = value;
            }
        }
    }

    protected override void OnClicked()
    {
        if (this.perk != null)
        {
            base.OnClicked();
            // Steps to the next rating by index modulo the number of enum names, so after the last
            // name it wraps to 0; with four names, 3 becomes 0. This only runs when a perk is
            // assigned, which the setter also requires.
            this.rating = (PerkRatings)(((int)this.rating + 1) % System.Enum.GetNames(typeof(PerkRatings)).Length);
        }
    }

    public void AssignPerk(CharacterPerk _perk, ClassData _characterOverride = null)
    {
        this.perk = _perk;
        this.characterOverride = _characterOverride;
        // The ability bar is looked up among the parents at assignment time; if none is found,
        // hover text falls back to the perks menu.
        this.myAbilityBar = GetComponentInParent<PerkRatingAbilityButton>();
        Dev.Log("PerkDesc", "myAbilityBar", myAbilityBar);

        if (cost != null)
        {
            if (perk is PurchasablePerk purch)
            {
                cost.text = purch.PurchaseCost.ToString();
            }
            else
            {
                cost.text = "";
            }
        }

        // Showcase buttons keep their existing activeColour. Other buttons take it from the
        // override class, or from the class data for the perk's applicable character.
        if (!perkShowcaseMode)
        {
            if (characterOverride != null)
            {
                this.activeColour = _characterOverride.signatureColour;
            }
            else
            {
                this.activeColour = Managers.Characters.GetClassData(perk.ApplicableCharacter).signatureColour;
            }
        }
    }

    protected override void UpdateTextColour()
    {
        if (this.perk == null)
        {
            return;
        }
        // Text uses activeColour only when the perk is acquired; buttons with no perk leave the
        // colour untouched.
        myText.color = PerkIsAcquired ? activeColour : unavailableColour;
    }

    public override bool IsAvailable()
    {
        return base.IsAvailable() && PerkIsAcquired;
    }

    protected override bool ShouldBeVisible()
    {
        // Visible only on the perk unlock screen or in a menu, and only while the object is active
        // in the hierarchy.
        return (Mode.PerkUnlockScreen() || Mode.AnyMenu()) && gameObject.activeInHierarchy;
    }

    protected override bool ShouldShowBorder()
    {
        // The border is suppressed while the perks menu is read-only.
        return base.ShouldShowBorder() && !Managers.ActivePerksMenu.PerksReadOnly;
    }

    protected override bool IsActive()
    {
        return PerkIsAcquired;
    }
}
