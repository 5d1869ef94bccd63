/*
 * Drives one perk's button in the perk menu or, with quickPerksMenu set, in the quick-perks panel.
 * Update redraws the title, checkmark, icons and background each frame from whether the perk is
 * acquired and its prerequisites are met, and while hovered sends a description and refund hint to
 * the owning ability bar or the perks menu. A click buys the perk, or in quick-perks mode removes
 * an acquired one, while the RefundPerk control pressed during hover refunds it through
 * OnRefundClicked. Refunds undo pendingPerks entries for free; other refunds cost a respec point
 * recorded in refundedPerks, and buying the perk back returns that point.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Wizards;
using Wizards.Controls;
using Wizards.People;
using Wizards.Perks;
using Wizards.UI;

public class PerkPurchaseButton : Button
{
    public GameObject lockedIcon;
    public GameObject unlockedIcon;
    public TextMeshProUGUI title;
    public TextMeshProUGUI cost;
    public Image checkmark;
    public Color refundTextColor;
    public AudioClip refundClickSound;
    /// <summary>
    /// Blank title shown in place of the perk name while its prerequisites are unmet.
    /// </summary>
    private const string lockedName = "      ";

    [Header("Assign Perk per Instance"), SerializeField]
    public CharacterPerk perk;

    [Header("Quick Perks")]
    public bool quickPerksMenu;
    public ClassData characterOverride;

    public Color selectedBackgroundColor;
    private Color defaultBackgroundColor;

    public PerkAbilityButton myAbilityBar;

    [FormerlySerializedAs("alwaysHovered")]
    public bool perkShowcaseMode = false;

    /// <summary>
    /// Story perks are never available for clicking; IsAvailable returns false for them.
    /// </summary>
    private bool PerkIsStoryPerk => perk is SingleLevelCharacterPerk || perk.grantedInCampaign;

    /// <summary>
    /// Single-level perks count as acquired without asking the perk manager; other perks are
    /// checked in the quick-perks set or the normal set, depending on quickPerksMenu.
    /// </summary>
    private bool PerkIsAcquired => perk is SingleLevelCharacterPerk || Managers.Perks.IsAcquired(perk, quickPerksMenu);

    /// <summary>
    /// Only the normal menu refunds, and only purchasable perks that were bought rather than
    /// granted by the campaign.
    /// </summary>
    private bool PerkConfigAllowsRefund => !quickPerksMenu && PurchasablePerkTools.IsPurchasable(perk) && !perk.grantedInCampaign && Managers.Perks.IsAcquired(perk);

    /// <summary>
    /// A refund can be paid for when the perk was picked in this session (a free undo), when a
    /// respec point remains, or when the last stage was completed.
    /// </summary>
    private bool CanPayForPerkRefund => Managers.ActivePerksMenu.pendingPerks.Contains(perk) || Managers.Perks.respecPoints > 0 || Managers.Stage.LastStageCompleted;

    /// <summary>
    /// An acquired perk that another acquired perk needs as a prerequisite cannot be refunded.
    /// </summary>
    private bool PerkCanBeUnacquired => PerkConfigAllowsRefund && CanPayForPerkRefund && !PurchasablePerkTools.IsPrereqOfAnyAcquiredPerk(perk);

    ButtonGamepadAnchor myGamepadAnchor;
    /// <summary>
    /// Set when RefundPerk was pressed while another element held click priority; the next OnHover
    /// call that gets priority performs the refund, and any call without a new press clears it.
    /// </summary>
    bool bufferRefundClickNoPriority = false;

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
            // Looked up once, including inactive children, then cached.
            if (myGamepadAnchor == null)
            {
                myGamepadAnchor = GetComponentInChildren<ButtonGamepadAnchor>(true);
            }
            myGamepadAnchor.bindingOverride = "";

            var perkPrereqsFulfilled = PurchasablePerkTools.PrereqsFulfilled(perk);

            // Owned perks, and every perk when the override class has all perks, show the
            // checkmark and the selected background; the cost label is hidden in both branches.
            if (PerkIsAcquired || (characterOverride != null && characterOverride.hasAllPerks))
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

                // An unowned perk shows its name only once its prerequisites are met.
                if (perkPrereqsFulfilled)
                {
                    title.text = perk.displayName;
                }
                else
                {
                    title.text = lockedName;
                }
            }

            if (lockedIcon != null && unlockedIcon != null)
            {
                lockedIcon.SetActive(!perkPrereqsFulfilled);
                unlockedIcon.SetActive(perkPrereqsFulfilled);
            }

            // In showcase mode an acquired perk's description goes to the ability bar every frame,
            // whether or not it is hovered.
            if (perkShowcaseMode)
            {
                Dev.Log("PerkDesc","ShowcaseMode", perk.displayName);
                if (PerkIsAcquired)
                {
                    Dev.Log("PerkDesc", "isacquired", perk.displayName);
                    if (myAbilityBar != null)
                    {
                        myAbilityBar.ShowTooltip(perk.description);
                    }
                }
            }

            if (isHovering)
            {
                // In quick-perks mode hover info is shown only while the panel's buttons are
                // available.
                if (!quickPerksMenu || Managers.InGameMenu.quickPerksPanel.ButtonsAvailable)
                {

                    // Unmet prerequisites show this teaser; met prerequisites, or an override
                    // class with all perks, show the perk's description, and an empty description
                    // shows nothing.
                    string description = "There are more attunements for this ability still to be discovered.";

                    if (PurchasablePerkTools.PrereqsFulfilled(perk) || (characterOverride != null && characterOverride.hasAllPerks))
                    {
                        description = perk.description;

                    }

                    if (!string.IsNullOrEmpty(description))
                    {
                        // The owning ability bar gets the tooltip when there is one; otherwise the
                        // perks menu shows it.
                        if (myAbilityBar != null)
                        {
                            myAbilityBar.ShowTooltip(description);
                        }
                        else
                        {
                            Managers.ActivePerksMenu.ShowPerkDescription(description);
                        }
                    }

                    // ANY PERK BAR REFUND ROW
                    if (myAbilityBar != null)
                    {
                        // IF AVAILABLE STORY PERK
                        if (PerkIsStoryPerk && !Managers.ActivePerksMenu.PerksReadOnly && PerkIsAcquired)
                        {
                            // An acquired story perk in an editable menu gets the innate hint
                            // instead of a refund hint.
                            myAbilityBar.ShowInnateTip();
                        }
                        // IF ANY ACQUIRED PURCHaSABLE PERK IN SCRYING              
                        else if (PerkConfigAllowsRefund && CanPayForPerkRefund && PurchasablePerkTools.GetDependentAcquiredPerks(perk).FirstOrDefault() == null)
                        {
                            // IF PERK IS IN THIS BAR, ARE SELECTING AND HAVENT ADDED ANY PERKS THIS SCRYING
                            // "undo selection"
                            if (Managers.ActivePerksMenu.pendingPerks.Contains(perk))
                            {
                                // A perk picked this session is undone at no cost, so the hint
                                // names no price.
                                myAbilityBar.ShowRefundTip("<color=white>undo selection</color>");
                            }
                            else if (Managers.Stage.LastStageCompleted)
                            {
                                // After the last stage is completed a refund does not depend on
                                // respec points, so no count is shown.
                                myAbilityBar.ShowRefundTip("<color=white>Refund Perk</color>");
                            }
                            else
                            {
                                // Otherwise the hint shows how many respec points remain.
                                myAbilityBar.ShowRefundTip($"<color=white>Refund Perk</color> {Managers.Perks.respecPoints} available");
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Acts only for purchasable perks in an editable menu with no character override.
    /// </summary>
    protected override void OnClicked()
    {
        PurchasablePerk purchasable = perk as PurchasablePerk;
        if (perk != null && PurchasablePerkTools.IsPurchasable(perk) && !Managers.ActivePerksMenu.PerksReadOnly && characterOverride == null)
        {
            if (quickPerksMenu)
            {
                if (PerkIsAcquired)
                {
                    // In quick-perks mode an owned perk is removed only when no acquired quick
                    // perk depends on it.
                    if (!PurchasablePerkTools.IsPrereqOfAnyAcquiredPerk(perk, true))
                    {
                        base.OnClicked();
                        Managers.Perks.UnacquirePerk(perk, true);
                        Managers.ActivePerksMenu.OnPerksChanged();
                    }
                }
                else
                {
                    // Campaign-granted perks skip the temporary point check; others need enough
                    // temporary points, and prerequisites are checked in the quick-perks set.
                    if ((perk.grantedInCampaign || Managers.Perks.GetTempPerkPoints(perk.ApplicableCharacter) >= purchasable.PurchaseCost) && PurchasablePerkTools.PrereqsFulfilled(perk, true))
                    {
                        AcquirePerk();
                        Managers.ActivePerksMenu.OnPerksChanged();
                    }
                }
            }
            else
            {
                if (!PerkIsAcquired)
                {
                    // Points are taken before acquiring: with 3 points and a cost of 2, the
                    // character is left with 1.
                    if (Managers.Perks.GetPerkPoints(perk.ApplicableCharacter) >= purchasable.PurchaseCost)
                    {
                        Managers.Perks.AddPerkPoints(perk.ApplicableCharacter, -purchasable.PurchaseCost);
                        AcquirePerk();

                        // Update perk prereqs for attempted refunds this session
                        if (Managers.PerksMenu != null && Managers.PerksMenu.refundedPerks.Contains(perk))
                        {
                            // Buying back a perk refunded this session cancels that refund and
                            // returns the respec point it cost; otherwise the perk is recorded as
                            // pending so it can be undone for free.
                            Managers.PerksMenu.refundedPerks.Remove(perk);
                            Managers.Perks.AddRespecPoints(1);
                        }
                        else
                        {
                            Managers.ActivePerksMenu.pendingPerks.Add(perk);
                        }
                        Managers.ActivePerksMenu.OnPerksChanged();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Plays the refund sound, then refunds only outside quick-perks mode.
    /// </summary>
    private void OnRefundClicked()
    {
        Managers.Sound.PlaySound(refundClickSound, SoundType.Gameplay);

        // Menu-version - After playing or stage complete
        if (!quickPerksMenu)
        {
            PurchasablePerk purchasable = perk as PurchasablePerk;

            // If pendingPerks contains perk, it has been clicked this level up screen so just let the user fix their accident
            if (Managers.ActivePerksMenu.pendingPerks.Contains(perk))
            {
                Managers.ActivePerksMenu.pendingPerks.Remove(perk);
            }
            // Else activate the respec mechanic
            else
            {
                // Costs one respec point and logs the perk, so a later repurchase in OnClicked
                // gives the point back.
                Managers.Perks.AddRespecPoints(-1);
                Managers.PerksMenu.refundedPerks.Add(perk);
            }

            Managers.Perks.UnacquirePerk(perk);
            // Returns the full purchase cost to the perk's character.
            Managers.Perks.AddPerkPoints(perk.ApplicableCharacter, purchasable.PurchaseCost, true);

            Managers.ActivePerksMenu.OnPerksChanged();
        }
    }

    /// <summary>
    /// Called while hovered; handles the RefundPerk control for perks that PerkCanBeUnacquired
    /// allows.
    /// </summary>
    protected override void OnHover(bool _anchorHovering)
    {
        base.OnHover(_anchorHovering);

        bool requestAnchorPriorityForRefund = false;
        
        // Refund armed, waiting for priority
        bool manualClickPriority = Managers.ClickPriority.Request(clickPriority);

        if (PerkCanBeUnacquired)
        {
            // Forced clickable so a refundable, already owned perk still responds.
            clickable = true;
            bool refundClicked = Managers.Input.ControlDown("RefundPerk");
            
            if (_anchorHovering)
            {
                // When hovered through the gamepad anchor, only a gamepad press of RefundPerk
                // counts.
                refundClicked = Managers.Input.ControlDown("RefundPerk") && Managers.Input.CurrentControlIsDevice("RefundPerk", Wizards.Controls.InputManager.Device.Gamepad);
            }

            // The refund runs only with click priority; a press without priority is buffered for
            // the next call.
            if (manualClickPriority)
            {
                if (refundClicked || bufferRefundClickNoPriority)
                {
                    // Unlock cursor
                    Managers.VirtualCursor.LockAnchor(null);
                    OnRefundClicked();
                }
            }
            else
            {
                if (refundClicked)
                {
                    requestAnchorPriorityForRefund = true;
                }
            }
        }

        // The buffer lasts one call: it is set only by a press that lacked priority.
        if (requestAnchorPriorityForRefund)
        {
            bufferRefundClickNoPriority = true;
        }
        else
        {
            bufferRefundClickNoPriority = false;
        }
    }

    /// <summary>
    /// Shared by both purchase branches of OnClicked; adds the perk to the quick-perks set or the
    /// normal set, depending on quickPerksMenu.
    /// </summary>
    public void AcquirePerk()
    {
        base.OnClicked();

        Managers.Perks.AcquirePerk(perk, quickPerksMenu);
    }

    /// <summary>
    /// Binds the perk, finds the ability bar among the parents for tooltips, fills the cost label
    /// and picks the highlight colour.
    /// </summary>
    public void AssignPerk(CharacterPerk _perk, ClassData _characterOverride = null)
    {
        perk = _perk;
        characterOverride = _characterOverride;

        myAbilityBar = GetComponentInParent<PerkAbilityButton>();

        /* Dev Log for Player Perk Description Nomenclature */
        Dev.Log("PerkDesc", "myAbilityBar", myAbilityBar);

        // Assign perk cost or "check" the button if already acquired
        if (cost != null)
        {
            // Perk cost is reflected by level
            PurchasablePerk _purchasablePerk = perk as PurchasablePerk;
            if (_purchasablePerk != null)
            {
                cost.text = _purchasablePerk.PurchaseCost.ToString();
            }
            else
            {
                // Perks that are not purchasable show an empty cost.
                cost.text = "";
            }
        }

        // Showcase buttons keep their existing activeColour.
        if (!perkShowcaseMode)
        {
            // PerkMenu & QuickPerks panel has purchasable perks at different levels
            if (characterOverride != null)
            {
                // The override class's colour is used when present, otherwise the signature colour
                // of the character who owns the perk.
                activeColour = _characterOverride.signatureColour;
            }
            else
            {
                activeColour = Managers.Characters.GetClassData(perk.ApplicableCharacter).signatureColour;
            }
        }
    }

    /// <summary>
    /// Hovered available perks and owned perks use activeColour; unowned perks are unselectedColour
    /// if the character has any perk points, otherwise unavailableColour.
    /// </summary>
    protected override void UpdateTextColour()
    {
        if (perk == null)
        {
            return;
        }
        // Show grey/yellow/black
        if (isHovering && !perkShowcaseMode && IsAvailable())
        {
            myText.color = activeColour;
        }
        else
        {
            if (!PerkIsAcquired && (characterOverride == null || !characterOverride.hasAllPerks))
            {
                Dev.Log("PerkText", perk.displayName, "acq?", PerkIsAcquired);
                myText.color = Managers.Perks.GetPerkPoints(perk.ApplicableCharacter) > 0 ? unselectedColour : unavailableColour;
            }
            else
            {
                Dev.Log("PerkText", perk.displayName, "setting activecolour");
                myText.color = activeColour;
            }
        }

        // Match cost colour to title
        if (cost != null)
        {
            cost.color = myText.color;
        }
    }

    /// <summary>
    /// In quick-perks mode an owned perk stays available so it can be removed; an unowned one needs
    /// temporary points that cover its cost. In the normal menu, with cost 2 and 1 point the perk
    /// is unavailable. Perks that are not purchasable follow base visibility.
    /// </summary>
    public override bool IsAvailable()
    {
        if (quickPerksMenu && !Managers.InGameMenu.quickPerksPanel.ButtonsAvailable)
        {
            return false;
        }
        if (PerkIsStoryPerk)
        {
            return false;
        }

        // Display clickable state
        PurchasablePerk _purchasablePerk = perk as PurchasablePerk;
        if (_purchasablePerk != null)
        {
            // Quick Perks
            if (quickPerksMenu)
            {
                return base.IsAvailable() && characterOverride == null && (PerkIsAcquired || _purchasablePerk.PurchaseCost <= Managers.Perks.GetTempPerkPoints(perk.ApplicableCharacter));
            }
            // Show available if not purchased, have points to spend and fulfilled prereqs
            else
            {
                return base.IsAvailable() && !PerkIsAcquired && _purchasablePerk.PurchaseCost <= Managers.Perks.GetPerkPoints(perk.ApplicableCharacter) && PurchasablePerkTools.PrereqsFulfilled(perk);
            }
        }
        // All other perks available when visible
        return base.IsAvailable();
    }
    protected override bool ShouldBeVisible()
    {
        // Include unlock screen so players can unlock perks
        return (Mode.PerkUnlockScreen() || Mode.AnyMenu()) && gameObject.activeInHierarchy;
    }

    /// <summary>
    /// In quick-perks mode the border also depends on QuickPerksShowBorder.
    /// </summary>
    protected override bool ShouldShowBorder()
    {
        // Story perks and (in the case of Quick Perks Menu) when prereqs the perk depends on are present should not be refundable
        return base.ShouldShowBorder() && !Managers.ActivePerksMenu.PerksReadOnly && (!quickPerksMenu || QuickPerksShowBorder());
    }

    /// <summary>
    /// Non-interactable (Gold) perks should not display the border 
    /// </summary>
    private bool QuickPerksShowBorder()
    {
        // Follows the quick-perks click rules, except that campaign-granted perks still need
        // temporary points here to show a border.
        PurchasablePerk _purchasablePerk = perk as PurchasablePerk;
        if (PerkIsAcquired)
        {
            // Display the border for budgeting mode for  clickable elements : the perk, if acquired, can be unlocked
            if (!PurchasablePerkTools.IsPrereqOfAnyAcquiredPerk(perk, true))
            {
                return true;
            }
        }
        // Display the border for acquiring mode for clickable elements : the perk, if unacquired, can be acquired
        else
        {
            if (Managers.Perks.GetTempPerkPoints(perk.ApplicableCharacter) >= _purchasablePerk.PurchaseCost && PurchasablePerkTools.PrereqsFulfilled(perk, true))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Owned perks are drawn as active.
    /// </summary>
    protected override bool IsActive()
    {
        return PerkIsAcquired;
    }
}
