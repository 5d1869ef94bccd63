/*
 * Drives one ability's button in the selected wizard's ability list. SetAbility stores the
 * ability's class name and its owner, and the per-frame Update looks the ability up on that owner
 * again. From the ability's state it refreshes the label, the level tint, the cost icons, the
 * hover-only cost panel, the badges and the slide-in indent. If the lookup ever returns null,
 * Update hides the parent object. Clicks select the ability on its owner only while it is
 * available, and hovering highlights the positions it can target.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Wizards;
using Wizards.People;
using Wizards.Controls;

public class AbilityButton : Button
{
    public Image abilityImage;
    public Color importantColor;
    public GameObject neutalisedOverlay;
	/// <summary>
	/// Owner whose ability list is searched by abilityClassName; Update dereferences it, so
	/// SetAbility must run before the first Update.
	/// </summary>
	private Person user;
    /// <summary>
    /// The button's real key to the ability: the ability object is re-fetched by this name instead
    /// of being held.
    /// </summary>
    private string abilityClassName;

    public Color mouseOverBorderColour;
    public float selectedBorderThickness;
    public Image selectedTab;
    private float selectedTabMaxAlpha;
    public TextMeshProUGUI levelText;
    /// <summary>
    /// Last lookup result, kept only while its AbilityClassName still matches abilityClassName.
    /// </summary>
    private AbilitySO cachedAbility;
    public List<Color> tintColours = new List<Color>();
    /// <summary>
    /// Both indexed by perkCount, so each list needs at least one more entry than the highest perk
    /// count any ability can reach.
    /// </summary>
    public List<string> levelAffixes = new List<string>();

    public TextMeshProUGUI manaCostText;
    public TextMeshProUGUI manaGainText;
    public TextMeshProUGUI actionCostText;
    public TextMeshProUGUI usePerTurnText;
    public TextMeshProUGUI turnCountCostText;
    public TextMeshProUGUI usesCostTextOnButton;
    public TextMeshProUGUI turnUsableTextOnButton;

    override protected Color textColor
    {
        get
        {
            return unselectedColour;
        }
    }

    public AbilitySO Ability
    {
        // Returns null until both user and class name are set; otherwise it looks the ability up
        // again only when the cache is empty or holds a different class.
        get
        {
            if (user != null && abilityClassName != null)
            {
                if (cachedAbility == null || cachedAbility.AbilityClassName != abilityClassName)
                {
                    cachedAbility = user.GetAbilityByClassName(abilityClassName);
                }
                return cachedAbility;
            }
            return null;
        }
        // Only the class name is stored; the setter never touches cachedAbility, so callers clear
        // it to force a new lookup.
        private set
        {
            if (value != null)
            {
                abilityClassName = value.AbilityClassName;
            }
            else
            {
                abilityClassName = null;
            }
        }
    }

    override protected Color unavailableColour
    {
        get
        {
            return new Color(1, 1, 1, 0.4f);
        }
    }

    public override ClickPriority clickPriority
    {
        get
        {
            return ClickPriority.abilityButtonPriority;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        manaCostText.gameObject.SetActive(false);
        actionCostText.gameObject.SetActive(false);
        usePerTurnText.gameObject.SetActive(false);
        manaGainText.gameObject.SetActive(false);
        newBadge.SetActive(false);
        // The tab's authored alpha is taken as the ceiling that UpdateIndent scales from 0 up to.
        selectedTabMaxAlpha = selectedTab.color.a;
    }

    public void SetAbility(AbilitySO _ability, Person _user)
    {
        // Ability is assigned before user, but the getter returns null until user is set, so every
        // read of Ability below comes after the user assignment.
        Ability = _ability;
        user = _user;
        name = _ability.displayName + " Ability Button";
        // Drops any cached ability from a previous assignment so the next read of Ability looks up
        // the new owner.
        cachedAbility = null;
        perkCount = user.NumberOfPerksForAbility(Ability);
        abilityImage.sprite = Ability.icon;
        SetLabel();
        levelText.text = levelAffixes[perkCount];
        SetIconVisiblity(true);
        
        // Puts the slide timer at its end (fully indented) or its start, so a re-assigned button
        // does not animate in from the wrong side.
        if (IsActive())
        {
            secondsSelected = secondsToSlide;
        }
        else
        {
            secondsSelected = 0;
        }

        // Runs one frame of refresh at once so label, icons and indent are correct before the next
        // engine Update.
        Update();
    }

    private void SetLabel()
    {
        Dev.SetTextIfNotAlreadySame(myText, "<color=white>" + Ability.GetDisplayName + "</color>" + Dev.SpaceTagEm(0.3f, false) + levelAffixes[perkCount]);
    }

    public GameObject costTextPanel;

    public float maxIndent;
    public float secondsSelected;
    public float secondsToSlide;
    public AnimationCurve slideCurve;

    int perkCount;

    override protected void Update()
    {
        base.Update();

        // The lookup is repeated every frame, so the button follows an ability being replaced or
        // removed on the owner.
        cachedAbility = user.GetAbilityByClassName(abilityClassName);

        if (Ability == null)
        {
            // Hides the parent object, which is the pooled container, not just the button, once
            // the owner no longer has this ability.
            transform.parent.gameObject.SetActive(false);
            return;
        }

        SetLabel();

        if (isHovering)
        {
            UpdateText();
            if (actionCostText.gameObject.activeSelf || manaCostText.gameObject.activeSelf 
                || usePerTurnText.gameObject.activeSelf || manaGainText.gameObject.activeSelf)
            {
                // The layout is rebuilt before the panel is shown, so its size fits the cost lines
                // UpdateText just switched on or off this frame.
                LayoutRebuilder.ForceRebuildLayoutImmediate(costTextPanel.GetComponent<RectTransform>());
                costTextPanel.SetActive(true);
            }
        }
        else
        {
            costTextPanel.SetActive(false);
        }

        neutalisedOverlay.SetActive(Ability.IsNeutralised());

        // The "new" badge shows only for a newly granted, available ability while the button is
        // visible and not hovered.
        newBadge.SetActive(Ability.IsNewlyGranted() && ShouldBeVisible() && !isHovering && Ability.IsAvailable());


        if (Ability.UsesRemaining > 0)
        {
            Dev.SetTextIfNotAlreadySame(usesCostTextOnButton, Ability.UsesRemaining.ToString());
        }

        if (Ability.TurnsTilAvailable() > 0)
        {
            Dev.SetTextIfNotAlreadySame(turnUsableTextOnButton, Ability.TurnsTilAvailable().ToString());
        }

        // The selected button gets the thicker active-coloured border; every other button falls
        // back to a 1-unit border in the mouse-over colour.
        if (IsActive())
        {
            newBackground.BorderWidth = selectedBorderThickness;
            newBackground.BorderColor = activeColour;
        }
        else
        {
            newBackground.BorderWidth = 1;
            newBackground.BorderColor = mouseOverBorderColour;
        }

        levelText.color = tintColours[perkCount].WithChangedAlpha(1.0f);
        if (perkCount > 0)
        {
            // Tint alpha is tintAlphaOverride scaled by the background's alpha, so the tint fades
            // with an unavailable button; e.g. 0.5 × 0.4 gives 0.2.
            tint.color = tintColours[perkCount].WithChangedAlpha(tintAlphaOverride * newBackground.color.a);
            tint2.color = tint.color;
            tint.gameObject.ChangeActive(true);
            tint2.gameObject.ChangeActive(true);
        }
        else
        {
            tint.gameObject.ChangeActive(false);
            tint2.gameObject.ChangeActive(false);
        }
        // The level text and label share the background's alpha, overriding the full alpha set
        // just above.
        levelText.color = levelText.color.WithChangedAlpha(newBackground.color.a);
        myText.color = levelText.color;

        // Important, available abilities pulse their icon and label between the normal image
        // colour and importantColor at pulseSpeed.
        if (Ability.isImportant && IsAvailable())
        {
            Color oscilateColor = Color.Lerp(GetImageColour(), importantColor, Dev.Oscilate(pulseSpeed));
            abilityImage.color = oscilateColor;
            myText.color = oscilateColor;
        }

        UpdateIndent();
    }


    private void UpdateIndent()
    {
        if (IsActive())
        {
          // Clamping before stepping makes a reversal start from the visible range. With
          // secondsToSlide 0.5 and 2 s spent selected, deselecting first cuts the value to 0.5, so
          // the slide back begins at once instead of after 1.5 s.
          secondsSelected = Mathf.Max(secondsSelected, 0);
          secondsSelected += Time.deltaTime;
        }
        else
        {
          secondsSelected = Mathf.Min(secondsSelected, secondsToSlide);
          secondsSelected -= Time.deltaTime;
        }

        // InverseLerp maps the timer onto 0–1, which then drives both the tab alpha and the
        // curve-shaped horizontal indent.
        float progress = Mathf.InverseLerp(0, secondsToSlide, secondsSelected);

        selectedTab.SetAlpha(progress * selectedTabMaxAlpha);

        float indentAmount = maxIndent * slideCurve.Evaluate(Mathf.Clamp01(progress));
        transform.localPosition = new Vector3(indentAmount, 0, 0);
    }

    protected void SetIconVisiblity(bool _canBeVisible)
    {
        if ( Ability != null)
        {
            levelText.gameObject.SetActive(_canBeVisible);

            float alpha = 1;

            // Unavailable buttons draw their background at alphaIfUnavailable instead of full
            // opacity.
            if (!IsAvailable())
            {
                alpha = alphaIfUnavailable;
            }

            newBackground.SetAlpha(alpha);

            if (Ability.actionPointCost > 0)
            {
                actionCostIcon.SetActive(_canBeVisible);
            }
            else
            {
                actionCostIcon.SetActive(false);
            }

            if (Ability.inspectorManaCost > 0)
            {
                manaCostIcon.SetActive(_canBeVisible);
            }
            else
            {
                manaCostIcon.SetActive(false);
            }

            if (Ability.inspectorManaCost < 0)
            {
                manaGainIcon.SetActive(_canBeVisible);
            }
            else
            {
                manaGainIcon.SetActive(false);
            }

            // The limited-uses icon is for uses that do not refill each turn, and only once the
            // ability has finished charging. Per-turn uses get their own icon below.
            if (Ability.UsesRemaining > 0 && !Ability.usesReplenishedEveryTurn && Ability.TurnsTilAvailable() == 0)
            {
                usesCostIcon.SetActive(_canBeVisible);
            }
            else
            {
                usesCostIcon.SetActive(false);
            }

            if (Ability.UsesRemaining > 0 && Ability.usesReplenishedEveryTurn)
            {
                usesPerTurnIcon.SetActive(_canBeVisible);
            }
            else
            {
                usesPerTurnIcon.SetActive(false);
            }

            if (Ability.TurnsTilAvailable() > 0)
            {
                turnUsableIcon.SetActive(_canBeVisible);
            }
            else
            {
                turnUsableIcon.SetActive(false);
            }
        }
    }

    void UpdateText()
    {
        SetLabel();

		// The affordability check compares mana against ManaCost, while the shown number is
		// inspectorManaCost, ranged up to MaxManaCost.
		SetTextIfGreaterThanZero (Ability.inspectorManaCost, Managers.StatusItems["Mana"],
			manaCostText, "Costs", true, (user.mana >=  Ability.ManaCost), Ability.MaxManaCost);


		if(Ability.actionPointCost > 0)
		{
			SetTextIfGreaterThanZero(Ability.actionPointCost, Managers.StatusItems["ActionPoints"], 
                actionCostText, "Costs", true, (user.actionPointsRemaining >= Ability.actionPointCost));
		} else
		{
			actionCostText.text = "no action cost";
		}

        if (Ability.usesReplenishedEveryTurn)
        {
            SetTextIfGreaterThanZero(Ability.maxUses, Managers.StatusItems["UsesPerTurn"], usePerTurnText, "", false, Ability.UsesRemaining > 0);
        }
        else
        {
            SetTextIfGreaterThanZero(Ability.maxUses, Managers.StatusItems["UsesPerLevel"], usePerTurnText, "", false, Ability.UsesRemaining > 0);
        }

        SetCustomTextIfGreaterThanZero(Ability.TurnsTilAvailable(), turnCountCostText, "Takes " + Dev.CountStringPluralised(Ability.TurnsTilAvailable(), "more turn") + "to charge", Ability.TurnsTilAvailable() < 1);

        // Negating the cost means only a negative inspectorManaCost passes the above-zero check,
        // so the gain line appears exactly when the ability restores mana.
        SetTextIfGreaterThanZero(Ability.inspectorManaCost * -1, Managers.StatusItems["Mana"], manaGainText, " <color=#15EEFFFF>gain</color>", true, true);
    }

	/// <summary>
	/// Returns false and blanks and hides the text for any number below 1. Otherwise it shows an
	/// optional red cross, the prefix, the optional status sprite tag, the number range and the
	/// status display name.
	/// </summary>
	private bool SetTextIfGreaterThanZero(int _number, StatusData _statusType, TextMeshProUGUI _textComponent, 
        string _costsText,bool useIcon, bool canAfford, int _maxNumber = 0)
	{
		if (_number < 1) {
			Dev.SetTextIfNotAlreadySame(_textComponent, "");
			_textComponent.gameObject.SetActive(false);
			return false;

		}

        Dev.Log("CostText", "setting", _textComponent.gameObject, "to active");
        _textComponent.gameObject.SetActive(true);
        

		string number = Dev.RangeString (_number, _maxNumber, 0.2f);
		string numberColor = "";
		if (useIcon)
        {
			numberColor = _statusType.GetSpriteTag();
		}

        string costsCrossMarkIfCantAfford = "";
        if (!canAfford)
        {
            costsCrossMarkIfCantAfford = "<color=#FF4B00>X</color> ";
        }

        Dev.SetTextIfNotAlreadySame(_textComponent, costsCrossMarkIfCantAfford + _costsText + " "
            + numberColor + number + " " + _statusType.displayName);
        return true;
	}

    /// <summary>
    /// Same show or hide rule as SetTextIfGreaterThanZero, but it prints the caller's text as
    /// given.
    /// </summary>
    private bool SetCustomTextIfGreaterThanZero(int _number, TextMeshProUGUI _textComponent,
       string _text, bool canAfford)
    {
        if (_number < 1)
        {
            Dev.SetTextIfNotAlreadySame(_textComponent, "");
            _textComponent.gameObject.SetActive(false);
            return false;

        }

        _textComponent.gameObject.SetActive(true);

        string costsCrossMarkIfCantAfford = "";
        if (!canAfford)
        {
            costsCrossMarkIfCantAfford = "<color=#FF4B00>X</color> ";
        }

        Dev.SetTextIfNotAlreadySame(_textComponent, costsCrossMarkIfCantAfford + _text);
        return true;
    }


    override protected void UpdateTextColour()
    {
        if (myText != null)
        {
            // Every available state resolves to activeColour; only availability changes the label
            // colour.
            if (IsAvailable())
            {
                if (isHovering && colourTextWhenHovered)
                {
                    myText.color = activeColour;
                }
                else if (IsActive())
                {
                    myText.color = activeColour;
                }
                else
                {
                    myText.color = activeColour;
                }
            }
            else
            {
                myText.color = unavailableColour;
            }

            // The level text keeps its own colour and takes only the label's alpha.
            levelText.color = levelText.color.WithChangedAlpha(myText.color.a);
        }
    }

    override protected void OnClicked()
    {
         Dev.Log("NoBlink", "onlickced");

        // Clicks on an unavailable ability are ignored entirely, including the base click
        // handling.
        if (Ability.IsAvailable())
        {
            base.OnClicked();

            Dev.Log("NoBlink", "IsAvailable");

            Ability.OnSelected();
        }
    }

    override protected void PlayClickSound()
    {
        // Abilities that fire as soon as they are selected play no generic click sound.
        if (!Ability.useImmediatelyWhenSelected)
        {
            base.PlayClickSound();
        }
    }

    override protected void OnHover(bool _anchorHovering)
    {
        base.OnHover(_anchorHovering);
        if (Ability != null)
        {
            Ability.ShowInfoPanel(false);

            if (Ability.IsAvailable())
            {
                // Hovering an available ability previews its targets and stops the owner from
                // highlighting the selected ability's positions.
                user.HighlightTargetablePositions(Ability);
                user.canHighlightSelectedAbilityPositions = false;
            }
        }
    }

    protected override bool ShouldShowBorder()
    {
        return visible && IsAvailable() && (base.ShouldShowBorder() || IsActive());
    }

    public RectTransform customPanelArea;
    public GameObject newBadge;
    public float pulseSpeed;
    public GameObject manaCostIcon;
    public GameObject manaGainIcon;
    public GameObject actionCostIcon;
    public GameObject usesCostIcon;
    public GameObject usesPerTurnIcon;
    public GameObject turnUsableIcon;

    public Image tint;
    public Image tint2;

    public float alphaIfFreeAction;
    public float alphaIfAction;
    public float alphaIfUnavailable;
    public float tintAlphaMultiplier;
    public float tintAlphaOverride;

    override public bool IsAvailable()
    {
        // Overrides checks in baseclass Button

        return base.IsAvailable() && Ability != null && Ability.IsAvailable()
            && (Managers.Turn.ReadyToReceiveWizardOrders() || !Ability.useImmediatelyWhenSelected);
    }

    override protected bool IsActive()
    {
        // Active means the owner currently has this ability selected and the button is visible and
        // available.
        return user.SelectedAbility == Ability && IsAvailable() && visible;
    }

    override protected bool ShouldBeVisible()
    {
        // The button shows only while its owner is the selected wizard and wizard and ability
        // selection is allowed.
        return base.ShouldBeVisible() && Managers.Control != null && Managers.Control.GetSelectedWizard() == user && Managers.Control.CanSelectWizardsAndAbilities()
            && user != null ;
    }

    public bool CanBeActivated
    {
        get { return IsAvailable(); }
    }

    public void ActivateAbilityButton()
    {
        OnClicked();
    }

    override protected void SetVisible(bool _visible)
    {
        base.SetVisible(_visible);
        selectedTab.enabled = _visible;
        // Icons and the selection tab follow visibility, so hidden buttons show no cost markers.
        SetIconVisiblity(_visible);
    }
}
